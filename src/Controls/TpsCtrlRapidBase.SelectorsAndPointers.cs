/*
 * Drives the RAPID program view's module and routine selector dialogs and keeps the editor in step
 * with the controller's program and motion pointers. Selector Closed handlers read the dialog
 * result, set the current module or routine on CtrlServer, load the matching text position into
 * _tpsCtrlRapidEditor, and then hand control back by setting CtrlServer.ActiveControl to this
 * control. Add, copy, move, change, rename and delete requests go to a program manager, whose
 * RoutineChanged or ModuleChanged event reports completion. Pointer-change events are moved off
 * the UI thread and serialized on _lockObj, and any work that touches the UI is posted back with
 * BeginInvoke or Invoke. CtrlServer.ActiveControl also decides whether a pointer change is
 * processed at all.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Cfg;
using DRAVEVIO.Robotics.Tps.SystemSettings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Tps.Controls;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Summary description for ViewRapid.
	/// </summary>
	public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
	{
        #region ModuleSelector handling
        /// <summary>
        /// Handles the module selector's add request. Reading the task's program pointer works as a
        /// probe. If the read succeeds, a Yes/No question is shown with onAddModPPLostAnswer as its
        /// callback, and no module is created here. If it fails with PP_INVALID_USE, there is no
        /// pointer to lose, and the module is added at once.
        /// </summary>
        private void _ctrlModSelector_AddModuleClick(object sender, EventArgs e)
		{
            // Create a new module
			try
			{
				// the global instruction list and the I/O-lists for 
				// the new module shall be empty
				bool bAddmodule = false;
				try
				{
					var tmp = CtrlServer.Task.ProgramPointer;
                    // Ask if the user really wants to create a new module
                    GTPUMessageBox.Show(this, onAddModPPLostAnswer,
                                        Resources.Manager.GetString("VIEWRCO_TXT_ADDMODLOOSEPP"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_SELMOD"),
                                        MessageBoxIcon.Question, MessageBoxButtons.YesNo);
				}
				catch(GeneralException myException)
				{
					// Any GeneralException with a return code other than PP_INVALID_USE is passed
					// to ReThrowException, and bAddmodule stays false.
					ReturnCodeRobAPI returnCode;
					returnCode = (ReturnCodeRobAPI)myException.HResult;
					if (returnCode == ReturnCodeRobAPI.PP_INVALID_USE) // ProgramPointer not found (OK)
					{
						bAddmodule = true;
					}
					else
					{
						ExceptionHelp.ReThrowException(this, "_ctrlModSelector_AddModuleClick", myException);
					}
				}

				try
				{
					if (bAddmodule)
					{
                        CreateProgramManager(CtrlServer.Task.Info, true);
						// ProgramManager_ModuleChanged is attached to the newly created manager
						// before AddNewModule runs, so it receives that manager's result.
						_programManager.ModuleChanged += new MessageBoxEventHandler(ProgramManager_ModuleChanged);
						_programManager.AddNewModule();
					}
				}
				catch(Exception Ex)
				{
					ExceptionHelp.HandleException(this, "_ctrlModSelector_AddModuleClick", Ex);
				}				
			}
			catch(Exception Ex)
			{
				ExceptionHelp.HandleException(this, "_ctrlModSelector_AddModuleClick", Ex);
			}
		}

		/// <summary>
		/// Runs when the module selector closes and decides whether a module must be selected. OK
		/// selects the dialog's module. A cancel with no module shown looks up the module named by
		/// _modSelInitModule and selects it if found. A cancel with an unchanged module
		/// (ChangeCount equal to _storedCC) only refreshes the pointer markers. A cancel after the
		/// module changed selects the dialog's module again, so the editor reloads it.
		/// </summary>
		private void _ctrlModSelector_Closed(object sender, EventArgs e)
		{
			try
			{
				// Detaching here means the next showing of the dialog holds a single
				// RefreshRequest handler. A delegate built anew removes an equal one, because
				// delegate equality compares target and method.
				_ctrlModSelector.RefreshRequest -= new EventHandler(OnRapidListDialog_RefreshRequest);

				// Read before the result check, because the cancel branch for a changed module
				// also uses it.
				ModuleInfo moduleToSelect = _ctrlModSelector.SelectedModuleInfo();
				bool bSelect = false;

				if (_ctrlModSelector.DialogResult == DialogResult.OK)
				{
					bSelect = true;
				}
				else
				{
					if (CtrlServer.Module == null)
					{
						// The list is refreshed before the search, so the stored name is matched
						// against the controller's current modules.
						CtrlServer.UpdateModuleList();

                        foreach (RobSymbolDynamic symbol in CtrlServer.Modules)
                        {
                            // Matches by name only; the first module with that name is taken.
                            if (_modSelInitModule == symbol.Name)
                            {
                                moduleToSelect = new ModuleInfo(symbol);
                                bSelect = true;
                                break;
                            }
                        }
						// With no module to select, the editor is emptied, and the active-module
						// and title updates run with null arguments.
						if (!bSelect)
						{ 
							// We can't set the the empty module - set an empty text instead
							_tpsCtrlRapidEditor.Relax(null, null);
							OnActiveModuleChangedUpdate(null, null);
							OnTitleTextChangedUpdate(null, null);
						}
					}
					else if (_storedCC == CtrlServer.Module.ChangeCount)
					{
						// Check if ProgramPointer in this module
						// could be changed by now (::GetProgramPointer())
						CtrlServer.UpdateProgramPointer();
						// The program pointer marker is placed only when the pointer lies in the
						// shown module, compared by URL; otherwise -1 clears it. The motion
						// pointer below is handled the same way.
						if (CtrlServer.ProgramPointer != null && CtrlServer.ProgramPointer.Module.Url == CtrlServer.Module.Info.Url)
						{
							_tpsCtrlRapidEditor.SetProgramPointer(CtrlServer.ProgramPointer.Position.StartRow);
						}
						else
						{
							_tpsCtrlRapidEditor.SetProgramPointer(-1);
						}
						// Check if MotionPointer in this module
						// could be changed by now (::GetMotionPointer())
						CtrlServer.UpdateMotionPointer();
						if (CtrlServer.MotionPointer != null && CtrlServer.MotionPointer.Module.Url == CtrlServer.Module.Info.Url)
						{
							_tpsCtrlRapidEditor.SetMotionPointer(CtrlServer.MotionPointer.Position.StartRow);
						}
						else
						{
							_tpsCtrlRapidEditor.SetMotionPointer(-1);
						}
					}
					else
					{
						// The module's change count differs from the value stored when the dialog
						// opened, so the module is reloaded through the selection below.
						bSelect = true;
					}
				}
	
				// make the selection
				if (bSelect)
				{
					_tpsCtrlRapidEditor.ClearSelection();
					CtrlServer.SetModule(moduleToSelect);
					// The view depends on the routine count. With 0 routines, the module is shown
					// from row 1, column 1. With 1, that routine's declaration is opened directly.
					// With more than one, the module is loaded and the routine selector opened,
					// unless the module is encoded or NoView, in which case LoadModule gets null.
					if (CtrlServer.Routines.Length == 0)
					{
						// no routines in module, display the module
						TextPos tpModuleStart = new TextPos(CtrlServer.Module.Info, 1, 1, 1, 1);
						_tpsCtrlRapidEditor.LoadModule(tpModuleStart);
					}
					else if (CtrlServer.Routines.Length == 1)
					{
						// only one routine in module, display that routine
						RobSymbolDynamic symbol = CtrlServer.Routines[0];
						TextPos textPos;
						// GetObjectListExt is called for its out value: the declaration's text
						// position, which is used both to load the editor and to select the
						// routine.
						CtrlServer.Module.GetObjectListExt(symbol.Url, RobObjectListType.Decl, out textPos);
						CtrlServer.SetRoutine(RoutineInfo.CreateFromUrl(symbol.Url));
						_tpsCtrlRapidEditor.LoadModule(textPos);
                        _tpsCtrlRapidEditor.SelectRapidObject(textPos.StartRow, textPos.StartColumn,
                                                              false, true);
                        UpdateCommands(null, null);
                    }
                    else
                    {
                        // more than one routine in module
                        ModuleAttributes attrib = CtrlServer.ModuleAttributes;
                        if (attrib.Encoded || attrib.NoView)
                        {
                            _tpsCtrlRapidEditor.LoadModule(null);
                        }
                        else
                        {
                            // display module from the first row (will change row in OnShowRutines)
                            TextPos tpModuleStart = new TextPos(CtrlServer.Module.Info, 1, 1, 1, 1);
                            _tpsCtrlRapidEditor.LoadModule(tpModuleStart);
                            // Opens the routine selector over the module text; its Closed handler
                            // later moves the editor to the chosen routine.
                            OnShowRoutines(null, null);
                        }
                    }
                }

			}
			catch (Exception Ex)
			{
				ExceptionHelp.HandleException(this, "_ctrlModSelector_Closed", Ex);
			}
			finally
			{
				// This cleanup runs even after an exception. The stored change count is reset to
				// -1, the initial module name is cleared, and control returns to this view, which
				// re-enables pointer handling (it is ignored while a dialog is active). The
				// pending update flag is also dropped.
				_storedCC = -1;
			    _modSelInitModule = string.Empty;
                CtrlServer.ActiveControl = this;
				CtrlServer.UpdatedNeeded = false;
			}
		}

		/// <summary>
		/// Forces the module list to be updated
		/// </summary>
		private void ForceUpdateModuleList()
		{
			// Reloads the module list from the controller, then lets OnProgramChanged refresh the
			// view from it. Errors are handled here instead of reaching the caller.
			try
			{
				_ctrlServer.UpdateModuleList();
				OnProgramChanged(null, null);
			}
			catch(Exception Ex)
			{
				ExceptionHelp.HandleException(this, "ForceUpdateModuleList", Ex);
			}
		}
        #endregion
        #region RoutineSelector handling
        /// <summary>
        /// Shows the routine selector, creating it on first use. Its command handlers are wired
        /// only at creation, so they stay attached across showings. RefreshRequest is attached on
        /// each showing and detached in _ctrlRoutineSelector_Closed.
        /// </summary>
        private void OnShowRoutines(object sender, EventArgs e)
		{
			try
			{
				if (_ctrlRoutineSelector == null)
				{
					_ctrlRoutineSelector = new TpsCtrlRoutineSelector(CtrlServer);
					_ctrlRoutineSelector.Closed += new System.EventHandler(_ctrlRoutineSelector_Closed);
					_ctrlRoutineSelector.AddRoutineClick += new System.EventHandler(_ctrlRoutineSelector_AddRoutineClick);
					_ctrlRoutineSelector.CopyRoutineClick += new System.EventHandler(_ctrlRoutineSelector_CopyRoutineClick);
					_ctrlRoutineSelector.MoveRoutineClick += new System.EventHandler(_ctrlRoutineSelector_MoveRoutineClick);
					_ctrlRoutineSelector.ChangeRoutineClick += new System.EventHandler(_ctrlRoutineSelector_ChangeRoutineClick);
					_ctrlRoutineSelector.RenameRoutineClick += new EventHandler(_ctrlRoutineSelector_RenameRoutineClick);
					_ctrlRoutineSelector.DeleteRoutineClick += new System.EventHandler(_ctrlRoutineSelector_DeleteRoutineClick);
					_ctrlRoutineSelector.UasDeniedEvent += new EventHandler(_ctrlRoutineSelector_UasDeniedEvent);
				}
						
				// Call refresh for controllers which might not support
				// notification when we got control of the dialog (SW v4.2)
				_ctrlRoutineSelector.RefreshRequest += new EventHandler(OnRapidListDialog_RefreshRequest);

				// Fill the list of routines
				CtrlServer.UpdateRoutineList();
				// The routine list must be refreshed on CtrlServer before FillList reads it.
				_ctrlRoutineSelector.FillList();
				_ctrlRoutineSelector.ShowMe(this);
				// Making the dialog the active control causes both pointer handlers below to
				// ignore program pointer changes until Closed sets it back to this view.
				CtrlServer.ActiveControl = _ctrlRoutineSelector;
			}
			catch(Exception Ex)
			{
				ExceptionHelp.HandleException(this, "OnShowRoutines", Ex);
			}
		}

		/// <summary>
		/// Completion handler shared by all routine operations below. It detaches itself first, so
		/// the next operation's fresh subscription is the only one. It reads the latest created
		/// routine name before closing the manager, then refreshes the routine list and selects
		/// that name.
		/// </summary>
		private void ProgramManager_RoutineChanged(object sender, EventArgs e)
		{
			try
			{
				_programManager.RoutineChanged -= new EventHandler(ProgramManager_RoutineChanged);
				string routinName = _programManager.GetLatestCreatedRoutineName();
				CloseProgramManager();
				CtrlServer.UpdateRoutineList();
				_ctrlRoutineSelector.FillList(routinName);
			}
			catch(Exception Ex)
			{
				ExceptionHelp.HandleException(this, "ProgramManager_RoutineChanged", Ex);
			}
		}

		/// <summary>
		/// Each routine command follows one pattern. It creates a program manager for the task,
		/// attaches ProgramManager_RoutineChanged, then starts the operation. On failure it shows a
		/// warning box with the same texts and handles the exception; rename shows no box.
		/// </summary>
		private void _ctrlRoutineSelector_AddRoutineClick(object sender, EventArgs e)
		{
			// Create a new routine
			try
			{
                CreateProgramManager(CtrlServer.Task.Info, true);
				_programManager.RoutineChanged += new EventHandler(ProgramManager_RoutineChanged);
			    _programManager.AddNewRoutine(CtrlServer);
			}	
			catch (Exception Ex)
			{
				GTPUMessageBox.Show(this, null,
                                    Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_SELROUT"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_AddRoutineClick", Ex);
			}        
		}

		/// <summary>
		/// Copy, move, change, rename and delete act on the routine selected in the dialog, and do
		/// nothing when none is selected.
		/// </summary>
		private void _ctrlRoutineSelector_CopyRoutineClick(object sender, EventArgs e)
		{
			try
			{
				RoutineInfo routineToCopy = _ctrlRoutineSelector.SelectedRoutineInfo(); 
				if (routineToCopy != null)
				{
                    CreateProgramManager(CtrlServer.Task.Info, true);
					_programManager.RoutineChanged += new EventHandler(ProgramManager_RoutineChanged);
                    _programManager.CopyRoutine(routineToCopy, CtrlServer);
                }
			}	
			catch (Exception Ex)
			{
				GTPUMessageBox.Show(this, null,
                                    Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_SELROUT"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_CopyRoutineClick", Ex);
			}
                        
		}

		private void _ctrlRoutineSelector_MoveRoutineClick(object sender, EventArgs e)
		{
			try
			{
				RoutineInfo routineToMove = _ctrlRoutineSelector.SelectedRoutineInfo(); 
				if (routineToMove != null)
				{
                    CreateProgramManager(CtrlServer.Task.Info, true);
					_programManager.RoutineChanged += new EventHandler(ProgramManager_RoutineChanged);
                    _programManager.MoveRoutine(routineToMove, CtrlServer);
                }
			}	
			catch (Exception Ex)
			{
				GTPUMessageBox.Show(this, null,
                                    Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_SELROUT"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_MoveRoutineClick", Ex);
			}
                        
		}

		private void _ctrlRoutineSelector_ChangeRoutineClick(object sender, EventArgs e)
		{
			try
			{
				RoutineInfo routineToChange = _ctrlRoutineSelector.SelectedRoutineInfo();
				if (routineToChange != null)
				{
                    CreateProgramManager(CtrlServer.Task.Info, true);
					_programManager.RoutineChanged += new EventHandler(ProgramManager_RoutineChanged);
                    _programManager.ChangeRoutine(routineToChange, CtrlServer);
                }
			}	
			catch (Exception Ex)
			{
				GTPUMessageBox.Show(this, null,
                                    Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_SELROUT"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_ChangeRoutineClick", Ex);
			}
        }

		private void _ctrlRoutineSelector_RenameRoutineClick(object sender, EventArgs e)
		{
			try
			{
				RoutineInfo routineToRename = _ctrlRoutineSelector.SelectedRoutineInfo(); 
				if (routineToRename != null)
				{
                    CreateProgramManager(CtrlServer.Task.Info, true);
					_programManager.RoutineChanged += new EventHandler(ProgramManager_RoutineChanged);
					_programManager.RenameRoutine(routineToRename);
				}
			}	
			catch (Exception Ex)
			{
				ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_RenameRoutineClick", Ex);
			}
		}

		private void _ctrlRoutineSelector_DeleteRoutineClick(object sender, EventArgs e)
		{
			try
			{
                RoutineInfo routineToRemove = _ctrlRoutineSelector.SelectedRoutineInfo();
                if (routineToRemove != null)
                {
                    CreateProgramManager(CtrlServer.Task.Info, true);
                    _programManager.RoutineChanged += new EventHandler(ProgramManager_RoutineChanged);
                    _programManager.RemoveRoutine(routineToRemove, CtrlServer);
                }
			}	
			catch (Exception Ex)
			{
				GTPUMessageBox.Show(this, null,
                                    Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_SELROUT"),
                                    MessageBoxIcon.Warning, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_DeleteRoutineClick", Ex);
			}
        }

		/// <summary>
		/// OK selects the chosen routine and loads and selects its declaration. A cancel with no
		/// current routine reselects the current module (or none), refreshes the view and reopens
		/// the module selector. A cancel after UpdatedNeeded was set only refreshes the view and
		/// commands.
		/// </summary>
		private void _ctrlRoutineSelector_Closed(object sender, EventArgs e)
		{
			try
			{
				_ctrlRoutineSelector.RefreshRequest -= new EventHandler(OnRapidListDialog_RefreshRequest);

				if (_ctrlRoutineSelector.DialogResult == DialogResult.OK)
				{
					// the user did select a routine - let's do it
					RoutineInfo rinfo = _ctrlRoutineSelector.SelectedRoutineInfo();
					CtrlServer.SetRoutine(rinfo);
					TextPos tpTextPos;
					// The out position from GetObjectListExt is the routine declaration; it both
					// places the editor and selects the routine name.
					CtrlServer.Module.GetObjectListExt(rinfo.SymbolUrl, RobObjectListType.Decl, out tpTextPos);
					_tpsCtrlRapidEditor.LoadModule(tpTextPos);
					_tpsCtrlRapidEditor.SelectRapidObject(tpTextPos.StartRow, tpTextPos.StartColumn,
                                                          false, true);
					UpdateCommands(null, null);
				}
				else if (CtrlServer.RoutineInfo == null)
				{
		            // dialog canceled and no routine selected - go back to module
		            _tpsCtrlRapidEditor.ClearSelection();
					// SetModule gets the current module's info, or null when no module is shown.
					if (CtrlServer.Module != null)
					{
						CtrlServer.SetModule(CtrlServer.Module.Info);
					}
					else
					{
						CtrlServer.SetModule(null);
					}
					OnProgramChanged(null, null);
					UpdateCommands(null, null);
					// if the routine selector is active and no routine info
					//  is present, then a module selection should be made
					OnShowModules(null, null);
				}
				else if (CtrlServer.UpdatedNeeded)
				{
					// need update of info	
					OnProgramChanged(null, null);
					UpdateCommands(null, null);
				}
			}
			catch (Exception Ex)
			{
				ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_Closed", Ex);
			}
			finally
			{
				// As in the module selector, control returns to this view and the update flag is
				// cleared whatever happened.
				CtrlServer.ActiveControl = this;
				CtrlServer.UpdatedNeeded = false;
			}        
		}

		/// <summary>
		/// Invoke runs the refill on the control's UI thread and blocks the calling thread until it
		/// finishes.
		/// </summary>
		private void OnRapidListDialog_RefreshRequest(object sender, EventArgs e)
		{
            try
            {
                Invoke(new EventHandler(RapidListDialog_RefreshRequest), new object[] { sender, e });
            }
            catch (Exception myException)
            {
                ExceptionHelp.HandleException(this, "OnRapidListDialog_RefreshRequest", myException);
            }
		}
		/// <summary>
		/// The sender must be a TpsCtrlRapidListDialog, whose list is refilled. Any other sender
		/// makes the cast throw, and the exception is handled here.
		/// </summary>
		private void RapidListDialog_RefreshRequest(object sender, EventArgs e)
		{
            try
            {
                ((TpsCtrlRapidListDialog)sender).FillList();
            }
            catch (Exception myException)
            {
                ExceptionHelp.HandleException(this, "RapidListDialog_RefreshRequest", myException);
            }
		}
        #endregion
        #region Properties
        /// <summary>
        /// Returns _ctrlServer. It can be null during shutdown, so the pointer handlers test it
        /// before use.
        /// </summary>
        internal ControllerServer CtrlServer => _ctrlServer;

        #endregion
        #region TaskProgramPointer changed handling
        /// <summary>
        /// This method is called when a new ProgramPointer object,
        /// delayed due to a user dialog, should be processed or when a
        /// SyncronizedPers() should be executed.
        /// The execution of this method will be done in a delayed context
        /// due to its' delayed DoEvents hang.
        /// </summary>
        /// <param name="state">A Boolean if true a new ProgramPointer object is involved
        /// and when false a SyncronizePersistens() should be executed.</param>
        private void DoTaskProgramPointerChangedAndSyncPers(object state)
		{
			try
			{
                // A state that is not a bool keeps the default true, so pointer handling runs.
                bool doProgramPointerChanged = true;
                if (state is bool)
                {
                    doProgramPointerChanged = (bool)state;
                }
                //if TpsViewBase shutdowns then CtrlServer is set to null
                		
				if(CtrlServer != null)
				{
					// Ignore program pointer when module dialog closed
					if(doProgramPointerChanged && !_bInit && !(CtrlServer.ActiveControl is TpsCtrlModuleSelector) && !(CtrlServer.ActiveControl is TpsCtrlRoutineSelector))
					{
						// Skipped while _bInit is set or while a selector dialog is the active
						// control, so a pointer change during a dialog does not reload the editor
						// behind it.
						OnTaskProgramPointerChanged(null, null);
					}
				}
                		
				// CtrlServer is tested again before each step, because it can become null while
				// this method runs.
				if(CtrlServer != null)
				{
					// Try to syncronize persistent object in a smart way
					CtrlServer.SyncronizePersistens();
				}
                		
				if(CtrlServer != null)
				{
					CtrlServer.UpdatedNeeded = false;
				}
                		
				// _bInit is cleared after the first pass, so only the first call skips pointer
				// handling.
				_bInit = false;
            }
			catch (Exception Ex)
			{
				ExceptionHelp.HandleException(this, "DoTaskProgramPointerChangedAndSyncPers", Ex);
			}
		}

		/// <summary>
		/// Both branches run the work off the UI thread. A call on the UI thread is queued to the
		/// thread pool, while a call already on another thread runs it directly.
		/// </summary>
		private void OnTaskProgramPointerChanged(object sender, Dcl.Rapid.Task.PCPArgs e)
		{
			if (!InvokeRequired)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(OnTaskProgramPointerChanged_nonUI), e);
			}
			else
			{
				OnTaskProgramPointerChanged_nonUI(e);
			}
		}

		/// <summary>
		/// Updates the editor for a new program pointer while holding _lockObj, so it never
		/// overlaps the motion pointer handler. It returns early when another control is active, or
		/// when the pointer equals _ppWhenChangedText in routine, module and all four position
		/// values. Otherwise it clears _ppWhenChangedText and, for Program, Service, RestartProgram
		/// and Trouble pointers, moves the view.
		/// </summary>
		private void OnTaskProgramPointerChanged_nonUI(object obj)
		{
			try
			{
				lock (_lockObj)
				{
					_closeWarnAtStartDialog();

					ProgramPointer ppNow = null;
					
                    if (CtrlServer != null)
                    {
                        // A dialog is the active control, so this change is dropped.
                        if (CtrlServer.ActiveControl != null && CtrlServer.ActiveControl != this)
						{
							// A modal dialog is started so hang here
							return;
						}
                        ppNow = CtrlServer.ProgramPointer;	
                    }

					if(_ppWhenChangedText != null && ppNow != null)
					{
						// For example, a pointer still at row 12, columns 5 to 9, in the same
						// routine and module counts as unchanged.
						if(_ppWhenChangedText.Routine.Name == ppNow.Routine.Name &&
							_ppWhenChangedText.Routine.ModuleInfo.Name == ppNow.Routine.ModuleInfo.Name &&
							_ppWhenChangedText.Position.StartColumn == ppNow.Position.StartColumn &&
							_ppWhenChangedText.Position.EndColumn == ppNow.Position.EndColumn &&
							_ppWhenChangedText.Position.StartRow == ppNow.Position.StartRow &&
							_ppWhenChangedText.Position.EndRow == ppNow.Position.EndRow)
						{
							return;	// exit - nothing changed
						}
					}

					_ppWhenChangedText = null; // new program pointer arrived (not delayed)

                    if (CtrlServer != null && ppNow != null)
                    {
                        if (ppNow.Type == RobExecutionType.Program ||	// pp is in normal state
							ppNow.Type == RobExecutionType.Service ||	// pp is in service routine	
							ppNow.Type == RobExecutionType.RestartProgram ||		// pp is in RESTART program
							ppNow.Type == RobExecutionType.Trouble)		// pp is in Trouble handler	
						{
							// With no module shown, the editor is loaded directly from the
							// pointer.
							if (CtrlServer.Module == null)// not any module shown
							{
								LoadFromProgramPointer(CtrlServer.ProgramPointer);
							}
							else
							{
                                // Routines are compared by URL. An equal routine only moves the
                                // pointer marker in the else branch below.
                                if (CtrlServer.RoutineInfo == null ||
                                    CtrlServer.ProgramPointer.Routine.Url != CtrlServer.RoutineInfo.Url)
                                {
								// not same routine - check if same module as pp
								bool lbModuleRoutine = true;
                                // When the pointer is in the same module, the routine is switched
                                // and the pointer shown without reloading the module.
                                if (CtrlServer.RoutineInfo != null && CtrlServer.ProgramPointer.Routine.ModuleUrl == CtrlServer.RoutineInfo.ModuleUrl)
                                { // same module as pp
                                    CtrlServer.SetRoutine(CtrlServer.ProgramPointer.Routine);
                                    _tpsCtrlRapidEditor.ShowProgramPointer(CtrlServer.ProgramPointer.Position.StartRow);
                                    lbModuleRoutine = false;
                                }

								if (lbModuleRoutine == true)
								{
									// not a routine - try module lists
									RobSymbolDynamic dnmRo = default(RobSymbolDynamic);
									int liIndex;
									int iModType;
                                    // The controller's module list is searched by name for the
                                    // pointer's module.
                                    for (liIndex = 0; liIndex < CtrlServer.Modules.Length; liIndex++)
                                    {
                                        dnmRo = CtrlServer.Modules[liIndex];
                                        if (CtrlServer.ProgramPointer.Module.Name == dnmRo.Name)
                                            break;
                                    }
									// The three Prop values are summed. Only a sum of zero loads
									// the module at the pointer; any other sum sets the module and
									// shows the VIEWRCO_TXT_PPINNOVIEWMODMSG text instead.
									iModType = dnmRo.Prop2 + dnmRo.Prop3 + dnmRo.Prop4;
									// hidden or noview - don't allow to display the module
									if (iModType == 0)
									{
                                        CtrlServer.SetRoutine(CtrlServer.ProgramPointer.Routine);
                                        _tpsCtrlRapidEditor.LoadModule(CtrlServer.ProgramPointer.Position);
                                    }
									else
									{
                                        CtrlServer.SetModule(CtrlServer.ProgramPointer.Module);
										// BeginInvoke posts to the UI thread without waiting. The
										// message string travels as the sender argument, which
										// OnShowMsgInTextBox casts back.
										BeginInvoke(new EventHandler(OnShowMsgInTextBox), new object[] {Resources.Manager.GetString("VIEWRCO_TXT_PPINNOVIEWMODMSG"), null});
									}
                                    
								}								
                                }
                                else
                                {
                                    _tpsCtrlRapidEditor.ShowProgramPointer(CtrlServer.ProgramPointer.Position.StartRow);
                                }
								// The service routine window is handled only when the task is
								// moving but RAPID execution is stopped.
								if (CtrlServer != null && CtrlServer.TaskExecutionState == ExecutionState.Moving && CtrlServer.RapidExecutionStatus == ExecutionStatus.Stopped)
								{
									// When the pointer is in neither a service nor a restart
									// routine and ExecuteServiceRoutine is set, a
									// SERV_ROUT/CLOSE_OP_WND TAF message is sent. The flag is then
									// cleared, so the message goes out once.
									if(CtrlServer.ProgramPointer.Type != RobExecutionType.Service && 
                                        CtrlServer.ProgramPointer.Type != RobExecutionType.RestartProgram &&
                                        CtrlServer.ExecuteServiceRoutine)
									{
										TafReflectionMessage cmsg = new TafReflectionMessage("SERV_ROUT", "CLOSE_OP_WND");
										TafReflector.SendTafReflectorMessage(cmsg);
                                        CtrlServer.ExecuteServiceRoutine = false;
									}

									// In this moving-but-stopped state, the debug palette is
									// refreshed on the UI thread.
									BeginInvoke(new EventHandler(UpdateDebugPallette), new object[] {null, null});
								}
							}
						}
					}
				}
			}
			catch(Exception Ex)
			{
				ExceptionHelp.HandleException(this, "OnTaskProgramPointerChanged", Ex);
			}
		}

		/// <summary>
		/// Loads the pointer's routine into the editor when its module is not encoded, NoStepIn or
		/// NoView; otherwise it selects the module and posts a message instead of its text. A null
		/// pointer or null module throws before anything changes. The branch is decided by
		/// pp.Module, while the routine and position are read from CtrlServer.ProgramPointer.
		/// </summary>
		private void LoadFromProgramPointer(ProgramPointer pp)
		{
			if (pp == null)
				throw new ArgumentNullException(" pp is null! ");

			if (pp.Module == null)
				throw new ArgumentException(" pp.Module may not be null! ");

			try
			{
										// pp is not in view or in noview module
                if (!pp.Module.IsEncoded && (!pp.Module.IsNoStepIn
                                             && !pp.Module.IsNoView))
				{
                    CtrlServer.SetRoutine(CtrlServer.ProgramPointer.Routine);
                    _tpsCtrlRapidEditor.LoadModule(CtrlServer.ProgramPointer.Position);
				}
				else
				{
					// hidden or noview - don't allow to display the module
                    CtrlServer.SetModule(CtrlServer.ProgramPointer.Module);
					BeginInvoke(new EventHandler(OnShowMsgInTextBox), new object[] {Resources.Manager.GetString("VIEWRCO_TXT_PPINNOVIEWMODMSG"), null});
				}
			}
			catch(GeneralException Ex)
			{
				// GeneralException goes to ReThrowException, and any other exception goes to
				// GenerateException. The two handlers below split exceptions the same way.
				ExceptionHelp.ReThrowException(this, "LoadFromProgramPointer", Ex);
			}
			catch (Exception Ex)
			{
				ExceptionHelp.GenerateException(this, "LoadFromProgramPointer", Ex);
			}
		}
		
		/// <summary>
		/// Event-handler form of UpdateDebugPallette, so it can be posted with BeginInvoke.
		/// </summary>
		private void UpdateDebugPallette(object sender, EventArgs e)
		{
			try
			{
				UpdateDebugPallette();
			}
			catch(GeneralException Ex)
			{
				ExceptionHelp.ReThrowException(this, "UpdateDebugPallette event handler", Ex);
			}
			catch (Exception Ex)
			{
				ExceptionHelp.GenerateException(this, "UpdateDebugPallette event handler", Ex);
			}
		}

		/// <summary>
		/// The editor is relaxed before the message is written. The sender carries the message text
		/// and must be a string.
		/// </summary>
		private void OnShowMsgInTextBox(object sender, EventArgs e)
		{
			try
			{
				_tpsCtrlRapidEditor.Relax(null, null);
				string strMsg = (string) sender;
				_tpsCtrlRapidEditor.DisplayMsgInTextBox(strMsg);
			}
			catch(GeneralException Ex)
			{
				ExceptionHelp.ReThrowException(this, "OnShowMsgInTextBox", Ex);
			}
			catch (Exception Ex)
			{
				ExceptionHelp.GenerateException(this, "OnShowMsgInTextBox", Ex);
			}
		}
        #endregion
        #region TaskMotionPointer changed handling
        /// <summary>
        /// Uses the same threading as OnTaskProgramPointerChanged: the motion pointer update always
        /// runs off the UI thread.
        /// </summary>
        private void OnTaskMotionPointerChanged(object sender, Dcl.Rapid.Task.PCPArgs e)
		{
			if (!InvokeRequired)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(OnTaskMotionPointerChanged_nonUI), e);
			}
			else
			{
				OnTaskMotionPointerChanged_nonUI(e);
			}
		}

		private void OnTaskMotionPointerChanged_nonUI(object obj)
		{
			try
			{
				// Shares _lockObj with the program pointer handler, so the two pointer updates
				// never run at the same time.
				lock (_lockObj)
				{
					_tpsCtrlRapidEditor.UpdateMotionPointer(true);
				}
			}
			catch(Exception Ex)
			{
				ExceptionHelp.HandleException(this, "OnTaskMotionPointerChanged", Ex);
			}
		}
        #endregion
    }
}
