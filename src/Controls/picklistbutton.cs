using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;
using System.Drawing;
using System;

namespace DRAVEVIO.Robotics.Tps.Controls  // v1.0.2 - until 061010
{
	/// <summary>
	/// Summary description for PicklistButton.
	/// </summary>
	internal class PicklistButton : DRAVEVIO.Robotics.Tps.Windows.Forms.Button
	{
		/// <summary>
		/// When SelectionSensitive is false, the button does not track the selection.
		/// </summary>
		private bool _selectionSensitive= false;

		/// <summary>
		/// Full caption and the caption last shown, so a shortened caption can be widened again.
		/// </summary>
		private string _fullText= null;
		private string _shownText= null;
		
		public bool SelectionSensitive
		{
			get { return _selectionSensitive; }
			set { _selectionSensitive= value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				if (_shownText == null || this.Text != _shownText)
					_fullText= this.Text;
				String show= _fullText;
				SizeF size= e.Graphics.MeasureString(_fullText, this.Font);

				// Only text at least as wide as the button is shortened; the shortened text
				// is shown through Text, while the full string is kept for later paints.
				if (this.Width <= (int)size.Width)
				{
					String stemp= _fullText;
					do 
					{
						// Drops one character at a time and re-measures until the text is narrower
						// than the button's width.
						stemp= stemp.Substring(0, stemp.Length-1);
						size= e.Graphics.MeasureString(stemp, this.Font);
					}
					while(this.Width <= (int)size.Width);
					// Two more characters are cut to leave room for the trailing dot, so a text
					// that fits as "Program" is shown as "Progra" becoming "Progr.".
					show= stemp.Substring(0, stemp.Length-2);
					show+= "."; //Substitute for TextRight, Endelllipse etc 
				}
				_shownText= show;
				if (this.Text != show)
					this.Text= show;
				
				// Call the OnPaint method of the base class.
				base.OnPaint (e);
			}
			catch (Exception xc)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnPaint", xc);
			}
		}
	}
}
