/*
 * Shows the controller's tasks in a three-column list (task name, program name, task type),
 * preselects the current task and returns the chosen task's TaskInfo through SelectedTaskInfo. The
 * constructor only sets up headers and help text; Init must then be called to fill the list
 * through FillList and to hook item activation. FillList decides per task whether to list it from
 * its type, the motors-off state and the panel setting read by showOnlyNormalTasks. Activating an
 * item closes the dialog unless the controller is in manual full speed. GeneralException is passed
 * on through ReThrowException, while any other exception is reported through GenerateException.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Dcl.Data;
using static DRAVEVIO.Robotics.Dcl.FileSystem;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Motion;
using static DRAVEVIO.Robotics.Dcl.ObjectBrowser;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Settings;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Summary description for TpsCtrlTaskOpenDialog.
	/// </summary>
	internal class TpsCtrlTaskOpenDialog : TpsCtrlRapidListDialog
	{
		/// <summary>
		/// Construction does not fill the list; Init must be called afterwards.
		/// </summary>
		public TpsCtrlTaskOpenDialog (ControllerServer cServer) : base (cServer)
		{
			///
			/// Required for Windows Form Designer support
			///
			try
			{
				InitializeComponent ();
				// The control name is set only after the designer setup has run without throwing.
				Name = "PrgEdOpenDlg";
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException (this, "TpsCtrlTaskOpenDialog", ex);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			try
			{
				// The guard lets base.Dispose run only while the control is not yet disposed, so a
				// repeated Dispose call does nothing.
				if (!IsDisposed)
				{
					base.Dispose (disposing);
				}
			}

			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Dispose", ex);
			}

		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent ()
		{
			try
			{
				// The three widths add up to 618 (225 + 225 + 168).
				_columnHeader1.Text = Resources.Manager.GetString ("VIEWRCO_TXT_TASKSELH");
				_columnHeader1.Width = 225;

				_columnHeader2.Text = Resources.Manager.GetString ("VIEWRCO_TXT_TASKSELPRGH");
				_columnHeader2.Width = 225;

				_columnHeader3.Text = Resources.Manager.GetString ("VIEWRCO_TXT_TASKSELTYPEH");
				_columnHeader3.Width = 168;

				HelpText = Resources.Manager.GetString ("VIEWRCO_TXT_SELTASKOPEN");
				// Both items are switched off here, so the dialog is closed by activating a list
				// item in ListView_ItemActivate.
				ActionItemEnabled = false;
				CancelItemEnabled = false;

				Invalidate  ();
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException (this, "Init", ex);
			}
		}
		#endregion

		//---------------------------------------------------------------
		// TpsCtrlTaskOpenDialog.SelectedTaskInfo {}
		//
		// Description :
		//		Gets the selected task info
		//
		// Return value :
		//      TaskInfo of the selected item
		//
		//---------------------------------------------------------------
		public TaskInfo SelectedTaskInfo
		{
			get
			{
				// If nothing is selected, item is null and the cast throws; the exception goes to
				// GenerateException and, if that returns, null is returned.
				TaskInfo taskInfo = null;

				try
				{
					ListViewItem item = _listView.SelectedItem;
					// FillList stores each row's TaskInfo in Tag, so the cast matches every row it
					// adds.
					taskInfo = ((TaskInfo) item.Tag);
				}

				catch (Exception ex)
				{
					ExceptionHelp.GenerateException(this, "get_SelectedTaskInfo", ex);
				}

				return taskInfo;
			}
		}

		internal ListView.ListViewItemCollection Items
		{
			get
			{
				return _listView.Items;
			}
		}


		internal int SelectionIndex
		{
			get
			{
				return _listView.SelectedIndex;
			}
			set
			{
				_listView.SelectedIndex = value;
			}
		}

		//---------------------------------------------------------------
		// TpsCtrlTaskOpenDialog.Init()
		//
		// Description :
		//		Initializes the dialog.
		//
		// Return value :
		//      none
		//
		//---------------------------------------------------------------
		public new void Init ()
		{
			try
			{
				FillList ();

				// The handler is attached after the list is filled.
				_listView.ItemActivate	+= new EventHandler(ListView_ItemActivate);
			}

			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Init", ex);
			}

			catch (Exception	e)
			{
				ExceptionHelp.GenerateException(this, "Init", e);
			}
		}

		//---------------------------------------------------------------
		// TpsCtrlTaskOpenDialog.FillList()
		//
		// Description :
		//		Fills list with tasks.
		//
		// Return value :
		//      none
		//
		//---------------------------------------------------------------
		internal override void FillList()
		{
			// One flag is used for every task, so it must be cleared before the next task is
			// checked.
			bool entry_exists 	= false;

			try
			{
				_listView.Items.Clear();
				_listView.SuspendLayout();
  				// The operating mode is read once before the loop, and that value is used for
  				// every task.
  				bool motors_off = _cServer.Controller.OperatingMode == OperatingModeType.MotorsOff;
				TaskInfo taskInfo = null;
				foreach (TaskInfo info in _cServer.Tasks)
				{
					taskInfo = info;

					if (taskInfo.Type == TaskType.Normal)
					{
						entry_exists = true;
					}
					else if (!showOnlyNormalTasks())
					{
						entry_exists = true;
					}

					// Motors off overrides the setting: for example, a non-Normal task with the
					// setting All is listed with motors on but left out with motors off.
					if (motors_off && taskInfo.Type != TaskType.Normal)
					{
						entry_exists = false;
					}

					if (entry_exists)
					{
						// Without this reset, a task that sets neither branch above would inherit
						// true from the task before it.
						entry_exists = false;

						// The Task object is disposed once its program name and entry routine have
						// been read.
						using (Task t = new Task(taskInfo))
						{
							ListViewItem item = new ListViewItem(taskInfo.Name);

							string sProgName = t.ProgramName;
							// An empty program name shows the no-name text if the production entry
							// procedure exists, and the no-program text otherwise.
							if (sProgName.Length == 0)
							{
								if (TaskEntryExists(t))
								{
									sProgName = Resources.Manager.GetString ("VIEWRCO_TXT_NONAME");
								}
								else
								{
									sProgName = Resources.Manager.GetString ("VIEWRCO_TXT_NOPRG");
								}
							}

							item.SubItems.Add(sProgName);
							// The type column shows the enum member name as it is.
							item.SubItems.Add(taskInfo.Type.ToString());
							item.Tag = taskInfo;

							_listView.Items.Add (item);

							// A row is preselected when its URL equals the server's current task;
							// if several rows match, the last one stays selected.
							if ( (_cServer.Task != null) &&
								(taskInfo.Url == _cServer.Task.Info.Url) )
							{
								_listView.SelectedIndex = _listView.Items.Count - 1;
							}

						}
					}
				}

			// If no row matched the current task, the first row is selected so a non-empty list
			// always has a selection.
			if ((_listView.SelectedIndex < 0) && (_listView.Items.Count > 0) )
				{
					_listView.SelectedIndex = 0;
				}

				_listView.ResumeLayout ();
			}

			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "FillList", ex);
			}

			catch (Exception	e)
			{
				ExceptionHelp.GenerateException(this, "FillList", e);
			}
		}

		//---------------------------------------------------------------
		// TpsCtrlTaskOpenDialog.TaskEntryExists()
		//
		// Description :
		//		Check if task has an main entry routine.
		//
		// Return value :
		//      bool true if task has entry routine.
		//
		//---------------------------------------------------------------
		private bool TaskEntryExists (Task t)
		{
			bool taskEntry = false;

			try
			{
				// The search looks for the task's production entry point name as an exact,
				// non-local procedure within this task's URL.
				string entry = t.ProductionEntryPoint;

				SearchPropertiesLimited searchp;
				// The properties are reset to defaults first, so only the fields set below differ
				// from the default search.
				SearchPropertiesLimited.ResetSearchProperties (out searchp);

				searchp.Types = SymbolType.Procedure;
				searchp.Method = SymbolSearchMethod.Exact;
				searchp.LocalVisibility = false;

				RobSymbolDynamic [] robsymbol =	_cServer.Rapid.
					SearchSymbolsAndGetProperties (searchp, string.Empty,  entry,
					t.Info.Url);

				// Any match at all counts as the entry routine existing.
				if (robsymbol.Length > 0)
				{
					taskEntry = true;
				}

			}

			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "TaskEntryExists", ex);
			}

			catch (Exception	e)
			{
				ExceptionHelp.GenerateException(this, "TaskEntryExists", e);
			}

			return taskEntry;
		}

		//---------------------------------------------------------------
		// TpsCtrlTaskOpenDialog.ListView_ItemActivate()
		//
		// Description :
		//		... event, activate item.
		//
		// Return value :
		//      none
		//
		//---------------------------------------------------------------
		private void ListView_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				// in manual full speed show a warning instead of closing

				if (_cServer.Mode == OperatingModeType.ManualFullSpeed)
				{
					// In this mode the warning is shown and the dialog stays open with its
					// selection unchanged.
					GTPUMessageBox.Show(this, null,
						Resources.Manager.GetString ("COMMON_TXT_INMANAULFULLSPEED"),
						Resources.Manager.GetString ("COMMON_TXT_INMANAULFULLSPEEDTITLE"),
						MessageBoxIcon.Warning,
						MessageBoxButtons.OK);
				}
				else
				{
					CloseMe();
				}

			}

			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "ListView_ItemActivate", ex);
			}

			catch (Exception	ex)
			{
				ExceptionHelp.GenerateException(this, "ListView_ItemActivate", ex);
			}
		}

		////---------------------------------------------------------------
		// TpsCtrlTaskOpenDialog.showOnlyNormalTasks()
		//
		// Description :
		//		Read local TPS setting if view only normal tasks.
		//
		// Return value :
		//      bool true if view only normal tasks
		//
		//---------------------------------------------------------------
		private bool showOnlyNormalTasks()
		{
			try
			{
				// The setting is read anew on each call rather than cached.
				TpsFPSystemSettings fpsettings = new TpsFPSystemSettings(string.Empty);
				string level = fpsettings.GetProperty ("TaskPanelSettings", "level");

				// The stored string is compared with the enum member names, so any other value
				// falls through to the default below.
				if (level == TaskPanelSetting.Normal.ToString())
				{
					return true;
				}

				if (level == TaskPanelSetting.All.ToString())
				{
					return false;
				}
			}

			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "showOnlyNormalTasks", ex);
			}

			catch (Exception	ex)
			{
				ExceptionHelp.GenerateException(this, "showOnlyNormalTasks", ex);
			}

			// unknown setting or failure: show only normal tasks
			return true;
		}
	}
}
