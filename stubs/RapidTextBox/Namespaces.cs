// Stands in for the other namespaces of the RAPID text control's library, which src names in using lines only.
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.Model { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.EventArguments { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.Documents { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Structs { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Interfaces { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Enumerations.Configuration { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Enumerations.TextHandling { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Enumerations.Buttons { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.Windows.RapidTextBox { class Ns { } }
namespace DRAVEVIO.Robotics.Tps.RW.Controls.RapidTextBox { class Ns { } }
