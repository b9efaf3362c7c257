// Stand-in for the pendant's framework controls (Tps.Windows.Forms): plain WinForms controls with the pendant's names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using SWF = System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>Base of the pendant's views and panels.</summary>
	public class TpsControl : SWF.UserControl
	{
		/// <summary>The pendant's caption colour.</summary>
		protected static readonly Color DRAVEVIO_BG_Head_B = SystemColors.ActiveCaption;

		/// <summary>
		/// Runs the method on the control's thread; before the control has a window, on the caller's thread. As with
		/// WinForms, an EventHandler given fewer than two arguments gets the first (or the control) and empty EventArgs.
		/// </summary>
		public new object Invoke(Delegate method, params object[] args)
		{
			if (IsHandleCreated && InvokeRequired)
				return base.Invoke(method, args);
			EventHandler handler = method as EventHandler;
			if (handler == null || args.Length > 1)
				return method.DynamicInvoke(args);
			handler(args.Length > 0 ? args[0] : this, EventArgs.Empty);
			return null;
		}

		public new object Invoke(Delegate method)
		{
			return Invoke(method, new object[0]);
		}
	}

	/// <summary>The pendant's fonts.</summary>
	public static class TpsFont
	{
		static readonly FontFamily Face = FontFamily.GenericSansSerif;
		public static readonly Font Font8 = new Font(Face, 8f);
		public static readonly Font Font10b = new Font(Face, 10f, FontStyle.Bold);
		public static readonly Font Font11 = new Font(Face, 11f);
		public static readonly Font Font12 = new Font(Face, 12f);
		public static readonly Font Font12b = new Font(Face, 12f, FontStyle.Bold);
		public static readonly Font Font14 = new Font(Face, 14f);
		public static readonly Font Font14b = new Font(Face, 14f, FontStyle.Bold);
		public static readonly Font CaptionFont = Font12b;
	}

	public enum SortOrder { None, Ascending, Descending }

	/// <summary>Text alignment of a pendant button; values as System.Drawing.ContentAlignment.</summary>
	public enum ContentAlignmentDRAVEVIO { MiddleCenter = ContentAlignment.MiddleCenter }

	/// <summary>A push button.</summary>
	public class Button : SWF.Button
	{
		public new ContentAlignmentDRAVEVIO TextAlign
		{
			get { return (ContentAlignmentDRAVEVIO)base.TextAlign; }
			set { base.TextAlign = (ContentAlignment)value; }
		}
	}

	/// <summary>A drop-down list.</summary>
	public class ComboBox : SWF.ComboBox
	{
		public ComboBox() { DropDownStyle = SWF.ComboBoxStyle.DropDownList; }
	}

	/// <summary>A column of a ListView; HeaderSorter orders the rows when the list is sorted by it.</summary>
	public class ColumnHeader : SWF.ColumnHeader
	{
		public IComparer HeaderSorter { get; set; }
	}

	/// <summary>A row of a ListView; a disabled row is grey and cannot be activated.</summary>
	public class ListViewItem : SWF.ListViewItem
	{
		bool _enabled = true;
		public ListViewItem() { }
		public ListViewItem(string text) : base(text) { }

		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; ForeColor = value ? SWF.ListView.DefaultForeColor : SystemColors.GrayText; }
		}
	}

	/// <summary>A list with columns and one selected row; a tap on a row raises ItemActivate.</summary>
	public class ListView : SWF.ListView
	{
		int _sortColumn;

		public ListView()
		{
			MultiSelect = false;
			FullRowSelect = true;
			HideSelection = false;
			Items = new ListViewItemCollection(base.Items);
		}

		/// <summary>The rows, as pendant ListViewItems.</summary>
		public new ListViewItemCollection Items { get; private set; }

		public new class ListViewItemCollection : IEnumerable
		{
			readonly SWF.ListView.ListViewItemCollection _items;
			internal ListViewItemCollection(SWF.ListView.ListViewItemCollection items) { _items = items; }

			public int Count { get { return _items.Count; } }
			public ListViewItem this[int index] { get { return (ListViewItem)_items[index]; } }
			public ListViewItem Add(ListViewItem item) { _items.Add(item); return item; }
			public void Clear() { _items.Clear(); }
			public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
		}

		public int BorderSize { get; set; }
		public int ItemHeigth { get; set; }
		public bool SelectionEnabledOverScrollbuttons { get; set; }
		public bool ShowNumberOfItems { get; set; }
		public bool ShowSelection { get { return !HideSelection; } set { HideSelection = !value; } }
		public new SortOrder Sorting { get; set; }

		public int SelectedIndex
		{
			get { for (int i = 0; i < Items.Count; i++) if (Items[i].Selected) return i; return -1; } // SelectedIndices stays empty until the handle exists
			set
			{
				foreach (SWF.ListViewItem it in base.Items)
					it.Selected = false;
				if (value >= 0 && value < Items.Count)
				{
					base.Items[value].Selected = true;
					base.Items[value].Focused = true;
				}
			}
		}

		public ListViewItem SelectedItem
		{
			get { int i = SelectedIndex; return i < 0 ? null : Items[i]; }
		}

		/// <summary>Orders the rows by the sort column: by its HeaderSorter, else by text when Sorting is set.</summary>
		public new void Sort()
		{
			IComparer cmp = _sortColumn < Columns.Count ? (Columns[_sortColumn] as ColumnHeader)?.HeaderSorter : null;
			if (cmp == null && Sorting == SortOrder.None)
				return;
			if (cmp == null)
				cmp = StringComparer.CurrentCultureIgnoreCase;
			int col = _sortColumn, sign = Sorting == SortOrder.Descending ? -1 : 1;
			var rows = new List<SWF.ListViewItem>();
			foreach (SWF.ListViewItem it in base.Items)
				rows.Add(it);
			rows.Sort((a, b) => sign * cmp.Compare(Cell(a, col), Cell(b, col)));
			BeginUpdate();
			base.Items.Clear();
			base.Items.AddRange(rows.ToArray());
			EndUpdate();
		}

		static string Cell(SWF.ListViewItem it, int col)
		{
			return col < it.SubItems.Count ? it.SubItems[col].Text : string.Empty;
		}

		protected override void OnColumnClick(SWF.ColumnClickEventArgs e)
		{
			base.OnColumnClick(e);
			if ((Columns[e.Column] as ColumnHeader)?.HeaderSorter != null)
			{
				_sortColumn = e.Column;
				Sort();
			}
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			ListViewItem item = SelectedItem;
			if (item != null && item.Enabled)
				base.OnItemActivate(e);
		}

		/// <summary>Activation comes from a tap (OnClick), not from a double click.</summary>
		protected override void OnItemActivate(EventArgs e)
		{
		}
	}

	/// <summary>The items of a menu or of a menu item.</summary>
	public class MenuItemCollection : IEnumerable
	{
		readonly List<MenuItem> _items = new List<MenuItem>();
		internal event EventHandler Changed;

		public int Count { get { return _items.Count; } }
		public MenuItem this[int index] { get { return _items[index]; } }

		public int Add(MenuItem item)
		{
			_items.Add(item);
			item.Changed += (s, e) => Changed?.Invoke(s, e);
			Changed?.Invoke(this, EventArgs.Empty);
			return _items.Count - 1;
		}

		public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
	}

	/// <summary>The items that a CommandBar shows.</summary>
	public class MainMenu
	{
		public MainMenu() { MenuItems = new MenuItemCollection(); }
		public MenuItemCollection MenuItems { get; private set; }
	}

	/// <summary>A command of a CommandBar; Toggle items stay Pressed until pressed again; items with MenuItems pop up a list.</summary>
	public class MenuItem
	{
		string _text = string.Empty;
		bool _enabled = true, _checked, _pressed;
		Image _image, _imageSelected;
		int _width = 106;

		public MenuItem() { MenuItems = new MenuItemCollection(); MenuItems.Changed += (s, e) => OnChanged(); }
		public MenuItem(string text) : this() { _text = text; }

		public event EventHandler Click;
		public event EventHandler PopUp;
		internal event EventHandler Changed;

		public MenuItemCollection MenuItems { get; private set; }
		public bool Toggle { get; set; }
		public string Text { get { return _text; } set { _text = value; OnChanged(); } }
		public bool Enabled { get { return _enabled; } set { _enabled = value; OnChanged(); } }
		public bool Checked { get { return _checked; } set { _checked = value; OnChanged(); } }
		public bool Pressed { get { return _pressed; } set { _pressed = value; OnChanged(); } }
		public Image Image { get { return _image; } set { _image = value; OnChanged(); } }
		public Image ImageSelected { get { return _imageSelected; } set { _imageSelected = value; OnChanged(); } }
		public int Width { get { return _width; } set { _width = value; OnChanged(); } }

		/// <summary>Presses the item as a tap on its button does: flips Pressed of a Toggle item and raises Click.</summary>
		public void PerformClick()
		{
			if (!_enabled)
				return;
			if (Toggle)
				Pressed = !_pressed;
			Click?.Invoke(this, EventArgs.Empty);
		}

		internal void OnPopUp() { PopUp?.Invoke(this, EventArgs.Empty); }
		void OnChanged() { Changed?.Invoke(this, EventArgs.Empty); }
	}

	/// <summary>A bar of buttons, one per item of its Menu (then of Tail); follows the items' changes.</summary>
	public class CommandBar : SWF.Panel
	{
		MainMenu _menu;
		MenuItem[] _tail = new MenuItem[0];
		readonly List<SWF.Button> _buttons = new List<SWF.Button>();
		readonly List<MenuItem> _shown = new List<MenuItem>();

		public CommandBar()
		{
			Size = new Size(640, 43);
			BackColor = SystemColors.ControlDark;
		}

		public MainMenu Menu
		{
			get { return _menu; }
			set
			{
				if (_menu != null)
					_menu.MenuItems.Changed -= OnItemsChanged;
				_menu = value;
				if (_menu != null)
					_menu.MenuItems.Changed += OnItemsChanged;
				Sync();
			}
		}

		/// <summary>Items shown after the Menu's (a dialog's OK and Cancel).</summary>
		internal MenuItem[] Tail
		{
			set
			{
				foreach (MenuItem mi in _tail)
					mi.Changed -= OnItemsChanged;
				_tail = value;
				foreach (MenuItem mi in _tail)
					mi.Changed += OnItemsChanged;
				Sync();
			}
		}

		void OnItemsChanged(object sender, EventArgs e) { Sync(); }

		public override void Refresh()
		{
			Sync();
			base.Refresh();
		}

		void Sync()
		{
			_shown.Clear();
			if (_menu != null)
				foreach (MenuItem mi in _menu.MenuItems)
					_shown.Add(mi);
			_shown.AddRange(_tail);
			while (_buttons.Count > _shown.Count)
			{
				SWF.Button b = _buttons[_buttons.Count - 1];
				_buttons.RemoveAt(_buttons.Count - 1);
				b.Dispose();
			}
			while (_buttons.Count < _shown.Count)
			{
				var b = new SWF.Button { FlatStyle = SWF.FlatStyle.Flat, TextImageRelation = SWF.TextImageRelation.ImageBeforeText, Tag = _buttons.Count };
				b.Click += (s, e) => Press((int)((SWF.Button)s).Tag);
				_buttons.Add(b);
				Controls.Add(b);
			}
			int x = 0;
			for (int i = 0; i < _shown.Count; i++)
			{
				MenuItem mi = _shown[i];
				SWF.Button b = _buttons[i];
				b.Bounds = new Rectangle(x, 0, mi.Width, Height);
				x += mi.Width;
				b.Text = mi.Text;
				b.Font = Font;
				b.Enabled = mi.Enabled;
				b.Visible = mi.Text.Length > 0 || mi.Image != null;
				b.Image = mi.Pressed && mi.ImageSelected != null ? mi.ImageSelected : mi.Image;
				b.BackColor = mi.Pressed ? SystemColors.Highlight : SystemColors.Control;
				b.ForeColor = mi.Pressed ? SystemColors.HighlightText : SystemColors.ControlText;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Sync();
		}

		/// <summary>A tap on the i-th button: pops up the item's sub-items, or presses the item.</summary>
		void Press(int i)
		{
			MenuItem mi = _shown[i];
			bool wasOpen = _popUp != null && _popUpOf == mi;
			ClosePopUp();
			if (wasOpen)
			{
				if (mi.Toggle)
					mi.Pressed = false;
				return;
			}
			if (mi.MenuItems.Count == 0)
			{
				mi.PerformClick();
				return;
			}
			if (mi.Toggle)
				mi.Pressed = !mi.Pressed;
			mi.OnPopUp();
			ShowPopUp(mi, _buttons[i]);
		}

		SWF.Panel _popUp;
		MenuItem _popUpOf;

		/// <summary>The sub-items as a column of buttons above the item's button, over the window; a pick or a tap elsewhere on the bar closes it.</summary>
		void ShowPopUp(MenuItem mi, SWF.Button under)
		{
			ClosePopUp();
			SWF.Control top = TopLevelControl ?? Parent;
			var panel = new SWF.Panel { BackColor = SystemColors.ControlDark, Font = Font };
			int y = 0;
			foreach (MenuItem sub in mi.MenuItems)
			{
				if (sub.Text == "-")
					continue;
				MenuItem item = sub;
				var entry = new SWF.Button { FlatStyle = SWF.FlatStyle.Flat, Text = sub.Text, Enabled = sub.Enabled, TextAlign = ContentAlignment.MiddleLeft, BackColor = sub.Checked ? SystemColors.Highlight : SystemColors.Control, Bounds = new Rectangle(0, y, 240, 30) };
				entry.Click += (s, e) => { ClosePopUp(); if (mi.Toggle) mi.Pressed = false; item.PerformClick(); };
				panel.Controls.Add(entry);
				y += 30;
			}
			Point at = top.PointToClient(under.PointToScreen(Point.Empty));
			panel.Bounds = new Rectangle(Math.Max(0, Math.Min(at.X, top.ClientSize.Width - 240)), Math.Max(0, at.Y - y), 240, y);
			top.Controls.Add(panel);
			panel.BringToFront();
			_popUp = panel;
			_popUpOf = mi;
		}

		void ClosePopUp()
		{
			if (_popUp == null)
				return;
			_popUp.Parent.Controls.Remove(_popUp);
			_popUp.Dispose();
			_popUp = null;
		}
	}

	/// <summary>The title line of a view or dialog: its icon and text.</summary>
	public class TpsCtrlTitlePanel : SWF.Panel
	{
		readonly SWF.PictureBox _icon = new SWF.PictureBox { Dock = SWF.DockStyle.Left, Width = 24, SizeMode = SWF.PictureBoxSizeMode.CenterImage };
		readonly SWF.Label _label = new SWF.Label { Dock = SWF.DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Font = TpsFont.Font10b };

		public TpsCtrlTitlePanel()
		{
			Size = new Size(640, 24);
			Controls.Add(_label);
			Controls.Add(_icon);
			FormAppearance = true;
		}

		/// <summary>Drawn as a window caption (true) or as a view's title line (false).</summary>
		public bool FormAppearance
		{
			get { return BackColor == SystemColors.ActiveCaption; }
			set
			{
				BackColor = value ? SystemColors.ActiveCaption : SystemColors.Control;
				_label.ForeColor = value ? SystemColors.ActiveCaptionText : SystemColors.ControlText;
			}
		}

		public Image Icon { get { return _icon.Image; } set { _icon.Image = value; } }

		public override string Text
		{
			get { return base.Text; }
			set { base.Text = value; _label.Text = value; }
		}
	}
}
