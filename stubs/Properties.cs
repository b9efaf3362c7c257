// The tests put the controller stand-in back to its disk's state before each view they start.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("TpsViewRapid.Tests")]
