namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl.Rapid;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
	using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
	using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

	/// <summary>
	/// Lists the elements of an array data with their values; a tap on one makes it the selected
	/// item and raises SelectedArrayItemChanged.
	/// </summary>
	public class TpsCtrlRapidDataArrayElements : GTPUMasterDialog_Input1
	{
		/// <summary>One element of the array: its indexes and the array's data.</summary>
		public class ArrayItem
		{
			public int[] Element;
			public RapidDataInfo RapidDataInfo;
		}

		private ListView _listView;
		private RapidDataInfo _rdi;
		private ArrayItem _selected;

		/// <summary>Raised when the user taps an element.</summary>
		public event EventHandler SelectedArrayItemChanged;

		public TpsCtrlRapidDataArrayElements()
		{
			_listView = new ListView();
			_listView.Location = new Point(-1, 0);
			_listView.Size = new Size(641, 223);
			_listView.View = View.Details;
			ColumnHeader col = new ColumnHeader();
			col.Text = Resources.Manager.GetString("VIEWRDA_TXT_NAMEH");
			col.Width = 200;
			_listView.Columns.Add(col);
			col = new ColumnHeader();
			col.Text = Resources.Manager.GetString("VIEWRDA_TXT_VALUEH");
			col.Width = 420;
			_listView.Columns.Add(col);
			_listView.ItemActivate += new EventHandler(ListView_ItemActivate);
			MainPanel.Controls.Add(_listView);
			Icon = Resources.RapidIcon;
			Text = Resources.Manager.GetString("VIEWRCO_TXT_ARRAYELEMENTS");
			CancelItemEnabled = false;
		}

		/// <summary>Lists the elements of the array data.</summary>
		public void Init(RapidDataInfo rdi)
		{
			_rdi = rdi;
			LabelItem.Text = rdi.Name;
			_listView.Items.Clear();
			using (RapidArrayData array = new RapidArrayData(rdi))
			{
				foreach (int[] index in array.ItemsIndex)
				{
					ListViewItem item = new ListViewItem(rdi.Name + "{" + string.Join(",", Array.ConvertAll(index, i => i.ToString())) + "}");
					item.SubItems.Add(array.Read(RapidData.ValueType.Actual, index));
					item.Tag = index;
					_listView.Items.Add(item);
				}
			}
		}

		/// <summary>The element last tapped.</summary>
		public ArrayItem SelectedArrayItem
		{
			get { return _selected; }
		}

		/// <summary>Writes a new value to the selected element and shows it.</summary>
		public void UpdateSelectedElement(string value)
		{
			using (RapidArrayData array = new RapidArrayData(_rdi))
				array.Write(value, RapidData.ValueType.Actual, _selected.Element);
			_listView.SelectedItem.SubItems[1].Text = value;
		}

		private void ListView_ItemActivate(object sender, EventArgs e)
		{
			_selected = new ArrayItem();
			_selected.Element = (int[])_listView.SelectedItem.Tag;
			_selected.RapidDataInfo = _rdi;
			if (SelectedArrayItemChanged != null)
				SelectedArrayItemChanged(this, e);
		}
	}
}
