using System;
using System.Collections.Generic;

using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics;

using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.RapidTextBox;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	///	<c>TpsCtrlTaskSelector</c> represents a dockable window which collects infomation about the 
	///	tasks and the loaded programs in each task.
	/// </summary>
	internal class TpsCtrlTaskSelector: TpsCtrlRapidListDialog,IDisposable
	{
		/// <summary>
		/// A null grant means the user does not hold that right. Menu building and the click
		/// handlers both treat null as denied.
		/// </summary>
		private Grant _grantEDIT = null;
		private Grant _grantLOAD = null;
		private Grant _grantBACKUP = null;
        private TpsFPSystemSettings fpSystemSetting;
        private List<Task> _taskList;
        string _uasViewLevel = String.Empty;
		
		/// <summary>
		/// This event is triggered when display UAS denied messagebox 
		/// </summary>
		public event EventHandler UasDeniedEvent;
		
		#region Constructors

		/// <summary>
		/// Constructors
		/// </summary>
		public TpsCtrlTaskSelector(ControllerServer cServer):base(cServer)
		{
			try
			{
				//Check the UAS rights for the goup usages.
				_grantBACKUP = cServer.Controller.CheckUASRights("UAS_BACKUP");
				_grantLOAD = cServer.Controller.CheckUASRights("UAS_RAPID_LOADPROGRAM");
				_grantEDIT = cServer.Controller.CheckUASRights("UAS_RAPID_EDIT");
			    // The settings object is kept in a field so that updateMenu can read the view
			    // level again later.
			    fpSystemSetting = new TpsFPSystemSettings(string.Empty);

                // The view level is read once here for building the menu. updateMenu reads it
                // again when the settings file changes.
                _uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");
				
				// InitializeComponent decides which File items to add from the grants and from
				// _uasViewLevel, so both must be set before this call.
				InitializeComponent();
				ABBinit();
				// Name of this view, used for Layout
				Name = "PrgEdTaskPrg";

			    // Changes to the settings file arrive through this category. updateMenu then shows
			    // or hides the File menu for the new view level.
			    TafReflector.SubscribeCategory(
			        this, new TafReflectorEventHandler(updateMenu),
			        new string[] { "XML_FILE_CHANGED" });
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlTaskSelector", ex);
			}
		}

		#endregion
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!IsDisposed)
				{
                    if (disposing)
                    {
                        // Handlers are detached and the Task objects disposed only when disposing
                        // is true. On the finalizer path the list is just dropped.
                        UnsubscribeProgramChange();
                    }
					// The list is cleared of its reference only after unsubscribing, because
					// UnsubscribeProgramChange walks this list.
					this._taskList = null;
					base.Dispose (disposing);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "Dispose", ex);
			}

		}
		
		#region Forms Designer code

		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miFile;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miAddNewProgram;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miAddExistingProgram;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miProgramSaveAs;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miProgramRename;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miProgramClose;

		/// <summary>
		/// This event is triggered when 'Add new program' item in 'File' menu is clicked
		/// </summary>
		public event EventHandler AddProgramClick;

		/// <summary>
		/// This event is triggered when 'Add existing program' item in 'File' menu is clicked
		/// </summary>
		public event EventHandler LoadProgramClick;

		/// <summary>
		/// This event is triggered when 'Save as' item in 'File' menu is clicked
		/// </summary>
		public event EventHandler SaveAsProgramClick;
		
		/// <summary>
		/// This event is triggered when 'Rename program' item in 'File' menu is clicked
		/// </summary>
		public event EventHandler RenameProgramClick;
		
		/// <summary>
		/// This event is triggered when 'Close program' item in 'File' menu is clicked
		/// </summary>
		public event EventHandler CloseProgramClick;

		private void InitializeComponent()
		{
			_miFile = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miAddNewProgram = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miAddExistingProgram = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miProgramSaveAs = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miProgramRename = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			_miProgramClose = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            

            DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem myMenuItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem("-");

			_miAddNewProgram.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDADDNPRG");
			_miAddExistingProgram.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDADDEPRG");
	        _miProgramSaveAs.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDSAVEASPRG");
	        _miProgramRename.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDRENPRG");
	        _miProgramClose.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDCLOSEPRG");
			_miFile.Text = Resources.Manager.GetString("VIEWRCO_CMDITEMTEXT_FILE");
			
            bool _hideGroupItems = string.Equals(_uasViewLevel, UASViewLevelTypes.INEXPERIENCED.ToString());
			bool _groupItemsExists = false;
			
			if( (_grantEDIT == null) || (_grantLOAD == null) )
			{
				if (_hideGroupItems)
				{
					_miFile.MenuItems.Add ( _miAddNewProgram );
					_miAddNewProgram.Click += new EventHandler(OnUasDeniedEvent);
				}
			}
			else
			{
				_miFile.MenuItems.Add ( _miAddNewProgram );
				_miAddNewProgram.Click += new EventHandler(AddNewProgram_Click);
				_groupItemsExists = true;
			}
			if( _grantLOAD == null)
			{
				if (_hideGroupItems)
				{
					_miFile.MenuItems.Add (_miAddExistingProgram);
					_miAddExistingProgram.Click += new EventHandler(OnUasDeniedEvent);
					_groupItemsExists = true;
				}
				else
				{
					_groupItemsExists = false;
				}
			}
			else
			{
				_miFile.MenuItems.Add (_miAddExistingProgram);
				_miAddExistingProgram.Click += new EventHandler(AddExistingProgram_Click);
				_groupItemsExists = true;
			}
			
			if (_groupItemsExists)
			{
				_miFile.MenuItems.Add (myMenuItem);
			}

			if( _grantBACKUP == null)
			{
				if (_hideGroupItems)
				{
					_miFile.MenuItems.Add (_miProgramSaveAs);
					_miProgramSaveAs.Click += new EventHandler(OnUasDeniedEvent);
					_groupItemsExists = true;
				}
				else
				{
					_groupItemsExists = false;
				}
			}
			else
			{
				_miFile.MenuItems.Add (_miProgramSaveAs);
				_miProgramSaveAs.Click += new EventHandler(ProgramSaveAs_Click);
				_groupItemsExists = true;
			}
			
			if (_groupItemsExists)
			{
				_miFile.MenuItems.Add (myMenuItem);
			}

			if( _grantEDIT == null)
			{
				if (_hideGroupItems)
				{
					_miFile.MenuItems.Add ( _miProgramRename );
					_miProgramRename.Click += new EventHandler(OnUasDeniedEvent);
					_groupItemsExists = true;
				}
				else
				{
					_groupItemsExists = false;
				}
			}
			else
			{
				_miFile.MenuItems.Add ( _miProgramRename );
				_miProgramRename.Click += new EventHandler(ProgramRename_Click);
				_groupItemsExists = true;
			}
			
			if (_groupItemsExists)
			{
				_miFile.MenuItems.Add (myMenuItem);
			}

			if( _grantLOAD == null)
			{
				if (_hideGroupItems)
				{
					_miFile.MenuItems.Add (_miProgramClose);
					_miProgramClose.Click += new EventHandler(OnUasDeniedEvent);
				}
			}
			else
			{
				_miFile.MenuItems.Add (_miProgramClose);
				_miProgramClose.Click += new EventHandler(ProgramClose_Click);
			}

            if (_miFile.MenuItems.Count > 0)
            {
                _miFile.PopUp += new System.EventHandler(this._miFile_PopUp);
            }
            else
            {
                _miFile.Text = "";
            }

			base.Menu.MenuItems.Add ( _miFile );
			
			// set the Text for the column header objects 
			this._columnHeader1.Text = Resources.Manager.GetString("VIEWRCO_TXT_TASKSELH");
			this._columnHeader1.Width = 225;
			this._columnHeader2.Text = Resources.Manager.GetString("VIEWRCO_TXT_TASKSELPRGH");
			this._columnHeader2.Width = 225;
			this._columnHeader3.Text = Resources.Manager.GetString("VIEWRCO_TXT_TASKSELTYPEH");
			this._columnHeader3.Width = 168;
			
			this.HelpText = Resources.Manager.GetString("VIEWRCO_TXT_SELTASK");
			
			this.ActionItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDSHOWMODULES");
			this.CancelItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDSHOWCODE");
			
			Invalidate();
		}
		
		/// <summary>
		/// Sets the name of the list view.
		/// </summary>
		private void ABBinit()
		{
			this._listView.Name = "PrgEdTaskPrgLV";
		}

        ///<summary>
        ///This Property returns the selected taskInfo.
        ///</summary>
        public TaskInfo SelectedTaskInfo
        {
            get
            {
                TaskInfo taskInfo = null;
                try
                {
                    // The Tag holds the TaskInfo set in FillList. A failure while reading it is
                    // passed to GenerateException, and null is returned if no TaskInfo was
                    // obtained.
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item = this._listView.SelectedItem;
                    taskInfo = item.Tag as TaskInfo;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_SelectedTaskInfo", ex);
                }
                return taskInfo;
            }
        }
		
		/// <summary>
		/// UasDeniedEvent
		/// </summary>
		public void OnUasDeniedEvent(object sender, System.EventArgs e)
		{
			try
			{
				// The event is raised only when there are subscribers, so a click with no listener
				// does nothing.
				if(this.UasDeniedEvent != null)
					this.UasDeniedEvent(this, new EventArgs());
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "UasDeniedEvent", ex);
			}
		}
		
		/// <summary>
		/// Event handler for the 'Add new Program' item in the 'File' menu.
		/// </summary>
		/// <param name="sender">Object that triggered the event.</param>
		/// <param name="e">Other data associated with the event. </param>
		public void AddNewProgram_Click(object sender, System.EventArgs e)
		{
			try
			{
				//At least one of these grants is not available.
				if ( (this._grantEDIT == null ) || (this._grantLOAD == null) )
					OnUasDeniedEvent(this, EventArgs.Empty);
				else if ( AddProgramClick != null )
					AddProgramClick(this, new EventArgs());

				// The full speed warning is shown after the event is raised, whether or not the
				// right was granted.
				if (this._cServer.Mode == OperatingModeType.ManualFullSpeed)
				{
					GTPUMessageBox.Show(null, null, Resources.Manager.GetString("COMMON_TXT_INMANAULFULLSPEED"), Resources.Manager.GetString("COMMON_TXT_INMANAULFULLSPEEDTITLE"),
						System.Windows.Forms.MessageBoxIcon.Warning, MessageBoxButtons.OK);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "AddNewProgram_Click", ex);
			}
		}

		/// <summary>
		/// Event handler for the 'Add existing Program' item in the 'File' menu.
		/// </summary>
		/// <param name="sender">Object that triggered the event.</param>
		/// <param name="e">Other data associated with the event. </param>
		public void AddExistingProgram_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (this._grantLOAD == null)
					OnUasDeniedEvent(this, EventArgs.Empty);
				else if ( LoadProgramClick != null )
					this.LoadProgramClick(this, new EventArgs());

				if (this._cServer.Mode == OperatingModeType.ManualFullSpeed)
				{
					GTPUMessageBox.Show(null, null, Resources.Manager.GetString("COMMON_TXT_INMANAULFULLSPEED"), Resources.Manager.GetString("COMMON_TXT_INMANAULFULLSPEEDTITLE"),
						System.Windows.Forms.MessageBoxIcon.Warning, MessageBoxButtons.OK);
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "AddExistingProgram_Click", ex);
			}
		}

        /// <summary>
        /// Subscribes to program change events on all the tasks in the controller.
        /// </summary>
        protected override void SubscribeProgramChange()
        {
            try
            {
                // Subscriptions are built from the list items, so an empty list is filled first.
                // Otherwise no task would be subscribed.
                if (this._listView.Items.Count < 1)
                {
                    FillList();
                }

                if (this._taskList == null)
                {
                    this._taskList = new List<Task>();
                }

                TaskInfo taskInfo = null;
                Task task;
                
                // For each task in the list subscribe to program change event.
                foreach (DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem listViewItem in _listView.Items)
                {
                    taskInfo = listViewItem.Tag as TaskInfo;

                    if (taskInfo != null)
                    {
                        // Each Task object is kept in _taskList so it keeps raising ProgramChange.
                        // It is released in UnsubscribeProgramChange.
                        task = new Task(taskInfo);
                        task.ProgramChange += OnTaskProgramChanged;
                        this._taskList.Add(task);
                    }
                    else
                    {
                        NetTrace.Write(
                            "[TpsCtrlTaskSelector].SubscribeProgramChange: Failed to get Task '{0}'\n", listViewItem.Text);
                    }
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "SubscribeProgramChange", ex );
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SubscribeProgramChange", ex);
            }
        }

        /// <summary>
        /// Unsubscribes from program change events on all the tasks in the list.
        /// </summary>
        protected override void UnsubscribeProgramChange()
        {
            try
            {
                foreach (Task task in this._taskList)
                {
                    task.ProgramChange -= OnTaskProgramChanged;
                    task.Dispose();
                }
                this._taskList.Clear();
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "UnsubscribeProgramChange", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UnsubscribeProgramChange", ex);
            }
        }

		/// <summary>
		/// Fills the items in the list
		/// </summary>
		internal override void FillList()
		{
			bool toBeDisplayed = false;
			try
			{
				this._listView.Items.Clear();
				// Layout is suspended while items are added and resumed after the default
				// selection is made.
				this._listView.SuspendLayout();
				for (int cnt=0; cnt<this._cServer.Tasks.Length; cnt++)
				{
					TaskInfo currentTask = this._cServer.Tasks[cnt];

					// Filter the tasks to be displayed
                    if (currentTask.Type == TaskType.Standard)
                    {
                        toBeDisplayed = true;
                    }
                    else
                    {
                        if (!showOnlyNormalTasks())
                        {
                            toBeDisplayed = true;
                        }
                    }
					// In automatic mode only standard tasks are listed, whatever the task panel
					// setting says.
					if(this._cServer.Controller.OperatingMode == OperatingModeType.Automatic && currentTask.Type != TaskType.Standard)
					{
						toBeDisplayed = false;
					}
					if(toBeDisplayed)
					{
						// The flag is declared outside the loop, so it is cleared here. Otherwise
						// a displayed task would also make the next filtered-out task visible.
						toBeDisplayed = false;
						using( Task task = new Task(currentTask) )
						{
							DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem currentItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(currentTask.Name);
							string loadedPrg = task.ProgramName;
							// An empty program name can mean two things. Either a program without
							// a name is loaded, shown when the task has its production entry
							// procedure, or no program is loaded at all.
							if (loadedPrg.Length == 0)
							{
								// Unnamed program entry OR no program
								if (TaskEntryExists(task))
								{
									// Unnamed program entry
									loadedPrg = Resources.Manager.GetString("VIEWRCO_TXT_NONAME");
								}
								else
								{
									// No program
									loadedPrg = Resources.Manager.GetString("VIEWRCO_TXT_NOPRG");
								}
							}
							currentItem.SubItems.Add(loadedPrg);
							// The type column shows the enum name of the task type as it is,
							// without going through the resources.
							currentItem.SubItems.Add(currentTask.Type.ToString());
							// The TaskInfo is kept in the Tag, and SelectedTaskInfo, the File
							// popup and subscription code read it back from there.
							currentItem.Tag = currentTask;
							this._listView.Items.Add(currentItem);

							// Select the active task.
							if (this._cServer.Task != null)
							{
								if (currentTask.Url == this._cServer.Task.Info.Url)
								{
									// The item was just appended, so Count - 1 is its index. This
									// preselects the task that the controller server currently
									// points at.
									this._listView.SelectedIndex = (this._listView.Items.Count - 1);
								}
							}
						}
					}
				}
				// If the active task was filtered out or is not set, the first listed task is
				// selected, as long as the list is not empty.
				if ( this._listView.SelectedIndex < 0 && this._listView.Items.Count > 0 )
					this._listView.SelectedIndex = 0;
				this._listView.ResumeLayout();
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "FillList", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "FillList", ex);
			}
		}

		/// <summary>
		/// Event handler for the 'Save As Program' item in the 'File' menu.
		/// </summary>
		/// <param name="sender">Object that triggered the event.</param>
		/// <param name="e">Other data associated with the event. </param>
		private void ProgramSaveAs_Click(object sender, System.EventArgs e)
		{
			try
			{
				if ( this.SaveAsProgramClick != null )
					this.SaveAsProgramClick(this, new EventArgs());
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "ProgramSaveAs_Click", ex);
			}
		}
		
		/// <summary>
		/// Event handler for the 'Close Program' item in the 'File' menu.
		/// </summary>
		/// <param name="sender">Object that triggered the event.</param>
		/// <param name="e">Other data associated with the event. </param>
		private void ProgramClose_Click(object sender, System.EventArgs e)
		{
			try
			{
				if ( this.CloseProgramClick != null )
					this.CloseProgramClick(this, new EventArgs());
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "ProgramClose_Click", ex);
			}
		}

		/// <summary>
		/// Event handler for the 'Rename Program' item in the 'File' menu.
		/// </summary>
		/// <param name="sender">Object that triggered the event.</param>
		/// <param name="e">Other data associated with the event. </param>
		private void ProgramRename_Click(object sender, System.EventArgs e)
		{
			try
			{
				if ( this.RenameProgramClick != null )
					this.RenameProgramClick(this, new EventArgs());
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "ProgramRename_Click", ex);
			}
		}

		private void _miFile_PopUp(object sender, EventArgs e)
		{
			try
			{
                if (this._listView.SelectedIndex != -1)
                {
                    // The Task created here is disposed right away. It is only needed to read the
                    // program state of the selected task.
                    using( Task task = new Task( (TaskInfo) this._listView.SelectedItem.Tag) )
                    {
                        // Save as needs either a named program or an entry procedure, which marks
                        // an unnamed program as loaded.
                        _miProgramSaveAs.Enabled = (task.ProgramName != String.Empty || TaskEntryExists(task));
                        _miProgramRename.Enabled = _miProgramClose.Enabled = task.ProgramExist;
                    }
                }

				// These run after the selection checks above, so their values are the ones that
				// stand when the menu opens. In ManualFullSpeed every item is disabled; in any
				// other mode the add items are enabled and the others keep the state set above.
				_miAddExistingProgram.Enabled = this._cServer.Mode != OperatingModeType.ManualFullSpeed;
				_miAddNewProgram.Enabled = this._cServer.Mode != OperatingModeType.ManualFullSpeed;
				_miProgramSaveAs.Enabled &= this._cServer.Mode != OperatingModeType.ManualFullSpeed;
				_miProgramRename.Enabled &= this._cServer.Mode != OperatingModeType.ManualFullSpeed;
				_miProgramClose.Enabled &= this._cServer.Mode != OperatingModeType.ManualFullSpeed;
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this, "_miFile_PopUp", ex);
			}
		}
		#endregion

		/// <summary>
		/// Check if an entry point exists in this task.
		/// </summary>
		/// <param name="t">Current task</param>
		/// <returns>True if an entry exists, otherwise false.</returns>
		private bool TaskEntryExists(Task t)
		{
			bool retVal = false;
			try
			{
				// The entry point name comes from the task and is used as the delimited search
				// name for procedures in this task's URL.
				string searchedName = t.ProductionEntryPoint;
				
				// Properties for symbols search
				SearchPropertiesLimited incomingSearchProperties = new SearchPropertiesLimited();
				// The search properties are reset to defaults before the three fields below are
				// set, so no other criteria carry over.
				SearchPropertiesLimited.ResetSearchProperties(out incomingSearchProperties);
				
				incomingSearchProperties.Types = DRAVEVIO.Robotics.Dcl.Rapid.SymbolType.Procedure;
				incomingSearchProperties.Method = SymbolSearchMethod.Delimited;
				// With local visibility off, only procedures visible outside their module match
				// the entry point name.
				incomingSearchProperties.LocalVisibility = false;

				using(Dcl.Rapid.Rapid rapid = new Dcl.Rapid.Rapid())
				{
					RobSymbolDynamic[] foundSymbols = rapid.SearchSymbolsAndGetProperties(
						incomingSearchProperties, string.Empty, searchedName, t.Info.Url);
					// Any match at all counts as the entry existing; the number of matches is not
					// checked.
					if( foundSymbols.Length > 0 )
						retVal = true;
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "TaskEntryExists", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TaskEntryExists", ex);
			}
			return retVal;
		}

		/// <summary>
		/// Checks whether the view settings contain Normal Task Panel settings.
		/// Returns true if the settings are normal.
		/// </summary>
		/// <returns>true or false</returns>
		private bool showOnlyNormalTasks()
		{
			try
			{
                TpsFPSystemSettings fpSystemSetting = new TpsFPSystemSettings(string.Empty);
                // A new settings object is created on each call, so a changed task panel setting
                // takes effect on the next FillList.
                string val = fpSystemSetting.GetProperty("TaskPanelSettings", "level");
				if (val == TaskPanelSetting.Normal.ToString())
				{
					return true;
				}
				if (val == TaskPanelSetting.AllTasks.ToString())
				{
					return false;
				}
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "showOnlyNormalTasks", ex);
			}
			catch(Exception ex)
			{
				ExceptionHelp.GenerateException(this, "showOnlyNormalTasks", ex);
			}
			// A setting that is neither Normal nor AllTasks, or one that could not be read, falls
			// back to showing normal tasks only.
			return true;
		}

	    private void updateMenu(object sender, TafReflectionMessage msg)
		{
			try
			{
                _uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");
		    	//checking result and mode for uas
                bool _hideGroupItems = string.Equals(_uasViewLevel, UASViewLevelTypes.INEXPERIENCED.ToString());
				// Only a user missing the edit or load right is affected. With an inexperienced
				// view level, File stays visible so that clicks can raise UasDeniedEvent;
				// otherwise File is blanked and disabled.
				if( (_grantEDIT == null) || (_grantLOAD == null) )
				{
					if (_hideGroupItems)
					{
						//The "File" menu item is set to the text
						_miFile.Text = Resources.Manager.GetString("VIEWRCO_CMDITEMTEXT_FILE");
						_miFile.Enabled = true;
					}
					else
					{
						_miFile.Text = "";
						_miFile.Enabled = false;
					}
				}
			    
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "updateMenu", ex);
			}
		}

	}//End of class TpsCtrlTaskSelector
}// End of Namespace DRAVEVIO.Robotics.Tps.Controls
