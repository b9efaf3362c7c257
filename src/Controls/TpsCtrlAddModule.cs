/*
 * Asks for a module name and type, and on OK creates an empty module of that name in a task. Init
 * must run before the dialog is used: it stores the task and proposes a name. The name can be
 * typed or entered through the alpha pad. Pad input is checked by IsValidName before the pad may
 * close, and the OK handler checks the name once more. OK writes a one-module text file to the
 * temp folder, loads it into the task with LoadModule and deletes the file.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Rapid;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
	using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
	using Label = System.Windows.Forms.Label;
	using TextBox = System.Windows.Forms.TextBox;

	/// <summary>
	/// Dialog that asks for the name and type (program or system) of a new module and, on OK,
	/// creates the empty module in the task.
	/// </summary>
	public class TpsCtrlAddModule : GTPUMasterDialog
	{
		/// <summary>
		/// Edited directly or filled from the alpha pad; ModuleName reads it trimmed.
		/// </summary>
		private TextBox _tbName;
		private Button _btName;
		private ComboBox _cbType;
		/// <summary>
		/// Set by Init; read both by the free-name search and by the OK handler.
		/// </summary>
		private Task _task;

		public TpsCtrlAddModule()
		{
			try
			{
				Label lbName = new Label();
				lbName.Font = TpsFont.Font12b;
				lbName.Location = new Point(50, 120);
				lbName.Size = new Size(210, 23);
				lbName.Text = Resources.Manager.GetString("VIEWRCO_TXT_MODNAMEH");

				Label lbType = new Label();
				lbType.Font = TpsFont.Font12b;
				lbType.Location = new Point(50, 176);
				lbType.Size = new Size(210, 23);
				lbType.Text = Resources.Manager.GetString("VIEWRCO_TXT_MODTYPEH");

				_tbName = new TextBox();
				_tbName.Font = Resources.Font16CourierNew;
				_tbName.ForeColor = Color.Green;
				_tbName.Location = new Point(268, 120);
				_tbName.Size = new Size(232, 30);
				// Attached here, before Init sets the text, so the proposed name also updates the
				// OK button.
				_tbName.TextChanged += new EventHandler(Name_TextChanged);

				_btName = new Button();
				_btName.Font = TpsFont.Font12b;
				_btName.Location = new Point(500, 120);
				_btName.Size = new Size(100, 30);
				_btName.Text = "ABC...";
				_btName.Click += new EventHandler(BtName_Click);

				_cbType = new ComboBox();
				_cbType.Font = TpsFont.Font12b;
				_cbType.Location = new Point(268, 176);
				_cbType.Size = new Size(332, 30);
				_cbType.Items.Add(ModuleType.Normal);
				_cbType.Items.Add(ModuleType.SystemModule);
				// The items are ModuleType values, so the OK handler can cast SelectedItem
				// straight back; index 0 makes Normal the default.
				_cbType.SelectedIndex = 0;

				Icon = Resources.RapidIcon;
				Text = Resources.Manager.GetString("VIEWRCO_TXT_NEWMODULE");
				ActionItemEnabled = true;
				CancelItemEnabled = true;
				MainPanel.Controls.Add(lbName);
				MainPanel.Controls.Add(lbType);
				MainPanel.Controls.Add(_tbName);
				MainPanel.Controls.Add(_btName);
				MainPanel.Controls.Add(_cbType);
				Name = "AddModule";
			}
			catch (Exception ex)
			{
				// Exceptions during building are passed to GenerateException, not to
				// HandleException as in the event handlers.
				ExceptionHelp.GenerateException(this, "TpsCtrlAddModule", ex);
			}
		}

		/// <summary>Sets the task the module is created in and proposes a free name.</summary>
		public void Init(Task task)
		{
			_task = task;
			int n = 1;
			// Takes the first number not already in use, matched case-insensitively: with Module1
			// and MODULE2 in the task, n ends at 3 and Module3 is proposed.
			while (FindModule(task, "Module" + n))
				n++;
			_tbName.Text = "Module" + n;
		}

		/// <summary>The module name as entered, trimmed.</summary>
		public string ModuleName
		{
			get { return _tbName.Text.Trim(); }
		}

		/// <summary>
		/// True when the name is a valid, unreserved identifier that no module of the task
		/// has; otherwise a message is shown over parentMsg.
		/// </summary>
		public static bool IsValidName(Control parentMsg, string moduleName, Task task)
		{
			if (!TpsCtrlChangeModDeclaration.IsValidName(parentMsg, moduleName))
				return false;
			// Trimmed here because Pad_Closing passes the pad's text untrimmed.
			if (FindModule(task, moduleName.Trim()))
			{
				GTPUMessageBox.Show(parentMsg, null,
					string.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRNAMEALREADYEXIST"), moduleName.Trim()),
					Resources.Manager.GetString("VIEWRCO_TXT_ERRMODCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
				return false;
			}
			return true;
		}

		private static bool FindModule(Task task, string name)
		{
			foreach (ModuleInfo mi in task.Modules)
			{
				if (string.Compare(mi.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return true;
			}
			return false;
		}

		/// <summary>Creates the module: writes its text to a file and loads it into the task.</summary>
		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			string name = ModuleName;
			try
			{
				// On an invalid name a message has already been shown; returning leaves the dialog
				// open for another try.
				if (!IsValidName(this, name, _task))
					return;
				bool sys = (ModuleType)_cbType.SelectedItem == ModuleType.SystemModule;
				// A file of its own, so no file in HOME is overwritten.
				string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + (sys ? ".sys" : ".mod"));
				// For name Weld of system type this writes "MODULE Weld(SYSMODULE)\nENDMODULE\n"
				// to Weld.sys.
				System.IO.File.WriteAllText(path, string.Format("MODULE {0}{1}\nENDMODULE\n", name, sys ? "(SYSMODULE)" : string.Empty));
				_task.LoadModule(path, LoadMode.AddLast);
				System.IO.File.Delete(path);
				// Reached only after a valid name and a load without exception, so a failure keeps
				// the dialog open and shows the error message below.
				base.ActionItem_Click(sender, e);
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this, null,
					string.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRMODCREATE"), name),
					Resources.Manager.GetString("VIEWRCO_TXT_ERRMODCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

		private void Name_TextChanged(object sender, EventArgs e)
		{
			// A name of only spaces counts as empty and disables OK.
			ActionItem.Enabled = _tbName.Text.Trim().Length > 0;
		}

		private void BtName_Click(object sender, EventArgs e)
		{
			try
			{
				AlphaPad pad = new AlphaPad();
				pad.SelectedText = _tbName.Text;
				pad.Text = Text;
				pad.Icon = Icon;
				pad.Closing += new System.ComponentModel.CancelEventHandler(Pad_Closing);
				pad.Closed += new EventHandler(Pad_Closed);
				pad.ShowMe(this);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "BtName_Click", ex);
			}
		}

		private void Pad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			AlphaPad pad = (AlphaPad)sender;
			// Cancelling the Closing event keeps the pad open when its name is refused; the
			// message appears over the pad.
			if (pad.DialogResult == DialogResult.OK)
				e.Cancel = !IsValidName(pad, pad.SelectedText, _task);
		}

		private void Pad_Closed(object sender, EventArgs e)
		{
			AlphaPad pad = (AlphaPad)sender;
			if (pad.DialogResult == DialogResult.OK)
				_tbName.Text = pad.SelectedText;
			pad.Dispose();
		}
	}
}
