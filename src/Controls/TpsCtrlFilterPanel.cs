namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
	using TextBox = System.Windows.Forms.TextBox;

	/// <summary>
	/// Panel at the bottom of a list that holds a filter text, a button that opens the alpha pad
	/// for it and the button that applies it.
	/// </summary>
	public class TpsCtrlFilterPanel : TpsControl
	{
		private TextBox _tbFilter;
		private Button _btABC;
		private Button _btFilter;

		/// <summary>Raised when the filter button is pressed.</summary>
		public event EventHandler FilterButtonClick;

		public TpsCtrlFilterPanel()
		{
			_tbFilter = new TextBox();
			_tbFilter.Font = TpsFont.Font12b;
			_tbFilter.Location = new Point(10, 10);
			_tbFilter.Size = new Size(360, 30);

			_btABC = new Button();
			_btABC.Location = new Point(380, 6);
			_btABC.Size = new Size(100, 36);
			_btABC.Text = "ABC...";
			_btABC.Click += new EventHandler(BtABC_Click);

			_btFilter = new Button();
			_btFilter.Location = new Point(490, 6);
			_btFilter.Size = new Size(140, 36);
			_btFilter.Text = Resources.Manager.GetString("VIEWRCO_TXT_FILTER");
			_btFilter.Click += new EventHandler(BtFilter_Click);

			Controls.Add(_tbFilter);
			Controls.Add(_btABC);
			Controls.Add(_btFilter);
			Size = new Size(640, 50);
		}

		/// <summary>
		/// The filter text in upper case, as the lists compare it with upper-cased names; empty
		/// for no filter.
		/// </summary>
		public string FilterString
		{
			get { return _tbFilter.Text.Trim().ToUpperInvariant(); }
		}

		/// <summary>Whether the panel is reached with the view's tab key.</summary>
		public bool EnableViewTab
		{
			set { TabStop = value; }
		}

		private void BtFilter_Click(object sender, EventArgs e)
		{
			if (FilterButtonClick != null)
				FilterButtonClick(this, e);
		}

		private void BtABC_Click(object sender, EventArgs e)
		{
			try
			{
				AlphaPad pad = new AlphaPad();
				pad.SelectedText = _tbFilter.Text;
				pad.Text = Resources.Manager.GetString("VIEWRCO_TXT_FILTER");
				pad.Closed += new EventHandler(Pad_Closed);
				pad.ShowMe(this);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "BtABC_Click", ex);
			}
		}

		private void Pad_Closed(object sender, EventArgs e)
		{
			AlphaPad pad = (AlphaPad)sender;
			if (pad.DialogResult == DialogResult.OK)
			{
				_tbFilter.Text = pad.SelectedText;
				BtFilter_Click(this, EventArgs.Empty);
			}
			pad.Dispose();
		}
	}
}
