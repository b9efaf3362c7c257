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
		
		public bool SelectionSensitive
		{
			get { return _selectionSensitive; }
			set { _selectionSensitive= value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				SizeF size= e.Graphics.MeasureString(this.Text, this.Font);

				// Only text at least as wide as the button is shortened; the shortened text
				// replaces Text itself, so the full string is not kept.
				if (this.Width <= (int)size.Width)
				{
					String stemp= this.Text;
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
					this.Text= stemp.Substring(0, stemp.Length-2);
					this.Text+= "."; //Substitute for TextRight, Endelllipse etc 
				}
				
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
