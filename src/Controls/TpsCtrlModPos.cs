namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Rapid;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using CheckBox = System.Windows.Forms.CheckBox;
	using Label = System.Windows.Forms.Label;

	/// <summary>
	/// Modify position: writes the robot's current position into the robot targets of the
	/// selected instruction, into a target data given by its URL, or over a target value written
	/// in the text. Closed is raised when done or refused.
	/// </summary>
	public class TpsCtrlModPos : GTPUMasterDialog
	{
		/// <summary>ModPosErrorCode when the instruction's tool (work object) is not the active one.</summary>
		private const int ToolDiffers = unchecked((int)0xC004A800), WobjDiffers = unchecked((int)0xC004A801);

		private TextPos _selectedText;
		private string _symbolUrl;
		private string _targetString;
		private Task _task;
		private Module _module;
		private Label _lbQuestion;
		private CheckBox _cbDontAsk;
		private Control _msgBox, _parent;
		private bool _allowAll = true, _allowDeactivated, _checkMark;
		private int _errorCode;

		/// <summary>Works on the targets of the instructions in the selected text.</summary>
		public TpsCtrlModPos(TextPos selectedText, string toolSetting, string wobjSetting) : this()
		{
			_selectedText = selectedText;
		}

		/// <summary>Works on the target data with this URL.</summary>
		public TpsCtrlModPos(string symbolUrl) : this()
		{
			_symbolUrl = symbolUrl;
		}

		private TpsCtrlModPos()
		{
			_lbQuestion = new Label();
			_lbQuestion.Font = TpsFont.Font12;
			_lbQuestion.Location = new Point(20, 30);
			_lbQuestion.Size = new Size(600, 120);
			_cbDontAsk = new CheckBox();
			_cbDontAsk.Font = TpsFont.Font12;
			_cbDontAsk.Location = new Point(20, 170);
			_cbDontAsk.Size = new Size(600, 30);
			_cbDontAsk.Text = Resources.Manager.GetString("VIEWRCO_TXT_MODPOSNOCONFIRM");
			MainPanel.Controls.Add(_lbQuestion);
			MainPanel.Controls.Add(_cbDontAsk);
			Icon = Resources.RapidIcon;
			Text = Resources.Manager.GetString("VIEWRCO_TXT_MODPOSCAPTION");
			ActionItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_MODIFY");
		}

		/// <summary>Whether a task that is not selected in the task panel may be modified.</summary>
		public bool AllowDeactivatedTask
		{
			set { _allowDeactivated = value; }
		}

		/// <summary>Whether every target of the selection is modified, or only the first.</summary>
		public bool AllowModPosAll
		{
			set { _allowAll = value; }
		}

		/// <summary>True when the user asked not to be asked again.</summary>
		public bool CheckMark
		{
			get { return _checkMark || _cbDontAsk.Checked; }
		}

		/// <summary>0, or the code telling that the instruction's tool or work object is not the active one.</summary>
		public int ModPosErrorCode
		{
			get { return _errorCode; }
		}

		/// <summary>The task and module the targets are in.</summary>
		public void ActiveRapidScope(TaskInfo taskInfo, ModuleInfo moduleInfo, RoutineInfo routineInfo)
		{
			_task = new Task(taskInfo);
			_module = new Module(moduleInfo);
			string names = string.Empty;
			if (_selectedText != null)
			{
				foreach (TargetInfo t in _module.ModPossible(_selectedText))
					names += (names.Length == 0 ? string.Empty : ", ") + t.Name;
			}
			_lbQuestion.Text = string.Format(Resources.Manager.GetString("VIEWRCO_TXT_MODPOSQUESTION"), names);
		}

		/// <summary>Writes the position to the target data of the URL, after a confirmation when asked.</summary>
		public void ModPosOnSymbolUrl(Control parent, bool confirm)
		{
			Start(parent, confirm, _symbolUrl.Substring(_symbolUrl.LastIndexOf('/') + 1));
		}

		/// <summary>Writes targetString over the selected target value, after a confirmation when asked.</summary>
		public void ModPosOnTargetString(Control parent, string targetString, bool confirm)
		{
			_targetString = targetString;
			Start(parent, confirm, _module.GetText(_selectedText));
		}

		/// <summary>Modifies the selected instruction's targets without asking.</summary>
		public void ModPosWithOutConfirm(Control parent)
		{
			Start(parent, false, null);
		}

		/// <summary>Closes the dialog or its confirmation as cancelled.</summary>
		public void CloseDialog()
		{
			if (_msgBox != null)
				GTPUMessageBox.CloseMessageBox(_msgBox, DialogResult.Cancel);
			else if (Visible && Parent != null)
				CancelItem_Click(this, EventArgs.Empty);
		}

		private void Start(Control parent, bool confirm, string name)
		{
			_parent = parent;
			if (confirm)
			{
				GTPUMessageBox.Show(parent, new MessageBoxEventHandler(Confirm_Closed),
					string.Format(Resources.Manager.GetString("VIEWRCO_TXT_MODPOSQUESTION"), name), Text,
					MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out _msgBox, true, null);
				return;
			}
			Confirm_Closed(this, new MessageBoxEventArgs(DialogResult.OK));
		}

		private void Confirm_Closed(object sender, MessageBoxEventArgs e)
		{
			_msgBox = null;
			_checkMark = e.CheckMark;
			DialogResult = e.DialogResult == DialogResult.OK && ModPos(_parent) ? DialogResult.OK : DialogResult.Cancel;
			OnClosed(EventArgs.Empty);
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			if (ModPos(this))
				base.ActionItem_Click(sender, e);
		}

		/// <summary>Writes the current position; false, after a message, when it could not.</summary>
		private bool ModPos(Control parent)
		{
			try
			{
				if (!_allowDeactivated)
				{
					using (Rapid rapid = new Rapid())
					{
						foreach (Rapid.TaskPanelItem item in rapid.GetTaskPanel())
						{
							if (item.Name == _task.Name && item.State != TaskSelectionState.Selected)
								throw new GeneralException(unchecked((int)ReturnCodeRobAPI.InvalidArgument), "ModPos", "TpsCtrlModPos", "Task not selected");
						}
					}
				}
				if (_symbolUrl != null)
				{
					using (RapidData data = new RapidData(RapidDataInfo.CreateFromUrl(_symbolUrl)))
						data.Write(Position(_module.GetSymbolProperties(_symbolUrl).DataType), RapidData.ValueType.Actual);
				}
				else if (_targetString != null)
					_module.SetText(_selectedText, _targetString, ReplaceMode.Replace);
				else
					ModPosInstruction();
				return true;
			}
			catch (Exception ex)
			{
				GTPUMessageBox.Show(parent, null, Resources.Manager.GetString("VIEWRCO_TXT_ERRMODPOS"),
					Resources.Manager.GetString("VIEWRCO_TXT_ERRMODPOSCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "ModPos", ex);
				return false;
			}
		}

		/// <summary>The current position as a robtarget or jointtarget value.</summary>
		private string Position(string dataType)
		{
			return dataType == "jointtarget" ? _task.GetJointTargetString() : _task.GetRobTargetString();
		}

		/// <summary>
		/// Modifies the targets of the selection, last first so the earlier ranges stay valid: a
		/// named target's data is written, a value in the text is replaced. Then compares the
		/// instruction's tool and work object with the active ones.
		/// </summary>
		private void ModPosInstruction()
		{
			TargetCollection targets = _module.ModPossible(_selectedText);
			for (int i = _allowAll ? targets.Count - 1 : 0; i >= 0; i--)
			{
				TargetInfo t = targets[i];
				string value = Position(_module.GetObject(t.TextRange, ObjectDestination.PreferArgument).DataType);
				if (t.Name.StartsWith("[") || t.Name == "*")
					_module.SetText(t.TextRange, value, ReplaceMode.Replace);
				else
				{
					using (RapidData data = new RapidData(RapidDataInfo.CreateFromUrl(_module.GetSymbol(t.TextRange).Url)))
						data.Write(value, RapidData.ValueType.Actual);
				}
			}
			// e.g. "MoveL p10, v1000, z50, tool1\WObj:=wobj1;"
			string row = _module.GetText(_selectedText.StartRow, _selectedText.StartRow).Trim().TrimEnd(';');
			if (!row.StartsWith("Move", StringComparison.OrdinalIgnoreCase))
				return;
			int w = row.IndexOf("\\WObj:=", StringComparison.OrdinalIgnoreCase);
			string wobj = w < 0 ? "wobj0" : row.Substring(w + 7).Split('\\')[0].Trim();
			string tool = row.Substring(row.LastIndexOf(',') + 1).Split('\\')[0].Trim();
			using (Jogging jogging = Jogging.CreateDclJogging())
			{
				if (tool != jogging.ActiveTool)
					_errorCode = ToolDiffers;
				else if (wobj != jogging.ActiveWorkObject)
					_errorCode = WobjDiffers;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && _task != null)
			{
				_task.Dispose();
				_module.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
