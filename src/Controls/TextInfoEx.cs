using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Contains information about a text section, like the text itself
	/// and its position.
	/// </summary>
	/// <remarks>None</remarks>
	public class TextInfoEx : TextInfo
	{
		#region Constants, static and member variables
		/// <summary>
		/// This is carried next to the inherited text and position so a later paste knows how to
		/// replace the text.
		/// </summary>
		private ReplaceMode _rMode;
		#endregion

		#region Public properties
		/// <summary>
		/// Gets/Sets the ReplaceMode
		/// </summary>
		/// <remarks>None</remarks>
		public ReplaceMode ReplaceMode
		{
			get
			{
				return _rMode;
			}
			set
			{
				_rMode = value;
			}
		}
		#endregion // Public properties

		#region Constructors

		/// <summary>
		/// Constructor of a TextInfo object.
		/// </summary>
		/// <param name="text">The text string.</param>
		/// <param name="tp">The TextPos position.</param>
		/// <param name="rMode">Replace mode; tells how copy and paste text</param>
		public TextInfoEx(string text, TextPos tp, ReplaceMode rMode):base(text, tp)
		{
			// The text and position are stored by the TextInfo base constructor.
			_rMode = rMode;
		}
		#endregion // Constructors
	}
}
