using System;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Holds information about selected text in a Rapid Editor.
	/// </summary>
	/// <remarks>None</remarks>

	public class TextSelectionEventArgs : EventArgs
	{
		#region Public properties

		/// <summary>
		/// Latest selected text in a Rapid Editor.
		/// </summary>
		/// <remarks>None</remarks>
		public TextPos SelectedText = null;

		#endregion Public properties
	}
}
