using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using static DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public partial class TpsCtrlRapidBase : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl, DRAVEVIO.Robotics.IPendingEventHandlerObjects
	{
		private string _uasViewLevel = string.Empty;

		/// <summary>
		/// -1 means no argument selection has to be restored.
		/// </summary>
		private int _reSelectArgNumber = -1; //Used to restore argument selection af	ter command add aarg.

		/// <summary>
		/// Flag, if set to true when routine and module selectors closes, check for build errors and
		/// set sysdisable mode if program can't be compiled.
		/// </summary>
		private bool _checkBuildErrors = true;

		private object _lockPendingObjects = new object();

		// The latest execution event received
		protected ExecutionEvent _executionEventLatest = ExecutionEvent.None;

		string _keyWordName = string.Empty;

		protected bool _bScrollOnPPChanged = true;

		// <sync>
		private bool _bInit = true;
		private object _lockObj = new object();
		/// <summary>
		/// -1 means no value has been stored yet.
		/// </summary>
		private int _storedCC = -1;
		// </sync>

		// modposSettings
		private string _modPosTool = string.Empty;
		private string _modPosWobj = string.Empty;
		private string _modSelInitModule = string.Empty;

		private bool _PPEventsEnabled = true;
		private List<object> _ChildWindows = new List<object>();

		public TpsCtrlRapidBase()
		{
			try
			{
				_ctrlServer = new ControllerServer();
				// The controller server must be set up before the grant checks below, which go
				// through its Controller.
				_ctrlServer.Init();

				// check valid grants
				_grantBACKUP = _ctrlServer.Controller.CheckUASRights(UASGrant.Backup);
				_grantDEBUG = _ctrlServer.Controller.CheckUASRights(UASGrant.Debug);
				_grantEXECUTE = _ctrlServer.Controller.CheckUASRights(UASGrant.Execution);
				_grantLOAD = _ctrlServer.Controller.CheckUASRights(UASGrant.Load);
				_grantMOD = _ctrlServer.Controller.CheckUASRights(UASGrant.Modification);
				_grantEDIT = _ctrlServer.Controller.CheckUASRights(UASGrant.TextEdit);
				_grantCURRVAL = _ctrlServer.Controller.CheckUASRights(UASGrant.CurrentValue);

				fpSystemSetting = new Tps.Settings.TpsFPSystemSettings( string.Empty );
				_uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");

				// Components are built first, then the mech unit manager that is handed this
				// control, and then the reflector subscription that can deliver messages.
				InitializeComponent();
				ABBinit();
				
				_tpsMechUnitManager = new TpsMechUnitManager(this, this._ctrlServer);
				// These categories are unsubscribed in Dispose with the same list.
				DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflector.SubscribeCategory( this, new WinCore.TPAppFwkRuntime.TafReflectorEventHandler(TafReflector_Message),
				                                                                    new string[] { "XML_FILE_CHANGED", "NONMOTIONEXECUTION_CHANGED", "ROBCALPROGRAMEDITOR", "MODPOSSETTINGS" });
				// modPosSettings.
				_modPosTool = fpSystemSetting.GetProperty("ModPosSettings", "tool");
				_modPosWobj = fpSystemSetting.GetProperty("ModPosSettings", "wobj");
			}
			catch (GeneralException gex)
			{
				// Controller exceptions are passed on as they are. Any other exception is wrapped
				// through GenerateException.
				ExceptionHelp.ReThrowException(this, "TpsCtrlRapidBase", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlRapidBase", ex);
			}
		}

		#region BEGIN Synchronized UI update support

		/// <summary>
		/// Reads the state.
		/// </summary>
		private void ReadState()
		{
			try
			{
				// UpdateState for NonMotion
				this._NonMotionExecution = _ctrlServer.Motion.RobNonMotionExecutionMode;

                DRAVEVIO.Robotics.Dcl.Controller.StateType state = _ctrlServer.State;
				
				// then continue
				UpdateState(state);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ReadState", ex);
			}
		}

		/// <summary>
		/// Disables pp watch when going into/leaving Non-Motion
		/// </summary>
		/// <param name="enable"></param>
		/// <returns></returns>
		private bool EnablePPEvents(bool enable)
		{
			if( enable )
				_ctrlServer.WatchPPChange();
			else
				_ctrlServer.SleepPPChange();

			return enable;
		}

		/// <summary>
		/// Updates the state.
		/// </summary>
		/// <param name="state">The state.</param>
		private void UpdateState(DRAVEVIO.Robotics.Dcl.Controller.StateType state)
		{
            try
            {
                //Non-Motion is started/stopped or initiating
                bool needUpdate = (_NonMotionExecution == RobNonMotionExecutionMode.NonMotionExecution || state == DRAVEVIO.Robotics.Dcl.Controller.StateType.Init);

                // we need to recheck PPEvents when we are in NonMotion if we clicked Start while running
                if( _PPEventsEnabled == false )
                {
                    // When watching is off, the update is needed only once Non-Motion has ended and
                    // the controller is out of Init. When watching is on, the value from the line
                    // above applies instead.
                    needUpdate = (_NonMotionExecution != RobNonMotionExecutionMode.NonMotionExecution && state != DRAVEVIO.Robotics.Dcl.Controller.StateType.Init);
                }

                if (needUpdate)
                {
                    // Flips the watch on or off and stores the new setting. This is a toggle, so
                    // it only changes anything when needUpdate shows the flag and the state no
                    // longer match.
                    this._PPEventsEnabled = EnablePPEvents(!this._PPEventsEnabled);
                }
            }
			catch (Exception ex)
			{
                 Dcl.ExceptionHelp.GenerateException(this, "UpdateState", ex);
			}

		}

		/// <summary>
		/// Executions the state changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ExecutionStateArgs"/> instance if the containing event data.</param>
        void OnTaskExecutionStateChanged(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Task.ExecutionStateArgs e)
		{
            try
			{
				if (_ctrlServer.ProgramPointer == null)
				{
					// With no program pointer there is nothing to mark, so the marker is hidden.
					_tpsCtrlRapidEditor.HideProgramPointer();
				}
				else if (_ctrlServer.TaskExecutionState == DRAVEVIO.Robotics.Dcl.Rapid.ExecutionState.Running)
				{
                    ProgramPointer pp = _ctrlServer.ProgramPointer;

					// The pointer is moved by hand only when its row is off screen or it sits in a
					// module other than the one shown. That avoids scrolling the editor on every
					// state change.
					if (!_tpsCtrlRapidEditor.IsRowVisible(pp.Position.StartRow) || (_ctrlServer.Module != null && _ctrlServer.Module.Name != pp.Module.Name))
					{
                        DRAVEVIO.Robotics.Dcl.Rapid.Task.PCPArgs myPcpArgs = new DRAVEVIO.Robotics.Dcl.Rapid.Task.PCPArgs(
                                                     pp.Position,
                                                     pp.Routine,
                                                     pp.Type,
                                                     DateTime.Now,
                                                     (uint)Environment.TickCount);
						OnTaskProgramPointerChanged(this, myPcpArgs);
					}
				}

				if (_ctrlServer.MotionPointer == null)
				{
					// Passing -1 hides the motion pointer when the controller reports none.
					_tpsCtrlRapidEditor.SetMotionPointer(-1);
				}
				else if (_ctrlServer.TaskExecutionState == DRAVEVIO.Robotics.Dcl.Rapid.ExecutionState.Stopped)
				{
					_tpsCtrlRapidEditor.UpdateMotionPointer( true );
				}

				// The command and editor state is refreshed on the UI thread once the pointer
				// markers are updated.
				Invoke(new EventHandler(OnExecutionUpdate));
			}
			catch (Exception ex)
			{
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "OnTaskExecutionStateChanged", ex);
			}
		}

		

		/// <summary>
		/// Event function.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ProgramArgs"/> instance containing the event data.</param>
		void OnProgramChanged(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramArgs e)
		{
			// rapidEditor.ProgramChanged sets ScrollMarker.
			// Markers must not be set by other threads than the main thread.
			// Since this is an event from another thread -> control.Invoke().
			// However, we don't care if it isn't current, because of the fact that "rapidEditor.ProgramChanged"
			// will determine if the changes are within view.
			if (!this.InvokeRequired)
			{
				// On the UI thread the work is pushed to the thread pool. The lock and the
				// controller calls in OnProgramChanged_nonUI then never block the UI, and the
				// BeginInvoke calls inside it post back later.
				ThreadPool.QueueUserWorkItem(new WaitCallback(OnProgramChanged_nonUI), e);
			}
			else
			{
				// Already off the UI thread, so the helper runs right here. It only reaches the UI
				// through BeginInvoke.
				OnProgramChanged_nonUI(e);
			}
		}

        /// <summary>
        /// Private helper for OnProgrameChanged.
        /// </summary>
        /// <param name="obj">ProgramArgs</param>
        private void OnProgramChanged_nonUI (object obj)
		{
			try
			{
				this._isProgramChanged = true;

				DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramArgs programArgs = obj as DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramArgs;

				//Sync method: wait for lock to complete.
                object lockObject;
				// Serializes program-change handling across thread-pool callbacks. The lock object
				// is kept in a local so the same instance is released in the finally block.
				System.Threading.Monitor.Enter(lockObject = _lockObj);
				try
				{
					//Moving commands may have changed nameing of args, so commandlog has to be cleared. Redo and undo.
					_commandInterface.ClearUndoAndRedoStack();

					//Program closed?
					if ( _ctrlServer.Module == null)
					{
						// Program closed: the editor is relaxed on the UI thread. BeginInvoke is
						// used so this thread never waits for the UI while it holds _lockObj.
						this.BeginInvoke( new EventHandler( _tpsCtrlRapidEditor.Relax ), new object[] { null, null } );
					}
					else
					{
						if ( this._ctrlServer.Mode == DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.ModeManual )
						{
                            System.Threading.WaitCallback myWaitCallback = new System.Threading.WaitCallback(this.TCRapidEditorProgChangedUI);
							// In manual mode the editor update goes through
							// TCRapidEditorProgChangedUI, which catches its own exceptions on the
							// UI thread.
							this.BeginInvoke(myWaitCallback, new object[] { programArgs });
						}
						else
						{
							this.BeginInvoke( new EventHandler( _tpsCtrlRapidEditor.ProgramChanged ), new object[]{ this, programArgs } );
						}
					}

					//Update dialogs iff mode is manual
					if ( this._ctrlServer.Mode == DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.ModeManual )
					{
						// Module and routine lists are refreshed only in manual mode, and before
						// UpdateActiveDialog is posted. An open selector then refills from current
						// lists.
						this._ctrlServer.UpdateModuleList();
						this._ctrlServer.UpdateRoutineList() ;
						this.BeginInvoke( new EventHandler( this.UpdateActiveDialog ) );
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(lockObject);
				}
			}
			catch (Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnProgramChanged", ex);
			}
		}

		/// <summary>
		/// TSpy Client Receiving Program Changed - UI
		/// </summary>
		/// <param name="e">Contains Event data.</param>
		/// <remarks>Helper method called from <see cref="OnProgramChanged(object,DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramArgs)"/></remarks>
		void TCRapidEditorProgChangedUI(object e)
		{
			try
			{
				_tpsCtrlRapidEditor.ProgramChanged(this, (DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramArgs)e);
			}
			catch (Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "TCRapidEditorProgChangedUI", ex);
			}
		}

		/// <summary>
		/// Updates the active dialog.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		void UpdateActiveDialog(object sender, System.EventArgs e)
		{
			try
			{
				//Close and refill module- and routineselectors if they are open.
				if (_ctrlServer.Module == null)
				{
					if (_ctrlServer.ActiveControl is TpsCtrlModuleSelector)
					{
						((TpsCtrlModuleSelector)_ctrlServer.ActiveControl).FillList();
					}
					else if (_ctrlServer.ActiveControl is TpsCtrlRoutineSelector)
					{
						// The Closed handler is taken off while the selector is closed from code,
						// then put back. The user-close logic in _ctrlRoutineSelector_Closed
						// therefore does not run for this forced close.
						_ctrlRoutineSelector.Closed -= new EventHandler(_ctrlRoutineSelector_Closed);
						((TpsCtrlRoutineSelector)_ctrlServer.ActiveControl).CloseMe();
						_ctrlRoutineSelector.Closed += new EventHandler(_ctrlRoutineSelector_Closed);
						// Focus goes back to this control once the selector is gone, so later
						// checks of ActiveControl do not find the closed dialog.
						_ctrlServer.ActiveControl = this;
					}
					else if (_ctrlServer.ActiveControl is TpsCtrlChangeInstruction)
					{
						((TpsCtrlChangeInstruction)_ctrlServer.ActiveControl).Hide();
						((TpsCtrlChangeInstruction)_ctrlServer.ActiveControl).Dispose();
						// A change-instruction dialog is hidden and disposed whether or not a
						// program is open.
						_ctrlServer.ActiveControl = this;
					}
				}
				else
				{
					if (_ctrlServer.ActiveControl is TpsCtrlRoutineSelector)
					{
						((TpsCtrlRoutineSelector)_ctrlServer.ActiveControl).FillList();			//Program is open, refill.
					}
					else if (_ctrlServer.ActiveControl is TpsCtrlModuleSelector)
					{
						((TpsCtrlModuleSelector)_ctrlServer.ActiveControl).FillList();				//program is open, refill.
					}
					else if (_ctrlServer.ActiveControl is TpsCtrlChangeInstruction)
					{
						((TpsCtrlChangeInstruction)_ctrlServer.ActiveControl).Hide();
						((TpsCtrlChangeInstruction)_ctrlServer.ActiveControl).Dispose();
						_ctrlServer.ActiveControl = this;
					}

					//While program is in history mode & you edit from another machine, removing ranges
					//doesnt remove it from UI
					_tpsCtrlRapidEditor.ClearSelection();
					// Selections are cleared first, then the editor is redrawn from the program as
					// it stands now.
					_tpsCtrlRapidEditor.ProgramChanged(null, null);
				}
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "UpdateActiveDialog", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "UpdateActiveDialog", ex);
			}
		}

		/// <summary>
		/// Commands the interface_ text written.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void _commandInterface_TextWritten(object sender, System.EventArgs e)
		{
			try
			{
				_isProgramChanged = true;

				// PP-change events are paused while the editor applies the edit. The finally block
				// always turns them back on and clears UpdatedNeeded, even when the edit throws.
				_ctrlServer.SleepPPChange();
				_tpsCtrlRapidEditor.ProgramChanged(sender, e);

				if (_ctrlServer.ProgramPointer != null)
				{
					// The program pointer is kept as it was at the time of the text edit. A null
					// pointer leaves the last stored value in place.
					_ppWhenChangedText = _ctrlServer.ProgramPointer;
				}
			}

			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "_commandInterface_TextWritten", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "_commandInterface_TextWritten", ex);
			}
			finally
			{
				this._ctrlServer.UpdatedNeeded = false;
				this._ctrlServer.WatchPPChange();
			}
		}


		/// <summary>
		/// TSpy Client Receiving Controller State Changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ClSenderEvent"/> instance containing the event data.</param>
        private void OnCtrlStateChanged(object sender, DRAVEVIO.Robotics.Dcl.Controller.StateTypeArgs e)
		{
			try
			{
				UpdateState(e.State);
				if (e.State == DRAVEVIO.Robotics.Dcl.Controller.StateType.SystemFailure)
				{
					// Invoke is used, not BeginInvoke: the failure handling on the UI thread ends
					// before this event handler returns.
					Invoke(new EventHandler(InSystemFailure), new object[] { null, null });
				}
			}

			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnCtrlStateChanged", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnCtrlStateChanged", ex);
			}
		}



		/// <summary>
		/// TSpy Client Receiving Mastership Privileges Changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="mp">The <see cref="MastershipPrivilegesArgs"/> instance containing the event data.</param>
        private void OnMastershipPrivilegesChanged(object sender, DRAVEVIO.Robotics.Dcl.Controller.MastershipPrivilegesArgs mp)
		{
			try
			{
				Invoke(new EventHandler(UpdateOnLastMasterSwitch), new object[] { sender, mp });
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnMastershipPrivilegesChanged", ex);
			}
		}

		/// <summary>
		/// Updates the on last master switch.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void UpdateOnLastMasterSwitch(object sender, System.EventArgs e)
		{
			try
			{
                DRAVEVIO.Robotics.Dcl.Controller.MastershipPrivilegesArgs mpsargs = (MastershipPrivilegesArgs)e;

				// A true RequestType takes this view's features away. A false one gives them back.
				// Both run on the UI thread.
				if (mpsargs.RequestType)
				{
					DeactivateBase(false);
				}
				else
				{
					ActivateBase(false);
				}
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "UpdateOnLastMasterSwitch", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "UpdateOnLastMasterSwitch", ex);
			}
		}

		/// <summary>
		/// TSpy Client Receiving Controller Operating Mode changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="OSenderEvent"/> instance containing the event data.</param>
        void OnCtrlOpModeChanged(object sender, DRAVEVIO.Robotics.Dcl.Controller.OperatingModeTypeArgs e)
		{
			try
			{
				// Program-change events are only watched in automatic mode, as on activation. In
				// every other mode OnProgramChanged is not raised.
				if (_ctrlServer.Mode != DRAVEVIO.Robotics.Dcl.Controller.OperatingModeType.Automatic)
				{
					_ctrlServer.SleepProgramChange();
				}
				else
				{
					_ctrlServer.WatchProgramChange();
				}

				// Commands are updated on the UI thread after the watch state is switched.
				Invoke(new EventHandler(UpdateCommands), new object[] { null, null });

			}

			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "Controller_OperatingModeChange", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "Controller_OperatingModeChange", ex);
			}
		}

		/// <summary>
		/// Called when the active module changed update.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnActiveModuleChangedUpdate(object sender, System.EventArgs e)
		{
			try
			{
				// Selections are updated only while nothing runs. During execution,
				// OnExecutionUpdate has already turned the editor off.
				if (_ctrlServer.TaskExecutionState != DRAVEVIO.Robotics.Dcl.Rapid.ExecutionState.Running &&
					_ctrlServer.RapidExecutionStatus != DRAVEVIO.Robotics.Dcl.Rapid.ExecutionStatus.Running)
				{
					if (_ctrlServer.ProtectedModule)
					{
						// In a protected module, selections are disabled so its contents cannot be
						// picked for editing.
						_tpsCtrlRapidEditor.DisableSelections();
					}
					else
					{
						_tpsCtrlRapidEditor.EnableSelections();
					}

					UpdateCommands(null, null);
				}

				System.Text.StringBuilder buf;
				string taskBuf;

				if (_ctrlServer.Task != null)
				{
					// Taskbar text is built as "Task : Module", for example "T_ROB1 : MainModule".
					// With no module it is the task name alone. With no task it is the resource
					// text.
					buf = new System.Text.StringBuilder(_ctrlServer.Task.Name);

					if (_ctrlServer.Module != null)
					{
						buf.Append(" : ");
						buf.Append(_ctrlServer.Module.Name);
						

						//DCE2.0. Does not support local change inside an ISYNC
						//And due to this we need to track when unsync motion is running inside an ISYNC
						//And for this we have patched DRAVEVIO.Robotics.Tps.RapidDataTypeComponents.Rapid.dll
						//and added new property Rapid.IsRobStartInUnsync. Basically this property is set to true
						//if we enter CAL_AX module which only has runUnsyncRUNROB method.

						DRAVEVIO.Robotics.Dcl.Rapid.Rapid.IsRobStartInUnsync = false;
						if (_ctrlServer.Module.Name == "CAL_AX")
						{
							 DRAVEVIO.Robotics.Dcl.Rapid.Rapid.IsRobStartInUnsync = true;
						}
					}

					taskBuf = buf.ToString();
				}
				else
				{
					taskBuf = Resources.Manager.GetString("VIEWRCO_TXT_TASKBAR");
				}

				TpsViewRapid tpsRapidView = this as TpsViewRapid;

				// Only a TpsViewRapid hosted in a view site has a taskbar button, so other
				// subclasses skip this step.
				if (tpsRapidView != null && tpsRapidView._tafViewSite != null)
				{
					DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.TacContainerContext cntxt = tpsRapidView._viewContext;

					tpsRapidView._tafViewSite.SetTaskBarButtonText(ref cntxt, taskBuf);
				}
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnActiveModuleChangedUpdate", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnActiveModuleChangedUpdate", ex);
			}
		}

		/// <summary>
		/// Called when the active module changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnActiveModuleChanged(object sender, System.EventArgs e)
		{
			try
			{
				// Marshals the module-change handling to the UI thread and waits for it to finish.
				Invoke(new EventHandler(OnActiveModuleChangedUpdate), new object[] { sender, e });
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnActiveModuleChanged", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnActiveModuleChanged", ex);
			}
		}

		/// <summary>
		/// Called when the title text changed update.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnTitleTextChangedUpdate(object sender, System.EventArgs e)
		{
			try
			{
				_tpsCtrlRapidTitlebar.Text = _ctrlServer.TitleText;
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnTitleTextChangedUpdate", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnTitleTextChangedUpdate", ex);
			}
		}

		/// <summary>
		/// Called when the scope changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnScopeChanged(object sender, System.EventArgs e)
		{
			try
			{
				//Clear commandinterface undo stack.
				_commandInterface.ClearUndoAndRedoStack();
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnScopeChanged", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnScopeChanged", ex);
			}
		}

		/// <summary>
		/// Called when the title text changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		private void OnTitleTextChanged(object sender, EventArgs e)
		{
			try
			{
				// Marshals the title update to the UI thread and waits for it to finish.
				Invoke(new EventHandler(OnTitleTextChangedUpdate), new object[] { sender, e });
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnTitleTextChanged", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnTitleTextChanged", ex);
			}
		}

		/// <summary>
		/// TSpy Client Receiving Start/StopProgram.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="args">The <see cref="Rapid.ExecutionStatusArgs"/> instance containing the event data.</param>
        void OnRapidExecutionStatusChanged(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Rapid.ExecutionStatusArgs args)
		{
			try
			{
				// Execution status changes and task state changes both end in the same UI refresh.
				Invoke(new EventHandler(OnExecutionUpdate));
			}

			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnRapidExecutionStatusChanged", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnRapidExecutionStatusChanged", ex);
			}
		}

		/// <summary>
		/// Updates the controls when the programs execution state is changed.
		/// To be invoked from UI thread.
		/// </summary>
		/// <param name="sender">Argument is not used.</param>
		/// <param name="e">Argument is not used.</param>
		private void OnExecutionUpdate(object sender, System.EventArgs e)
		{
			try
			{
				if (_ctrlServer.RapidExecutionStatus == DRAVEVIO.Robotics.Dcl.Rapid.ExecutionStatus.Running ||
					_ctrlServer.TaskExecutionState == DRAVEVIO.Robotics.Dcl.Rapid.ExecutionState.Running)
				{
					// While running, the warn-at-start dialog and the ModPos dialog are closed,
					// and editing and navigation are locked.
					_closeWarnAtStartDialog();

					if (_tpsCtrlModPos != null)
						_tpsCtrlModPos.CloseDialog();

					_tpsCtrlRapidEditor.DisableEditor();
					_tpsRapidNavigationbar.Enabled = false;
				}
				else
				{
					_tpsCtrlRapidEditor.EnableEditor();
					// The navigation bar stays off while a message box is shown.
					_tpsRapidNavigationbar.Enabled = (_ctrlServer.MsgBox == null);

					// With warn-at-start on and no motion pointer, the instruction at the program
					// pointer is selected, so the user sees where Start will begin.
					if (DRAVEVIO.Robotics.Dcl.Rapid.WarnAtStartProperties.WarnAtStart && _ctrlServer.MotionPointer == null)
					{
						ProgramPointer myPp = _ctrlServer.ProgramPointer;
						if (myPp != null)
						{
							_tpsCtrlRapidEditor.SelectRapidObject( myPp.Position.StartRow, myPp.Position.StartColumn, true );
						}
					}
				}

				UpdateCommands(null, null);
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnTaskExecutionStateUpdate", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this, "OnTaskExecutionStateUpdate", ex);
			}
		}
		#endregion END Synchronized UI update support

		/// <summary>
		/// Disposes the specified disposing.
		/// </summary>
		/// <param name="disposing">if set to <c>true</c> [disposing].</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Guards against a second Dispose. Subscriptions and the program manager are
				// released before the parts they call are disposed.
				if (!this.IsDisposed)
				{
					if (disposing)
					{
						CloseProgramManager();
						// Controller subscriptions are removed before _ctrlServer is disposed
						// further down. Late events therefore do not reach disposed parts.
						RemoveSubscriptions(true);

						// The category list must match the one subscribed in the constructor, or
						// the reflector keeps a reference to this control.
						WinCore.TPAppFwkRuntime.TafReflector.UnsubscribeCategory( this, new WinCore.TPAppFwkRuntime.TafReflectorEventHandler(TafReflector_Message),
							                                                  new string[] { "XML_FILE_CHANGED", "NONMOTIONEXECUTION_CHANGED", "ROBCALPROGRAMEDITOR", "MODPOSSETTINGS" });

						if (rdArrElements != null)
							rdArrElements.Dispose();
						rdArrElements = null;

						if (_tpsMechUnitManager != null)
							_tpsMechUnitManager.Dispose();
						_tpsMechUnitManager = null;

						if (_ctrlTaskSelector != null)
							_ctrlTaskSelector.Dispose();
						_ctrlTaskSelector = null;

						if (_tpsCtrlTaskOpenDialog != null)
							_tpsCtrlTaskOpenDialog.Dispose();
						_tpsCtrlTaskOpenDialog = null;
						
						if (_ctrlModSelector != null)
							_ctrlModSelector.Dispose();
						_ctrlModSelector = null;


						if (_ctrlRoutineSelector != null)
							_ctrlRoutineSelector.Dispose();
						_ctrlRoutineSelector = null;

						if (_ctrlServer != null)
							_ctrlServer.Dispose();
						// Every field is set to null after Dispose, so a repeated call or a late
						// handler finds null and not a disposed object.
						_ctrlServer = null;

						if (_tpsCtrlRapidTitlebar != null)
							_tpsCtrlRapidTitlebar.Dispose();
						_tpsCtrlRapidTitlebar = null;

						if (_tpsRapidNavigationbar != null)
							_tpsRapidNavigationbar.Dispose();
						_tpsRapidNavigationbar = null;

						if (_tpsCtrlRapidEditor != null)
							_tpsCtrlRapidEditor.Dispose();
						_tpsCtrlRapidEditor = null;

						if (_fpSysSettings != null)
							_fpSysSettings.Dispose();
						_fpSysSettings = null;

						if (_cmdBar != null)
							_cmdBar.Dispose();
						_cmdBar = null;

						if (_lblServiceRoutineMsg != null)
							_lblServiceRoutineMsg.Dispose();
						_lblServiceRoutineMsg = null;

						if (_tpsCtrlDockedMessageBox != null)
							_tpsCtrlDockedMessageBox.Dispose();
						_tpsCtrlDockedMessageBox = null;

						if (_tpsCtrlPicklistAddInstruction != null)
							_tpsCtrlPicklistAddInstruction.Dispose();
						_tpsCtrlPicklistAddInstruction = null;

						if (_tpsCtrlPicklistDebug != null)
							_tpsCtrlPicklistDebug.Dispose();
						_tpsCtrlPicklistDebug = null;

						if (_tpsCtrlPicklistEdit != null)
							_tpsCtrlPicklistEdit.Dispose();
						_tpsCtrlPicklistEdit = null;

						if (_movePPtoRoutineDialog != null)
							_movePPtoRoutineDialog.Dispose();
						_movePPtoRoutineDialog = null;

						if (_tpsRapidDebugCallRoutine != null)
							_tpsRapidDebugCallRoutine.Dispose();
						_tpsRapidDebugCallRoutine = null;

						if (_goToPosPanel != null)
							_goToPosPanel.Dispose();
						_goToPosPanel = null;


						if (_commandInterface != null)
							_commandInterface.Dispose();
						_commandInterface = null;

						if (_tpsCtrlModPos != null)
							_tpsCtrlModPos.Dispose ();
						_tpsCtrlModPos = null;

						if( _rapidTextBoxSettings != null )
							_rapidTextBoxSettings.Dispose();
						_rapidTextBoxSettings = null;

						if (_rapidSystemDataDialog != null)
						{
							_rapidSystemDataDialog.Dispose();
							_rapidSystemDataDialog = null;
						}

						if (_searchRoutineDialog != null)
						{
							_searchRoutineDialog.Dispose();
							_searchRoutineDialog = null;
						}
					}
				}
				// Always called, whether or not disposing is true and whether or not the control
				// was disposed already.
				base.Dispose(disposing);
			}
			catch (GeneralException gex)
			{
				ExceptionHelp.ReThrowException (this, "Dispose", gex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException (this, "Dispose", ex);
			}
		}
	}
}
