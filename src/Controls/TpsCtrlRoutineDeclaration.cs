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
	/// Common base of the routine dialogs: a routine's name, type (PROC, FUNC or TRAP), data type,
	/// parameters and the module it goes to. OK runs Apply of the dialog and closes it when Apply
	/// succeeds.
	/// </summary>
	public abstract class TpsCtrlRoutineDeclaration : GTPUMasterDialog
	{
		protected TextBox _tbName;
		protected Button _btName;
		private ComboBox _cbType;
		private TextBox _tbDataType;
		private TextBox _tbParams;
		protected ComboBox _cbModule;
		protected Task _task;
		/// <summary>The module the dialog was opened on.</summary>
		protected Module _module;
		/// <summary>The routine the dialog works on; null for a new routine.</summary>
		protected RoutineInfo _routineInfo;
		private bool _local;

		/// <param name="title">Resource key of the caption.</param>
		/// <param name="declaration">Whether type, data type and parameters are shown.</param>
		protected TpsCtrlRoutineDeclaration(string title, bool declaration)
		{
			try
			{
				Text = Resources.Manager.GetString(title);
				Icon = Resources.RapidIcon;
				ActionItemEnabled = true;
				CancelItemEnabled = true;
				_tbName = AddRow(0, "VIEWRCO_TXT_ROUTNAMEH", true);
				_btName = new Button();
				_btName.Location = new Point(520, 40);
				_btName.Size = new Size(100, 30);
				_btName.Text = "ABC...";
				_btName.Click += new EventHandler(Edit_Click);
				MainPanel.Controls.Add(_btName);
				_cbModule = new ComboBox();
				_cbModule.Font = TpsFont.Font12b;
				_cbModule.Location = new Point(240, 240);
				_cbModule.Size = new Size(280, 30);
				MainPanel.Controls.Add(_cbModule);
				AddRow(4, "VIEWRCO_TXT_MODULEH", false);
				if (declaration)
				{
					_cbType = new ComboBox();
					_cbType.Font = TpsFont.Font12b;
					_cbType.Location = new Point(240, 90);
					_cbType.Size = new Size(280, 30);
					_cbType.Items.Add("PROC");
					_cbType.Items.Add("FUNC");
					_cbType.Items.Add("TRAP");
					_cbType.SelectedIndex = 0;
					MainPanel.Controls.Add(_cbType);
					AddRow(1, "VIEWRCO_TXT_ROUTTYPEH", false);
					_tbDataType = AddRow(2, "VIEWRCO_TXT_DATATYPEH", true);
					_tbDataType.Text = "num";
					_tbParams = AddRow(3, "VIEWRCO_TXT_PARAMETERSH", true);
					Button btParams = new Button();
					btParams.Location = new Point(520, 190);
					btParams.Size = new Size(100, 30);
					btParams.Text = "...";
					btParams.Tag = _tbParams;
					btParams.Click += new EventHandler(Edit_Click);
					MainPanel.Controls.Add(btParams);
				}
				_btName.Tag = _tbName;
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRoutineDeclaration", ex);
			}
		}

		/// <summary>Adds the label of row n and, when asked, its text box.</summary>
		private TextBox AddRow(int n, string label, bool textBox)
		{
			Label lb = new Label();
			lb.Font = TpsFont.Font12b;
			lb.Location = new Point(20, 40 + 50 * n);
			lb.Size = new Size(210, 30);
			lb.Text = Resources.Manager.GetString(label);
			MainPanel.Controls.Add(lb);
			if (!textBox)
				return null;
			TextBox tb = new TextBox();
			tb.Font = TpsFont.Font12b;
			tb.ForeColor = Color.Green;
			tb.Location = new Point(240, 40 + 50 * n);
			tb.Size = new Size(270, 30);
			MainPanel.Controls.Add(tb);
			return tb;
		}

		/// <summary>The routine name as entered, trimmed.</summary>
		public string RoutineName
		{
			get { return _tbName.Text.Trim(); }
		}

		/// <summary>The name of the module chosen in the module list.</summary>
		public string SelectedModuleName
		{
			get { return _cbModule.SelectedItem == null ? string.Empty : _cbModule.SelectedItem.ToString(); }
			set
			{
				for (int i = 0; i < _cbModule.Items.Count; i++)
				{
					if (_cbModule.Items[i].ToString() == value)
						_cbModule.SelectedIndex = i;
				}
			}
		}

		/// <summary>Opens the dialog on a routine of a module and shows its declaration.</summary>
		public void Init(RoutineInfo routineInfo, Module module)
		{
			_routineInfo = routineInfo;
			_module = module;
			_tbName.Text = routineInfo.Name;
			if (_cbType == null)
				return;
			using (Routine r = new Routine(routineInfo, module))
			{
				// e.g. "LOCAL FUNC num Area(num a, num b)"
				string h = module.GetText(r.TextPos.StartRow, r.TextPos.StartRow).Trim();
				_local = h.StartsWith("LOCAL ", StringComparison.OrdinalIgnoreCase);
				if (_local)
					h = h.Substring(6).TrimStart();
				string kind = h.Substring(0, 4).ToUpperInvariant();
				h = h.Substring(4).Trim();
				if (kind == "FUNC")
				{
					_tbDataType.Text = h.Substring(0, h.IndexOf(' '));
					h = h.Substring(_tbDataType.Text.Length).Trim();
				}
				int p = h.IndexOf('(');
				_tbParams.Text = p < 0 ? string.Empty : h.Substring(p + 1, h.LastIndexOf(')') - p - 1).Trim();
				_cbType.SelectedItem = kind;
			}
		}

		/// <summary>Sets the task and lists its modules, with the current one selected.</summary>
		public void ActiveRapidScope(Task task, ModuleInfo moduleInfo, RoutineInfo routineInfo)
		{
			_task = task;
			_cbModule.Items.Clear();
			foreach (ModuleInfo mi in task.Modules)
				_cbModule.Items.Add(mi.Name);
			SelectedModuleName = moduleInfo.Name;
		}

		/// <summary>
		/// True when name is a valid, unreserved identifier that no other symbol of the task has
		/// (the routine self may keep its own name); otherwise a message is shown over parent.
		/// </summary>
		public static bool IsValidName(Control parent, Task task, string name, RoutineInfo self)
		{
			name = name.Trim();
			string reason = null;
			if (Rapid.IsValidIdentifier(name) != ValidIdentifierResult.ValidIdentifier)
				reason = "VIEWRCO_TXT_INVALIDROUTNAME";
			else if (Rapid.IsReservedWord(name))
				reason = "VIEWRDA_TXT_RESERVEDWORD";
			else if (self == null || string.Compare(self.Name, name, StringComparison.OrdinalIgnoreCase) != 0)
			{
				foreach (SymbolInfo si in task.SearchSymbolsByRegularExpression(new TextPos(0, 0, -1, -1), name, SymbolSearchMethod.CompleteSymbol, string.Empty, true))
				{
					if (string.Compare(si.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
						reason = "VIEWRCO_TXT_ERRNAMEALREADYEXIST";
				}
			}
			if (reason == null)
				return true;
			GTPUMessageBox.Show(parent, null, string.Format(Resources.Manager.GetString(reason), name),
				Resources.Manager.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
			return false;
		}

		/// <summary>Does the dialog's work; false when the input was refused.</summary>
		protected abstract bool Apply();

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				if (Apply())
					base.ActionItem_Click(sender, e);
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(this, null, string.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRROUTDECL"), RoutineName),
					Text, MessageBoxIcon.Error, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

		/// <summary>The kind chosen: PROC, FUNC or TRAP.</summary>
		protected string Kind
		{
			get { return (string)_cbType.SelectedItem; }
		}

		/// <summary>The declaration row of the routine, e.g. "FUNC num Area(num a, num b)".</summary>
		protected string Header()
		{
			string h = (_local ? "LOCAL " : string.Empty) + Kind + " " + (Kind == "FUNC" ? _tbDataType.Text.Trim() + " " : string.Empty) + RoutineName;
			return Kind == "TRAP" ? h : h + "(" + _tbParams.Text.Trim() + ")";
		}

		/// <summary>The whole text of the dialog's routine, its rows joined by "\n".</summary>
		protected string RoutineText(out TextPos rows)
		{
			using (Routine r = new Routine(_routineInfo, _module))
			{
				rows = new TextPos(_module.Info, r.TextPos.StartRow, 1, r.TextPos.EndRow, -1);
				return _module.GetText(rows).TrimEnd('\n');
			}
		}

		/// <summary>Inserts routine text before ENDMODULE of the module chosen in the list.</summary>
		protected void InsertInSelectedModule(string text)
		{
			foreach (ModuleInfo mi in _task.Modules)
			{
				if (mi.Name != SelectedModuleName)
					continue;
				using (Module m = new Module(mi))
				{
					int row = m.RowCount;
					while (row > 1 && !m.GetText(row, row).Trim().StartsWith("ENDMODULE", StringComparison.OrdinalIgnoreCase))
						row--;
					m.SetText(new TextPos(mi, row, 1, row, 0), text + "\n", ReplaceMode.Replace);
				}
			}
		}

		private void Edit_Click(object sender, EventArgs e)
		{
			try
			{
				AlphaPad pad = new AlphaPad();
				pad.Tag = ((Control)sender).Tag;
				pad.SelectedText = ((TextBox)pad.Tag).Text;
				pad.Text = Text;
				pad.Icon = Icon;
				pad.Closed += new EventHandler(Pad_Closed);
				pad.ShowMe(this);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Edit_Click", ex);
			}
		}

		private void Pad_Closed(object sender, EventArgs e)
		{
			AlphaPad pad = (AlphaPad)sender;
			if (pad.DialogResult == DialogResult.OK)
				((TextBox)pad.Tag).Text = pad.SelectedText;
			pad.Dispose();
		}
	}

	/// <summary>Declares a new routine at the end of the chosen module.</summary>
	public class TpsCtrlAddRoutine : TpsCtrlRoutineDeclaration
	{
		public TpsCtrlAddRoutine() : base("VIEWRCO_TXT_NEWROUTINE", true)
		{
		}

		/// <summary>Opens the dialog on a module, proposing a routine name it does not hold.</summary>
		public void Init(Module module)
		{
			_module = module;
			int n = 1;
			foreach (RoutineInfo ri in module.Routines)
			{
				if (ri.Name == "Routine" + n)
					n++;
			}
			_tbName.Text = "Routine" + n;
		}

		protected override bool Apply()
		{
			if (!IsValidName(this, _task, RoutineName, null))
				return false;
			InsertInSelectedModule("\t" + Header() + "\n\tEND" + Kind);
			return true;
		}
	}

	/// <summary>
	/// Rewrites the declaration of a routine in its module; the caller moves it when another
	/// module was chosen.
	/// </summary>
	public class TpsCtrlChangeDeclaration : TpsCtrlRoutineDeclaration
	{
		public TpsCtrlChangeDeclaration() : base("VIEWRCO_TXT_CHANGEDECL", true)
		{
		}

		protected override bool Apply()
		{
			if (!IsValidName(this, _task, RoutineName, _routineInfo))
				return false;
			TextPos rows;
			string[] text = RoutineText(out rows).Split('\n');
			string indent = text[0].GetIndent();
			// Header and end row in one edit, so the routine stays whole.
			text[0] = indent + Header();
			text[text.Length - 1] = indent + "END" + Kind;
			_module.SetText(rows, string.Join("\n", text), ReplaceMode.Replace);
			return true;
		}
	}

	/// <summary>Copies a routine under a new name into the chosen module.</summary>
	public class TpsCtrlCopyRoutine : TpsCtrlRoutineDeclaration
	{
		public TpsCtrlCopyRoutine() : base("VIEWRCO_TXT_COPYROUTINE", false)
		{
		}

		protected override bool Apply()
		{
			if (!IsValidName(this, _task, RoutineName, null))
				return false;
			TextPos rows;
			string text = RoutineText(out rows);
			// The first occurrence of the old name is the one in the declaration row.
			int i = text.IndexOf(_routineInfo.Name);
			InsertInSelectedModule(text.Substring(0, i) + RoutineName + text.Substring(i + _routineInfo.Name.Length));
			return true;
		}
	}

	/// <summary>Moves a routine to the chosen module: inserts it there and removes it from its own.</summary>
	public class TpsCtrlMoveRoutine : TpsCtrlRoutineDeclaration
	{
		public TpsCtrlMoveRoutine() : base("VIEWRCO_TXT_MOVEROUTINE", false)
		{
			_tbName.Enabled = false;
			_btName.Enabled = false;
		}

		/// <summary>The list of target modules.</summary>
		public ComboBox ModuleComboBox
		{
			get { return _cbModule; }
		}

		/// <summary>Moves the routine without showing the dialog.</summary>
		public void ActItem(object sender, EventArgs e)
		{
			Apply();
		}

		protected override bool Apply()
		{
			if (SelectedModuleName == _module.Name)
				return true;
			TextPos rows;
			string text = RoutineText(out rows);
			InsertInSelectedModule(text);
			_module.SetText(rows, string.Empty, ReplaceMode.Insert);
			return true;
		}
	}
}
