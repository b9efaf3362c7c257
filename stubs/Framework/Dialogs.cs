// Stand-in for the pendant's dialogs (Tps.Windows.Forms): panels shown over their parent, closed by their commands.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using SWF = System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Windows.Forms
{
	/// <summary>A full-size dialog: title, MainPanel, and a command bar with the Menu's items, then OK (ActionItem) and Cancel.</summary>
	public class GTPUMasterDialog : SWF.Panel
	{
		readonly TpsCtrlTitlePanel _title = new TpsCtrlTitlePanel { Dock = SWF.DockStyle.Top };
		readonly CommandBar _bar = new CommandBar { Dock = SWF.DockStyle.Bottom, Font = TpsFont.Font10b };
		MainMenu _menu;
		bool _actionEnabled = true, _cancelEnabled = true, _loaded;

		public GTPUMasterDialog()
		{
			Size = new Size(640, 390);
			BackColor = SystemColors.Window;
			MainPanel = new SWF.Panel { Dock = SWF.DockStyle.Fill };
			Controls.Add(MainPanel);
			Controls.Add(_bar);
			Controls.Add(_title);
			ActionItem = new MenuItem(Manager.GetString("COMMON_TXT_OK"));
			CancelItem = new MenuItem(Manager.GetString("COMMON_TXT_CANCEL"));
			ActionItem.Click += (s, e) => ActionItem_Click(s, e);
			CancelItem.Click += (s, e) => CancelItem_Click(s, e);
			Menu = new MainMenu();
			UpdateTail();
		}

		public event EventHandler Closed;

		public SWF.Panel MainPanel { get; private set; }
		public MenuItem ActionItem { get; private set; }
		public MenuItem CancelItem { get; private set; }
		public SWF.DialogResult DialogResult { get; set; }
		public Image Icon { get { return _title.Icon; } set { _title.Icon = value; } }

		public MainMenu Menu
		{
			get { return _menu; }
			set { _menu = value; _bar.Menu = value; }
		}

		public bool ActionItemEnabled { get { return _actionEnabled; } set { _actionEnabled = value; UpdateTail(); } }
		public bool CancelItemEnabled { get { return _cancelEnabled; } set { _cancelEnabled = value; UpdateTail(); } }

		void UpdateTail()
		{
			_bar.Tail = new[] { _actionEnabled ? ActionItem : null, _cancelEnabled ? CancelItem : null }.Where(m => m != null).ToArray();
		}

		internal SWF.Control Bar { get { return _bar; } }
		internal SWF.Control Title { get { return _title; } }

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			_title.Text = Text;
		}

		/// <summary>Puts the dialog over the whole of its parent, in front.</summary>
		public void ShowMe(SWF.Control parent)
		{
			DialogResult = SWF.DialogResult.None;
			parent.Controls.Add(this);
			Bounds = parent.ClientRectangle;
			Anchor = SWF.AnchorStyles.Top | SWF.AnchorStyles.Bottom | SWF.AnchorStyles.Left | SWF.AnchorStyles.Right;
			if (!_loaded)
			{
				_loaded = true;
				OnLoad(EventArgs.Empty);
			}
			Show();
			BringToFront();
		}

		/// <summary>Hides the dialog and raises Closed.</summary>
		public void CloseMe()
		{
			Hide();
			OnClosed(EventArgs.Empty);
		}

		/// <summary>Called once, when the dialog is first shown.</summary>
		protected virtual void OnLoad(EventArgs e)
		{
		}

		protected virtual void OnClosed(EventArgs e)
		{
			Closed?.Invoke(this, e);
		}

		protected virtual void ActionItem_Click(object sender, EventArgs e)
		{
			DialogResult = SWF.DialogResult.OK;
			CloseMe();
		}

		protected virtual void CancelItem_Click(object sender, EventArgs e)
		{
			DialogResult = SWF.DialogResult.Cancel;
			CloseMe();
		}
	}

	/// <summary>A dialog that asks for one item: lines for the item's type and name, a description and the action above MainPanel.</summary>
	public class GTPUMasterDialog_Input1 : GTPUMasterDialog
	{
		public GTPUMasterDialog_Input1()
		{
			LabelAction = NewLabel(SWF.DockStyle.Top);
			LabelDescription = NewLabel(SWF.DockStyle.Top);
			var row = new SWF.Panel { Dock = SWF.DockStyle.Top, Height = 24 };
			LabelItem = NewLabel(SWF.DockStyle.Fill);
			LabelItemType = NewLabel(SWF.DockStyle.Left);
			LabelItemType.Width = 200;
			row.Controls.Add(LabelItem);
			row.Controls.Add(LabelItemType);
			Controls.Add(LabelAction);
			Controls.Add(LabelDescription);
			Controls.Add(row);
			Bar.SendToBack();
			Title.SendToBack();
		}

		static SWF.Label NewLabel(SWF.DockStyle dock)
		{
			return new SWF.Label { Dock = dock, Height = 24, Font = TpsFont.Font10b, TextAlign = ContentAlignment.MiddleLeft };
		}

		public SWF.Label LabelItemType { get; private set; }
		public SWF.Label LabelItem { get; private set; }
		public SWF.Label LabelDescription { get; private set; }
		public SWF.Label LabelAction { get; private set; }
	}

	/// <summary>A text-entry dialog; OK and Cancel raise Closing (which may keep it open), then Closed.</summary>
	public class AlphaPad : GTPUMasterDialog
	{
		readonly SWF.TextBox _box = new SWF.TextBox { Location = new Point(10, 20), Width = 610, Font = TpsFont.Font14 };

		public AlphaPad()
		{
			MainPanel.Controls.Add(_box);
		}

		public event CancelEventHandler Closing;

		public string SelectedText { get { return _box.Text; } set { _box.Text = value; } }

		protected override void OnLoad(EventArgs e)
		{
			_box.SelectAll();
			_box.Focus();
		}

		protected override void ActionItem_Click(object sender, EventArgs e) { Close(SWF.DialogResult.OK); }
		protected override void CancelItem_Click(object sender, EventArgs e) { Close(SWF.DialogResult.Cancel); }

		void Close(SWF.DialogResult result)
		{
			DialogResult = result;
			var args = new CancelEventArgs();
			Closing?.Invoke(this, args);
			if (!args.Cancel)
				CloseMe();
		}
	}

	/// <summary>Lists the files of InitialDirectory that match the chosen filter; OK sets FileName to the full path.</summary>
	public class GTPUFileDialog : GTPUMasterDialog
	{
		readonly SWF.ComboBox _filters = new SWF.ComboBox { DropDownStyle = SWF.ComboBoxStyle.DropDownList, Location = new Point(10, 8), Width = 400, Font = TpsFont.Font11 };
		readonly SWF.ListBox _files = new SWF.ListBox { Location = new Point(10, 40), Size = new Size(620, 190), Font = TpsFont.Font11 };
		readonly SWF.TextBox _name = new SWF.TextBox { Location = new Point(10, 240), Width = 620, Font = TpsFont.Font12 };
		string[] _patterns;

		public GTPUFileDialog()
		{
			MainPanel.Controls.Add(_filters);
			MainPanel.Controls.Add(_files);
			MainPanel.Controls.Add(_name);
			_files.SelectedIndexChanged += (s, e) => { if (_files.SelectedItem != null) _name.Text = (string)_files.SelectedItem; };
			_filters.SelectedIndexChanged += (s, e) => { FilterIndex = _filters.SelectedIndex; FillFiles(); };
			InitialDirectory = DefaultExt = Filter = FileName = string.Empty;
		}

		public string InitialDirectory { get; set; }
		/// <summary>Pairs "description|pattern[;pattern]|..."; without a pattern the files of DefaultExt are listed.</summary>
		public string Filter { get; set; }
		public int FilterIndex { get; set; }
		public string DefaultExt { get; set; }
		public bool AddExtension { get; set; }
		public string FileName { get; set; }

		protected override void OnLoad(EventArgs e)
		{
			string[] parts = Filter.Split('|');
			int pairs = parts.Length / 2;
			_patterns = new string[Math.Max(pairs, 1)];
			_patterns[0] = "*" + DefaultExt;
			for (int i = 0; i < pairs; i++)
			{
				_filters.Items.Add(parts[2 * i]);
				_patterns[i] = parts[2 * i + 1];
			}
			if (pairs == 0)
				_filters.Items.Add(_patterns[0]);
			_name.Text = Path.GetFileName(FileName);
			_filters.SelectedIndex = Math.Min(Math.Max(FilterIndex, 0), _filters.Items.Count - 1);
			FillFiles();
		}

		void FillFiles()
		{
			_files.Items.Clear();
			if (!Directory.Exists(InitialDirectory))
				return;
			foreach (string pattern in _patterns[Math.Max(_filters.SelectedIndex, 0)].Split(';'))
				foreach (string f in Directory.GetFiles(InitialDirectory, pattern.Trim(), SearchOption.AllDirectories).OrderBy(f => f))
					_files.Items.Add(f.Substring(InitialDirectory.TrimEnd('/', '\\').Length + 1));
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			string name = _name.Text.Trim();
			if (name.Length == 0)
				return;
			if (AddExtension && Path.GetExtension(name).Length == 0)
				name += DefaultExt;
			FileName = InitialDirectory.TrimEnd('/', '\\') + "/" + name;
			base.ActionItem_Click(sender, e);
		}
	}

	public class GTPUOpenFileDialog : GTPUFileDialog
	{
	}

	public class GTPUSaveFileDialog : GTPUFileDialog
	{
		public bool OverwritePrompt { get; set; }
	}

	public delegate void MessageBoxEventHandler(object sender, MessageBoxEventArgs e);

	/// <summary>The answer of a message box: the pressed button's result and text, the caller's state, the check box.</summary>
	public class MessageBoxEventArgs : EventArgs
	{
		public MessageBoxEventArgs(SWF.DialogResult result) : this(result, string.Empty, null) { }
		public MessageBoxEventArgs(SWF.DialogResult result, string buttonText) : this(result, buttonText, null) { }

		public MessageBoxEventArgs(SWF.DialogResult result, string buttonText, object state)
		{
			DialogResult = result;
			ButtonText = buttonText;
			State = state;
		}

		public SWF.DialogResult DialogResult { get; private set; }
		public string ButtonText { get; private set; }
		public object State { get; private set; }
		public bool CheckMark { get; internal set; }
	}

	/// <summary>An open message box.</summary>
	public interface IGTPUMessageBox
	{
		/// <summary>Closes the box as if a button with this result was pressed.</summary>
		void Close(SWF.DialogResult result);
	}

	/// <summary>Message boxes shown over a parent control; the handler gets the pressed button.</summary>
	public static class GTPUMessageBox
	{
		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text)
		{
			Show(parent, handler, text, string.Empty, SWF.MessageBoxIcon.None, SWF.MessageBoxButtons.OK);
		}

		public static void Show(SWF.Control parent, string text, string caption, SWF.MessageBoxIcon icon)
		{
			Show(parent, null, text, caption, icon, SWF.MessageBoxButtons.OK);
		}

		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, SWF.MessageBoxIcon icon)
		{
			Show(parent, handler, text, caption, icon, SWF.MessageBoxButtons.OK);
		}

		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, SWF.MessageBoxIcon icon, SWF.MessageBoxButtons buttons, params object[] state)
		{
			// In this stub the icon argument is ignored: Open gets a null image, so the box draws
			// no icon, whereas the pendant's message box shows the chosen icon.
			Open(parent, handler, text, caption, null, Results(buttons), null, false, state);
		}

		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, SWF.MessageBoxIcon icon, SWF.MessageBoxButtons buttons, bool checkBox, params object[] state)
		{
			Open(parent, handler, text, caption, null, Results(buttons), null, checkBox, state);
		}

		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, SWF.MessageBoxIcon icon, SWF.MessageBoxButtons buttons, out SWF.Control msgBox, params object[] state)
		{
			msgBox = Open(parent, handler, text, caption, null, Results(buttons), null, false, state);
		}

		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, SWF.MessageBoxIcon icon, SWF.MessageBoxButtons buttons, out SWF.Control msgBox, bool checkBox, params object[] state)
		{
			msgBox = Open(parent, handler, text, caption, null, Results(buttons), null, checkBox, state);
		}

		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, SWF.MessageBoxIcon icon, string[] buttonTexts, params object[] state)
		{
			Open(parent, handler, text, caption, null, null, buttonTexts, false, state);
		}

		public static void Show(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, Image image, string[] buttonTexts, out SWF.Control msgBox, params object[] state)
		{
			msgBox = Open(parent, handler, text, caption, image, null, buttonTexts, false, state);
		}

		/// <summary>Closes an open box as if a button with this result was pressed.</summary>
		public static void CloseMessageBox(SWF.Control msgBox, SWF.DialogResult result)
		{
			((IGTPUMessageBox)msgBox).Close(result);
		}

		static SWF.DialogResult[] Results(SWF.MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case SWF.MessageBoxButtons.OKCancel: return new[] { SWF.DialogResult.OK, SWF.DialogResult.Cancel };
				case SWF.MessageBoxButtons.YesNo: return new[] { SWF.DialogResult.Yes, SWF.DialogResult.No };
				case SWF.MessageBoxButtons.YesNoCancel: return new[] { SWF.DialogResult.Yes, SWF.DialogResult.No, SWF.DialogResult.Cancel };
				case SWF.MessageBoxButtons.RetryCancel: return new[] { SWF.DialogResult.Retry, SWF.DialogResult.Cancel };
				case SWF.MessageBoxButtons.AbortRetryIgnore: return new[] { SWF.DialogResult.Abort, SWF.DialogResult.Retry, SWF.DialogResult.Ignore };
				default: return new[] { SWF.DialogResult.OK };
			}
		}

		static SWF.Control Open(SWF.Control parent, MessageBoxEventHandler handler, string text, string caption, Image image, SWF.DialogResult[] results, string[] texts, bool checkBox, object[] state)
		{
			if (parent == null)
			{
				parent = SWF.Form.ActiveForm ?? (SWF.Application.OpenForms.Count > 0 ? SWF.Application.OpenForms[0] : new SWF.Form { ClientSize = new Size(640, 390) });
				parent.Show();
			}
			var box = new MessageBox(handler, state != null && state.Length > 0 ? state[0] : null);
			box.Fill(caption, text, image, checkBox);
			int n = results != null ? results.Length : texts.Length;
			for (int i = 0; i < n; i++)
			{
				// A text button answers Cancel when it is the Cancel text, else OK.
				SWF.DialogResult r = results != null ? results[i] : texts[i] == Manager.GetString("COMMON_TXT_CANCEL") ? SWF.DialogResult.Cancel : SWF.DialogResult.OK;
				box.AddButton(results != null ? r.ToString() : texts[i], r);
			}
			parent.Controls.Add(box);
			box.Bounds = parent.ClientRectangle;
			box.BringToFront();
			return box;
		}

		sealed class MessageBox : SWF.Panel, IGTPUMessageBox
		{
			readonly MessageBoxEventHandler _handler;
			readonly object _state;
			readonly SWF.CheckBox _check = new SWF.CheckBox { Location = new Point(20, 290), Width = 600, Visible = false };
			readonly SWF.FlowLayoutPanel _buttons = new SWF.FlowLayoutPanel { Dock = SWF.DockStyle.Bottom, Height = 43, FlowDirection = SWF.FlowDirection.RightToLeft };

			public MessageBox(MessageBoxEventHandler handler, object state)
			{
				_handler = handler;
				_state = state;
				BackColor = SystemColors.Window;
				Anchor = SWF.AnchorStyles.Top | SWF.AnchorStyles.Bottom | SWF.AnchorStyles.Left | SWF.AnchorStyles.Right;
				Size = new Size(640, 390);
			}

			public void Fill(string caption, string text, Image image, bool checkBox)
			{
				var title = new TpsCtrlTitlePanel { Dock = SWF.DockStyle.Top, Text = caption };
				var body = new SWF.Label { Location = new Point(20, 40), Size = new Size(600, 240), Font = TpsFont.Font12, Text = text, Image = image, ImageAlign = ContentAlignment.TopLeft, Padding = new SWF.Padding(image != null ? image.Width + 8 : 0, 0, 0, 0) };
				_check.Visible = checkBox;
				Controls.Add(body);
				Controls.Add(_check);
				Controls.Add(_buttons);
				Controls.Add(title);
			}

			public void AddButton(string text, SWF.DialogResult result)
			{
				var b = new SWF.Button { Text = text, Font = TpsFont.Font10b, Size = new Size(106, 40) };
				b.Click += (s, e) => Finish(result, text);
				_buttons.Controls.Add(b);
				_buttons.Controls.SetChildIndex(b, 0);
			}

			public void Close(SWF.DialogResult result)
			{
				Finish(result, result.ToString());
			}

			void Finish(SWF.DialogResult result, string text)
			{
				if (Parent != null)
					Parent.Controls.Remove(this);
				_handler?.Invoke(this, new MessageBoxEventArgs(result, text, _state) { CheckMark = _check.Checked });
				Dispose();
			}
		}
	}
}
