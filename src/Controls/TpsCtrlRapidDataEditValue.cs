namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Rapid;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
	using TextBox = System.Windows.Forms.TextBox;

	/// <summary>
	/// Shows the value of a data (or of one element of an array data, or of a literal) and lets
	/// the user give a new one through the alpha pad; NewValueAsString is the value on OK.
	/// </summary>
	public class TpsCtrlRapidDataEditValue : GTPUMasterDialog_Input1
	{
		private TextBox _tbValue;
		private RapidDataInfo _rdi;
		private bool _write;
		private int[] _indexes;

		public TpsCtrlRapidDataEditValue()
		{
			_tbValue = new TextBox();
			_tbValue.Font = TpsFont.Font12;
			_tbValue.ForeColor = Color.Green;
			_tbValue.Multiline = true;
			_tbValue.ReadOnly = true;
			_tbValue.Location = new Point(10, 10);
			_tbValue.Size = new Size(500, 120);
			Button btEdit = new Button();
			btEdit.Location = new Point(520, 10);
			btEdit.Size = new Size(100, 36);
			btEdit.Text = "ABC...";
			btEdit.Click += new EventHandler(BtEdit_Click);
			MainPanel.Controls.Add(_tbValue);
			MainPanel.Controls.Add(btEdit);
			Icon = Resources.RapidIcon;
			Text = Resources.Manager.GetString("VIEWRCO_TXT_EDITVALUE");
			LabelItemType.Text = Resources.Manager.GetString("VIEWRDA_TXT_DATATYPEH");
		}

		/// <summary>The element shown when the data is an array; set before Init.</summary>
		public int[] Indexes
		{
			set { _indexes = value; }
		}

		/// <summary>The value as shown, or as given by the user.</summary>
		public string NewValueAsString
		{
			get { return _tbValue.Text.Trim(); }
		}

		/// <summary>Shows the current value of the data; OK does not write it.</summary>
		public void Init(RapidDataInfo rdi)
		{
			_rdi = rdi;
			string name = rdi.Name;
			if (_indexes != null)
			{
				using (RapidArrayData array = new RapidArrayData(rdi))
					_tbValue.Text = array.Read(RapidData.ValueType.Actual, _indexes);
				name += "{" + string.Join(",", Array.ConvertAll(_indexes, i => i.ToString())) + "}";
			}
			else
			{
				using (RapidData data = new RapidData(rdi))
					_tbValue.Text = data.Read(RapidData.ValueType.Actual);
			}
			LabelItem.Text = name;
		}

		/// <summary>Shows the current value of the data; unless readOnly, OK writes the new value to it.</summary>
		public void Init(RapidDataInfo rdi, bool readOnly)
		{
			Init(rdi);
			_write = !readOnly;
			ActionItem.Enabled = !readOnly;
		}

		/// <summary>Shows a literal value of a data type, e.g. a robtarget aggregate written in an instruction.</summary>
		public void Initialize(string value, string dataType, string name)
		{
			_tbValue.Text = value;
			LabelItemType.Text = dataType;
			LabelItem.Text = name;
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (_write)
				{
					using (RapidData data = new RapidData(_rdi))
						data.Write(NewValueAsString, RapidData.ValueType.Actual);
				}
				base.ActionItem_Click(sender, e);
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_ERRWRITEVALUE"), Text, MessageBoxIcon.Error, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

		private void BtEdit_Click(object sender, EventArgs e)
		{
			AlphaPad pad = new AlphaPad();
			pad.SelectedText = _tbValue.Text;
			pad.Text = LabelItem.Text;
			pad.Closed += new EventHandler(Pad_Closed);
			pad.ShowMe(this);
		}

		private void Pad_Closed(object sender, EventArgs e)
		{
			AlphaPad pad = (AlphaPad)sender;
			if (pad.DialogResult == DialogResult.OK)
				_tbValue.Text = pad.SelectedText;
			pad.Dispose();
		}
	}
}
