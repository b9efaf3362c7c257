namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Rapid;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
	using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
	using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
	using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

	/// <summary>The declarations a changed instruction needs, readable as their texts.</summary>
	public class Declarations
	{
		private readonly string[] _texts;

		internal Declarations(string[] texts)
		{
			_texts = texts;
		}

		public static implicit operator string[](Declarations declarations)
		{
			return declarations._texts;
		}
	}

	/// <summary>
	/// The argument editor of an instruction: lists its arguments; the chosen one gets a declared
	/// data of its type from the list, a new value through the alpha pad, or, when optional, is
	/// turned on or off. InstructionText is the whole new instruction.
	/// </summary>
	public class TpsCtrlChangeInstruction : GTPUMasterDialog_Input1
	{
		/// <summary>One argument: parameter name, data type, whether required, and its text (null: an optional one left out).</summary>
		private class Arg
		{
			public string Name, DataType, Value;
			public bool Required;
		}

		private ListView _lvArgs, _lvData;
		private Button _btOptional;
		private ModuleInfo _moduleInfo;
		/// <summary>True for an instruction of the program, whose caller does not declare the new data names.</summary>
		private bool _declare;
		/// <summary>The instruction name; null for a statement template, whose fixed texts are in _parts.</summary>
		private string _name;
		private string[] _parts;
		private List<Arg> _args = new List<Arg>();
		private List<string> _declarations = new List<string>();
		private TextCollection _variables = new TextCollection();

		/// <summary>A statement template (":=", RETURN, RAISE) whose parameter value holds the text, e.g. "RETURN &lt;EXP&gt;;".</summary>
		public TpsCtrlChangeInstruction(InstructionInfo info, TextPos position, ModuleInfo moduleInfo, int argument) : this(moduleInfo)
		{
			InstructionParameter p = info.Parameters[argument];
			_parts = Regex.Split(p.Value, "<[A-Z]+>");
			foreach (Match m in Regex.Matches(p.Value, "<[A-Z]+>"))
				_args.Add(new Arg { Name = m.Value, DataType = p.DataType, Required = true, Value = m.Value });
			Fill(0);
		}

		/// <summary>A new instruction from the picklist; the argument holding value is chosen first.</summary>
		public TpsCtrlChangeInstruction(InstructionInfo info, TextPos position, ModuleInfo moduleInfo, string value) : this(moduleInfo)
		{
			_name = info.Name;
			int selected = 0;
			foreach (InstructionParameter p in info.Parameters)
			{
				if (p.Value == value && selected == 0)
					selected = _args.Count;
				_args.Add(new Arg { Name = p.Name, DataType = p.DataType, Required = p.Required, Value = p.Required ? p.Value : null });
			}
			Fill(selected);
		}

		/// <summary>An instruction of the program, text as written; argument is the number of the argument chosen first, or -1.</summary>
		public TpsCtrlChangeInstruction(ObjectInfo objectInfo, ModuleInfo moduleInfo, string text, int argument) : this(moduleInfo)
		{
			_declare = true;
			text = text.Trim().TrimEnd(';');
			int assign = text.IndexOf(":=");
			if (assign > 0 && text.Substring(0, assign).Trim().IndexOfAny(new char[] { '\\', ',', ' ', '\t' }) < 0)
			{
				// e.g. "reg1 := reg1 + 1"
				_parts = new string[] { string.Empty, " := ", ";" };
				_args.Add(new Arg { Name = "<VAR>", DataType = objectInfo.DataType, Required = true, Value = text.Substring(0, assign).Trim() });
				_args.Add(new Arg { Name = "<EXP>", DataType = objectInfo.DataType, Required = true, Value = text.Substring(assign + 2).Trim() });
			}
			else
			{
				List<string> tokens = Split(text);
				List<string> required = tokens.FindAll(x => !x.StartsWith("\\"));
				_name = tokens[0];
				using (Module module = new Module(moduleInfo))
				{
					Instruction instruction = new Instruction(moduleInfo.Url, objectInfo.Position, module);
					int n = 1;
					foreach (InstructionParameter p in instruction.Info.Parameters)
					{
						Arg a = new Arg { Name = p.Name, DataType = p.DataType, Required = p.Required };
						if (p.Required)
							a.Value = n < required.Count ? required[n++] : "<EXP>";
						else
						{
							string t = tokens.Find(x => x.StartsWith("\\" + p.Name + ":=") || x == "\\" + p.Name);
							if (t != null)
								a.Value = t.Length > p.Name.Length + 1 ? t.Substring(p.Name.Length + 3) : string.Empty;
						}
						_args.Add(a);
					}
				}
			}
			Fill(Math.Max(argument, 0));
		}

		private TpsCtrlChangeInstruction(ModuleInfo moduleInfo)
		{
			_moduleInfo = moduleInfo;
			_lvArgs = NewList(0, 130, "VIEWRCO_TXT_ARGUMENTH", "VIEWRDA_TXT_VALUEH");
			_lvArgs.ItemActivate += new EventHandler(LvArgs_ItemActivate);
			_lvData = NewList(135, 95, "VIEWRDA_TXT_NAMEH", null);
			_lvData.Width = 520;
			_lvData.ItemActivate += new EventHandler(LvData_ItemActivate);
			Button btValue = new Button();
			btValue.Location = new Point(525, 135);
			btValue.Size = new Size(110, 40);
			btValue.Text = "ABC...";
			btValue.Click += new EventHandler(BtValue_Click);
			_btOptional = new Button();
			_btOptional.Location = new Point(525, 185);
			_btOptional.Size = new Size(110, 40);
			_btOptional.Text = Resources.Manager.GetString("VIEWRCO_TXT_OPTARG");
			_btOptional.Click += new EventHandler(BtOptional_Click);
			MainPanel.Controls.Add(btValue);
			MainPanel.Controls.Add(_btOptional);
			Icon = Resources.RapidIcon;
			Text = Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION");
			LabelItemType.Text = Resources.Manager.GetString("VIEWRCO_TXT_ACTINSTRUCTION");
		}

		private ListView NewList(int top, int height, string column1, string column2)
		{
			ListView lv = new ListView();
			lv.Location = new Point(-1, top);
			lv.Size = new Size(641, height);
			lv.View = View.Details;
			foreach (string c in new string[] { column1, column2 })
			{
				if (c == null)
					continue;
				ColumnHeader col = new ColumnHeader();
				col.Text = Resources.Manager.GetString(c);
				col.Width = 250;
				lv.Columns.Add(col);
			}
			MainPanel.Controls.Add(lv);
			return lv;
		}

		/// <summary>True when one of the parameters is optional.</summary>
		public static bool HasOptional(InstructionParameter[] parameters)
		{
			return Array.Exists(parameters, p => !p.Required);
		}

		/// <summary>The whole instruction with the arguments as they are now, e.g. "MoveL p10, v1000, z50, tool0\WObj:=wobj1;".</summary>
		public string InstructionText
		{
			get
			{
				if (_name == null)
				{
					string s = _parts[0];
					for (int i = 0; i < _args.Count; i++)
						s += _args[i].Value + _parts[i + 1];
					return s;
				}
				string text = _name;
				bool first = true;
				foreach (Arg a in _args)
				{
					if (a.Value == null)
						continue;
					if (a.Required)
						text += (first ? " " : ", ") + a.Value;
					else
						text += (first ? " \\" : "\\") + a.Name + (a.Value.Length == 0 ? string.Empty : ":=" + a.Value);
					first = false;
				}
				return text + ";";
			}
		}

		/// <summary>True when new data names were given that must be declared.</summary>
		public bool DeclarationsNeeded
		{
			get { return _declarations.Count > 0; }
		}

		/// <summary>The declarations of the new data names, e.g. "VAR num reg7;".</summary>
		public Declarations DeclarationTexts
		{
			get { return new Declarations(_declarations.ToArray()); }
		}

		/// <summary>Keeps the declarations of a generated template: the texts 0 to last of texts.</summary>
		public void SetVariablesToDeclare(TextCollection texts, int last)
		{
			_variables = new TextCollection();
			for (int i = 0; i <= last; i++)
				_variables.Add(texts[i]);
		}

		/// <summary>The declarations kept with SetVariablesToDeclare; empty when none.</summary>
		public TextCollection GetVariablesToDeclare()
		{
			return _variables;
		}

		/// <summary>Fills the argument list and chooses argument n.</summary>
		private void Fill(int n)
		{
			_lvArgs.Items.Clear();
			foreach (Arg a in _args)
			{
				ListViewItem item = new ListViewItem(a.Name);
				item.SubItems.Add(a.Value ?? string.Empty);
				_lvArgs.Items.Add(item);
			}
			LabelItem.Text = InstructionText;
			_lvArgs.SelectedIndex = Math.Min(n, _args.Count - 1);
			LvArgs_ItemActivate(this, EventArgs.Empty);
		}

		private Arg Selected
		{
			get { return _lvArgs.SelectedIndex < 0 ? null : _args[_lvArgs.SelectedIndex]; }
		}

		/// <summary>Lists the data of the chosen argument's type.</summary>
		private void LvArgs_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				_lvData.Items.Clear();
				Arg a = Selected;
				_btOptional.Enabled = a != null && !a.Required;
				if (a == null || a.DataType == "switch")
					return;
				using (RapidDataBrowser browser = new RapidDataBrowser())
				{
					foreach (RapidDataInfo rdi in browser.GetRapidData(_moduleInfo.Url, a.DataType, false, true, SymbolSearchMethod.All))
						_lvData.Items.Add(new ListViewItem(rdi.Name));
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "LvArgs_ItemActivate", ex);
			}
		}

		private void SetValue(string value)
		{
			int n = _lvArgs.SelectedIndex;
			_args[n].Value = value;
			Fill(n);
		}

		private void LvData_ItemActivate(object sender, EventArgs e)
		{
			if (Selected != null && _lvData.SelectedItem != null)
				SetValue(_lvData.SelectedItem.Text);
		}

		/// <summary>Turns the chosen optional argument on or off.</summary>
		private void BtOptional_Click(object sender, EventArgs e)
		{
			Arg a = Selected;
			SetValue(a.Value != null ? null : a.DataType == "switch" ? string.Empty : "<EXP>");
		}

		private void BtValue_Click(object sender, EventArgs e)
		{
			if (Selected == null)
				return;
			AlphaPad pad = new AlphaPad();
			pad.SelectedText = Selected.Value ?? string.Empty;
			pad.Text = Selected.Name;
			pad.Closed += new EventHandler(Pad_Closed);
			pad.ShowMe(this);
		}

		/// <summary>Takes the new value; a name that is no data of the argument's type gets a declaration.</summary>
		private void Pad_Closed(object sender, EventArgs e)
		{
			AlphaPad pad = (AlphaPad)sender;
			string value = pad.SelectedText.Trim();
			if (pad.DialogResult == DialogResult.OK)
			{
				bool known = Rapid.IsValidIdentifier(value) != ValidIdentifierResult.ValidIdentifier || Rapid.IsReservedWord(value);
				foreach (ListViewItem item in _lvData.Items)
					known |= string.Compare(item.Text, value, StringComparison.OrdinalIgnoreCase) == 0;
				if (!known && !string.IsNullOrEmpty(Selected.DataType))
					_declarations.Add(string.Format("VAR {0} {1};", Selected.DataType, value));
				SetValue(value);
			}
			pad.Dispose();
		}

		/// <summary>
		/// OK; for an instruction of the program, once its caller has written the instruction, the new data
		/// names are declared after the module's declarations (declared before, a pointer move could re-select).
		/// </summary>
		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				base.ActionItem_Click(sender, e);
				if (_declare && DeclarationsNeeded)
				{
					using (Module module = new Module(_moduleInfo))
					{
						TextPos tp;
						module.GetObjectListExt(_moduleInfo.Url, RobObjectListType.ProgDef, out tp);
						string indent = module.GetText(tp.EndRow, tp.EndRow).GetIndent();
						foreach (string declaration in _declarations)
							module.SetText(new TextPos(_moduleInfo, tp.EndRow, -1, tp.EndRow, -1), "\n" + indent + declaration, ReplaceMode.AppendAfter, QueryMode.Force);
					}
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}

		/// <summary>
		/// Splits an instruction into its name and its arguments at the top-level ',' and '\';
		/// an optional one keeps its '\': "MoveL p10,v1000\WObj:=w1" gives MoveL, p10, v1000, \WObj:=w1.
		/// </summary>
		private static List<string> Split(string text)
		{
			int n = 0;
			while (n < text.Length && !char.IsWhiteSpace(text[n]) && text[n] != '\\')
				n++;
			List<string> tokens = new List<string>();
			tokens.Add(text.Substring(0, n));
			int depth = 0, start = n;
			bool quote = false;
			for (int i = n; i <= text.Length; i++)
			{
				char c = i < text.Length ? text[i] : ',';
				if (c == '"')
					quote = !quote;
				else if (quote)
					continue;
				else if (c == '[' || c == '(' || c == '{')
					depth++;
				else if (c == ']' || c == ')' || c == '}')
					depth--;
				else if (depth == 0 && (c == ',' || c == '\\'))
				{
					if (text.Substring(start, i - start).Trim().Length > 0)
						tokens.Add(text.Substring(start, i - start).Trim());
					start = c == '\\' ? i : i + 1;
				}
			}
			return tokens;
		}
	}
}
