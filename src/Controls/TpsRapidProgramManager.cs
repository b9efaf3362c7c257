using System;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Owns the Task it works on only when no reference to the task already existed
	/// (_bDisposeTask), and may hold rap mastership from construction until one of the event
	/// raisers or Dispose releases it.
	/// </summary>
	internal class TpsRapidProgramManager : TpsControl
	{
		/// <summary>
		/// Pairs a routine with the Module object it lives in, so that one message-box State value
		/// can carry both into RemoveRoutineMessageBoxEventHandler and, after an event-routine
		/// conflict, into MessageBoxEventHandlerC004900B.
		/// </summary>
		private class RoutineExpansionData
		{
			public RoutineInfo RoutineInfo;
			public Module Module;

			/// <summary>
			/// Stores both references as given; nothing here checks them for null.
			/// </summary>
			public RoutineExpansionData(RoutineInfo routineInfo, Module module)
			{
				RoutineInfo = routineInfo;
				Module = module;
			}
		}

		/// <summary>
		/// Carries everything needed to write a new routine name: the new text with its source
		/// span, the routine, and the query mode. Its fields stay writable because
		/// OnRenameRoutExecConflictAnswer changes queryMode to NoQueryRoutineChanged and sends the
		/// same object back through WriteNewRoutineName.
		/// </summary>
		private class RenameRoutineData
		{
			public TextInfo textInfo;
			public RoutineInfo routineInfo;
			public QueryMode queryMode;

			public RenameRoutineData(TextInfo ti, RoutineInfo ri, QueryMode qm)
			{
				textInfo = ti;
				routineInfo = ri;
				queryMode = qm;
			}
		}

		/// <summary>
		/// Unloads the task's program and then waits, without blocking the UI thread, until no
		/// event routine is running. A timer polls the status every 500 ms, UnloadProgramFinished
		/// is raised on the parent's UI thread when the wait ends, and
		/// UserCanceledWaitingForEventRoutine is raised when the user cancels the progress dialog.
		/// The owner creates a fresh instance per unload and disposes it.
		/// </summary>
		private class UnloadProgramManager : IDisposable
		{
			/// <summary>
			/// A small state machine. It starts at Stopped, prg_first_instruction moves it to
			/// Running, and event_routine_end moves it to Finished. Finished is final, because
			/// OnRapidExecutionChange ignores every event once that state is reached.
			/// </summary>
			private enum EventRoutineStatus
			{
				Running,
				Stopped,
				Finished
			}

			public event EventHandler UnloadProgramFinished;
			public event EventHandler UserCanceledWaitingForEventRoutine;
#region public
			/// <summary>
			/// Only prepares the timer callback, the execution-change subscription and the
			/// cancellable dialog; nothing runs until CloseProgramForce is called. Failures here go
			/// to ExceptionHelp.GenerateException instead of escaping directly.
			/// </summary>
			public UnloadProgramManager(Task programManagerTask, Control parent)
			{
				try
				{
					// Kept as a field so the timer thread can hand the same delegate to
					// Control.Invoke on every tick that needs the dialog shown again.
					_showCancelDialog = new EventHandler(ShowCancelDialog);
					_parent = parent;
					_programManagerTask = programManagerTask;
					_eventRoutineStatus = EventRoutineStatus.Stopped; // assume no event routine is executing initially
					_lockObject = new Object();								

					_t = null;						// timer has to be created later, when it is actually going to be used, otherwise the handling of multiple views below the style manager might get problems
					_tCallBack = new TimerCallback(CheckExecutionStatus);

					// This Rapid object exists only to receive ExecutionChange, which is the sole
					// writer of _eventRoutineStatus besides the constructor.
					_r = new DRAVEVIO.Robotics.Dcl.Rapid.Rapid();
					_r.ExecutionChange+=new DRAVEVIO.Robotics.Dcl.Rapid.Rapid.ExecutionChangeHandler(OnRapidExecutionChange);
					_dialog = new TpsCtrlProgressDialog();
					// Cancelling the dialog ends the wait through OnOperationCanceled instead of
					// through a Finished status.
					_dialog.OperationCanceled += new EventHandler(OnOperationCanceled);
					_dialog.Caption = "Event Routine Executing";
					_dialog.MessageText = Resources.Manager.GetString("VIEWRCO_TXT_WAITFOREVENTROUTINE");
					_dialog.ShowCancelButton = true;
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.GenerateException(this, "UnloadProgramManager", ge);
				}
				catch(System.Exception se)
				{
					ExceptionHelp.GenerateException(this, "UnloadProgramManager", se);
				}
			}

			/// <summary>
			/// Replaces any earlier timer with a new one whose due time and period are both 500 ms,
			/// so CheckExecutionStatus runs on a thread-pool thread roughly twice a second until
			/// StopTimer or Dispose. Calling it twice does not leave two timers running, because
			/// the old one is disposed first.
			/// </summary>
			private void StartTimer()
			{
				try
				{
					if(_t != null)
					{
						_t.Dispose();
						_t = null;
					}
					_t = new System.Threading.Timer(_tCallBack, null, 500, 500);
				}
				catch(System.Exception se)
				{
					ExceptionHelp.GenerateException(this, "StartTimer", se);
				}
			}

			/// <summary>
			/// Change(-1, -1) sets both due time and period to infinite, which suspends the timer
			/// without disposing it. The object is kept in _t until Dispose or the next StartTimer.
			/// A callback that is already executing can still finish after this returns.
			/// </summary>
			private void StopTimer()
			{
				try
				{
					if(_t != null)
					{
						_t.Change(-1,-1);
					}
				}
				catch(System.Exception se)
				{
					ExceptionHelp.GenerateException(this, "StopTimer", se);
				}
			}

			/// <summary>
			/// Polling stops before the cancel event is raised, so no UnloadProgramFinished can
			/// follow a cancel from a later tick. The owner's handler (CancelLoadProgram) marshals
			/// onto its own UI thread itself.
			/// </summary>
			private void OnOperationCanceled(object sender, EventArgs ea)
			{
				try
				{
					StopTimer();
					if(UserCanceledWaitingForEventRoutine != null) UserCanceledWaitingForEventRoutine(this, EventArgs.Empty);
				}
				catch(System.Exception se)
				{
					ExceptionHelp.HandleException(this, "OnOperationCanceled", se);
				}
			}

			/// <summary>
			/// The timer thread reads the status concurrently, so each write takes _lockObject.
			/// Execution events other than the two handled here leave the status untouched.
			/// </summary>
			private void OnRapidExecutionChange(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Rapid.ExecutionArgs ea)
			{
				try
				{
					if(_eventRoutineStatus != EventRoutineStatus.Finished)
					{
						if(ea.ExecutionEventInfo == ExecutionEventInfo.prg_first_instruction)
						{
							lock(_lockObject)
							{
								_eventRoutineStatus = EventRoutineStatus.Running;
							}
						}
						else if(ea.ExecutionEventInfo == ExecutionEventInfo.event_routine_end)
						{
							lock(_lockObject)
							{
								_eventRoutineStatus = EventRoutineStatus.Finished;
							}
						}
					}
				}
				catch(System.Exception se)
				{
					ExceptionHelp.HandleException(this, "OnRapidExecutionChange", se);
				}
			}

			/// <summary>
			/// Runs on the UI thread through _parent.Invoke. It brings the dialog back when a
			/// running event routine is seen while the dialog is not showing, for example after it
			/// had been shown and closed before the routine started.
			/// </summary>
			private void ShowCancelDialog(object sender, EventArgs ea)
			{
				try
				{
					if(_dialog != null && _parent != null)
					{
						_dialog.ShowMe(_parent);
					}
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.GenerateException(this, "ShowCancelDialog", ge);
				}
				catch(System.Exception se)
				{
					ExceptionHelp.GenerateException(this, "ShowCancelDialog", se);
				}
			}

			/// <summary>
			/// Timer callback on a thread-pool thread. It copies the status under the lock and then
			/// acts outside it, so the lock is never held across the blocking Control.Invoke calls.
			/// Trace: with no event routine the status stays Stopped, and the first tick, 500 ms
			/// after StartTimer, stops the timer and raises UnloadProgramFinished. With one,
			/// prg_first_instruction sets Running and keeps the dialog up; event_routine_end sets
			/// Finished, and the next tick finishes.
			/// </summary>
			private void CheckExecutionStatus(object tEvents)
			{
				try
				{
					EventRoutineStatus eventRoutineStatus;
					lock(_lockObject)
					{
						eventRoutineStatus = _eventRoutineStatus;
					}

					if(eventRoutineStatus == EventRoutineStatus.Finished || eventRoutineStatus == EventRoutineStatus.Stopped)
					{
						StopTimer();
						// Control.Invoke runs the subscribers synchronously on the parent's UI
						// thread, so DoCreateProgramForce in the outer class executes there and
						// not on the timer thread.
						if(UnloadProgramFinished != null) _parent.Invoke(UnloadProgramFinished);
					}
                    else if (eventRoutineStatus == EventRoutineStatus.Running && _dialog != null && !_dialog.IsShowing)
                    {
                        _parent.Invoke(_showCancelDialog, null, EventArgs.Empty);
                    }
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.GenerateException(this, "CheckExecutionStatus", ge);
				}
				catch(System.Exception se)
				{
					ExceptionHelp.GenerateException(this, "CheckExecutionStatus", se);
				}
			}

			/// <summary>
			/// The order matters. The program is unloaded first, the 500 ms sleep gives a running
			/// task time to stop, and only then is the name cleared, the cancellable dialog shown
			/// and polling started. A status that is already Stopped ends the wait on the first
			/// tick.
			/// </summary>
			public void CloseProgramForce()
			{
				try
				{
					_programManagerTask.UnloadProgram();
					Thread.Sleep(500); // give the task time to stop if it is running
					_programManagerTask.ProgramName = "";

					//let user cancel program unloading if there is some event routine executing

					if(_dialog != null && _parent != null) _dialog.ShowMe(_parent);
					StartTimer();
				}
				catch(System.Exception se)
				{
					ExceptionHelp.GenerateException(this, "CloseProgramForce", se);
				}
			}

			/// <summary>
			/// OperationFinished runs before DisposeDialog so the progress bar is stopped on a
			/// dialog that still exists. ExecutionChange is unsubscribed before the Rapid object is
			/// disposed, so no status update reaches a disposed manager. Each reference is nulled,
			/// so a second Dispose call finds nothing left to release.
			/// </summary>
			public void Dispose()
			{
				try
				{
					if(_dialog != null) _dialog.OperationFinished();   // trigger to stop the progress bar
					if(_dialog != null) _dialog.DisposeDialog();
					_dialog = null;

					if(_t != null) _t.Dispose();
					_t = null;

					if(_r != null)
					{
						_r.ExecutionChange -= new DRAVEVIO.Robotics.Dcl.Rapid.Rapid.ExecutionChangeHandler(OnRapidExecutionChange);
						_r.Dispose();
					}
					_r = null;
				}
				catch(GeneralException ge)
				{
					ExceptionHelp.GenerateException(this, "Dispose", ge);
				}
				catch(System.Exception se)
				{
					ExceptionHelp.GenerateException(this, "Dispose", se);
				}
			}
#endregion

#region private

   			/// <summary>
   			/// The Rapid instance whose ExecutionChange event feeds _eventRoutineStatus.
   			/// </summary>
   			private DRAVEVIO.Robotics.Dcl.Rapid.Rapid _r;
			private TimerCallback _tCallBack;
			private System.Threading.Timer _t;
			/// <summary>
			/// Guards _eventRoutineStatus between the execution-change callback and the timer
			/// callback, which run on different threads.
			/// </summary>
			private object _lockObject;
			private EventRoutineStatus _eventRoutineStatus;
			private Task _programManagerTask;
			private TpsCtrlProgressDialog _dialog;
			/// <summary>
			/// Used both as the owner of the dialog and as the control whose UI thread receives
			/// Invoke calls from the timer.
			/// </summary>
			private Control _parent;
		    private EventHandler _showCancelDialog;
#endregion
		}

		/// <summary>
		/// ProgramLoaded is raised at the end of many flows, not only after a successful load.
		/// Cancels, error message boxes closed through MessageBox_Closed, renames and
		/// progress-dialog cancels raise it too, so listeners receive it as "operation over".
		/// </summary>
		public event EventHandler ProgramLoading;
		public event EventHandler ProgramLoaded;
		public event EventHandler ProgramSaving;
		public event EventHandler ProgramSaved;
		public event MessageBoxEventHandler ModuleChanged;
		public event EventHandler RoutineChanged;

		/// <summary>
		/// Returns the flag each flow sets at its start: true for creating or loading a program,
		/// false for saving, closing, renaming and module operations, and false after the create
		/// prompt is cancelled.
		/// </summary>
		public bool CloseDialog
		{
			get { return _closeDlg; }
		}

#region public

		/// <summary>
		/// Read through GetLatestCreatedModuleName and GetLatestCreatedRoutineName. The routine
		/// name is also overwritten by a rename and cleared when a changed routine is moved to
		/// another module.
		/// </summary>
		string _latestCreatedModuleName = String.Empty;
		string _latestCreatedRoutineName = String.Empty;
		private bool _closeDlg = true;
		/// <summary>
		/// Stays true until SaveProgramForce succeeds and is set back to true by CreateProgramTry.
		/// While it is true, SaveProgram always goes through Save As, even when the program already
		/// has a name.
		/// </summary>
		private bool _programNotYetSaved = true;

		/// <summary>
		/// Mastership is requested only when bReqMaster is set, and _gotMasterShip is set only
		/// after RequestMaster returns, so a rejected request leaves nothing to release later. An
		/// existing task reference with the same name is reused. Otherwise a new Task is built from
		/// taskInfo and marked for disposal here. A GeneralException whose HResult is
		/// MastershipRejected becomes a MasterRejectException; any other GeneralException is handed
		/// to ExceptionHelp.ReThrowException.
		/// </summary>
		public TpsRapidProgramManager(System.Windows.Forms.Control parent, TaskInfo taskInfo, Controller controler, bool bReqMaster, ControllerServer controllerServer)
		{
			try
			{					
				_parent = parent;
				_controler = controler;
				_controllerServer = controllerServer;

				if(bReqMaster)
				{
					_controler.RequestMaster(MastershipResource.rap);
					_gotMasterShip = true;
				}

				_progressDialog = new TpsCtrlProgressDialog();
				_progressDialog.OperationCanceled += new EventHandler(_progressDialog_OperationCanceled);

				// check if Task already exists	
				// use old one
				_programManagerTask = DRAVEVIO.Robotics.Dcl.Rapid.Rapid.GetTaskReference(taskInfo.Name);
				// _bDisposeTask is set only on this branch, so Dispose never disposes a task
				// reference obtained from GetTaskReference.
				if(_programManagerTask == null)
				{	// else create a new one
					_bDisposeTask = true;
					_programManagerTask = new Task(taskInfo);
				}

				// Stored for later use, so a handler that is unsubscribed later uses the same
				// delegate instance it was subscribed with.
				_programLoadingFinished = new EventHandler(ProgramLoadingFinished);

				_userSettings = new Tps.Settings.FPUserSysSettings();
			}
			catch(GeneralException ex)
			{
				ReturnCodeRobAPI retRob = (ReturnCodeRobAPI)ex.HResult;
				if(retRob == ReturnCodeRobAPI.MastershipRejected)
				{
					// should be thrown from Rap Task
					throw new MasterRejectException(ex, "TpsRapidProgramManager", this.GetType().ToString(), null);
				}
				ExceptionHelp.ReThrowException(this,"TpsRapidProgramManager", ex);
			}
			catch(System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsRapidProgramManager", e);
			}			
		}		

		/// <summary>
		/// The IsDisposed check makes a second call a no-op. With disposing true, it releases
		/// mastership first, then the unload manager with its timer and execution subscription, the
		/// progress dialog, the task only if it was created here, and the user settings.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!IsDisposed)
				{
					if(disposing)
					{
						ReleaseMasterShip();

						if(_unloadProgramManager != null) _unloadProgramManager.Dispose();
						_unloadProgramManager = null;
						if(_progressDialog != null) _progressDialog.DisposeDialog();

						if(_bDisposeTask && _programManagerTask != null) _programManagerTask.Dispose();

						if (_userSettings != null)
						{
							_userSettings.Dispose();
							_userSettings = null;
						}
					}

					base.Dispose (disposing);
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "Dispose", se);
			}
		}

		/// <summary>
		/// The Save / Don't save / Cancel prompt appears only when the task has a program and the
		/// caller passes isProgramSaved as true; otherwise it goes straight to the name pad. Both
		/// flags are reset first, so a new program starts as closable and not yet saved.
		/// </summary>
		public void CreateProgramTry(ref bool isProgramSaved)
		{          
			try
			{
				_closeDlg = true;
				_programNotYetSaved = true;

				if(_programManagerTask.ProgramExist && isProgramSaved == true)
				{
                    string[] buttonTexts = { Resources.Manager.GetString("VIEWRCO_TXT_SAVEPRG"), Resources.Manager.GetString("VIEWRCO_TXT_DONTSAVEPRG"), Resources.Manager.GetString("COMMON_TXT_CANCEL") };
					string msg = Resources.Manager.GetString("VIEWRCO_TXT_WARNLOADPRG");	// use the same text as if we are about to load a program.
					string loadWarning = String.Format(msg, _programManagerTask.Name, _programManagerTask.ProgramName); 
					// AddNewProgram_MessageBoxEvent tells the three buttons apart by comparing the
					// clicked button's text with the same resource strings used here.
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(AddNewProgram_MessageBoxEvent), loadWarning, Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRGCAPTION"), MessageBoxIcon.Exclamation, buttonTexts, null);
				}
				else
				{
					CreateNewProgram();
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"CreateProgramTry", ex);
			}
			catch(System.Exception e)
			{
                ExceptionHelp.GenerateException(this, "CreateProgramTry", e);
			}	
		}

		/// <summary>
		/// Accepts names of 1 to 32 characters that match the regular expression in full.
		/// Regex.Match returns the first match, so comparing its value with the whole name rejects
		/// leading or embedded junk. Examples: "Main1" matches itself, so it is accepted. "1Main"
		/// matches only "Main", so it is rejected. "a b" matches "a", so it is rejected. An empty
		/// name fails the length test, and a null name throws inside the try, which also yields
		/// false.
		/// </summary>
		private bool CheckName(String name)
		{
			bool result = false;
			try
			{
				if (name.Length > 0 && name.Length <= 32) 
				{
					Match m = Regex.Match(name, @"[a-zA-Z_]+\w*");
					result = (m.Value == name);
				}
			}
			catch(System.Exception e)
			{
				ExceptionHelp.GenerateException(this, "CheckName", e);
			}
			return result;
		}

		// Add a new program
		private void CreateNewProgram()
		{
			try
			{
				// The name pad starts with this default. NewProgramAlphaPad_Closing checks the typed
				// name, and NewProgramAlphaPad_Closed unloads the program and creates the new one.
				_newProgramName = "NewProgramName"; // ok as default name, same as base is sending - may be modified by the user
				// The pad is shown modelessly, so this method returns at once and the rest of the
				// create flow continues in the pad's event handlers.
				AlphaPad ap = new AlphaPad();
				ap.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDADDNPRG");
				ap.SelectedText = _newProgramName;
				ap.Closing += new CancelEventHandler(NewProgramAlphaPad_Closing);
				ap.Closed += new EventHandler(NewProgramAlphaPad_Closed);
				ap.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "CreateNewProgram", se);
			}
		}

		/// <summary>
		/// Also serves RenameProgram, so both paths use the same name rules. Only an OK result is
		/// checked, and a cancel always closes the pad. The name is trimmed before the check, so "
		/// Main  " is accepted as "Main". Setting e.Cancel keeps the pad open so the user can type
		/// again.
		/// </summary>
		private void NewProgramAlphaPad_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				AlphaPad ap = (AlphaPad)sender;
				if(ap.DialogResult == DialogResult.OK)
				{
					string programName = ap.SelectedText.Trim();
					if(!CheckName(programName))
					{
                        string msg = Resources.Manager.GetString("VIEWRCO_TXT_ERRRENPRG2");
						string msg2 = String.Format(msg, programName);
						GTPUMessageBox.Show(ap, null, msg2, Resources.Manager.GetString("VIEWRCO_TXT_ERRADDPRGCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
						
						e.Cancel = true;
					}
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "NewProgramAlphaPad_Closing", se);
			}
		}

		/// <summary>
		/// Cancel only gives back mastership. OK stores the trimmed name and replaces any previous
		/// UnloadProgramManager; disposing the old one stops its timer and execution subscription.
		/// It then wires the finish and cancel events, raises ProgramClosing, and starts the
		/// unload. The pad is disposed in finally on both paths.
		/// </summary>
		private void NewProgramAlphaPad_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try
			{
				ap = (AlphaPad)sender;
				if(ap.DialogResult == DialogResult.Cancel)
				{
					ReleaseMasterShip();					
				}
				else
				{
					_newProgramName = ap.SelectedText.Trim();
					if(_unloadProgramManager != null) _unloadProgramManager.Dispose();
					_unloadProgramManager = null;
					// A fresh manager per attempt means its status starts at Stopped and any old
					// Finished state cannot end the new wait early.
					_unloadProgramManager = new UnloadProgramManager(_programManagerTask, _parent);
					_unloadProgramManager.UnloadProgramFinished += new EventHandler(DoCreateProgramForce);
					_unloadProgramManager.UserCanceledWaitingForEventRoutine += new EventHandler(CancelLoadProgram);
					OnProgramClosing();
					_unloadProgramManager.CloseProgramForce();	
				}
			}
			catch(System.Exception se )
			{
				ExceptionHelp.HandleException(this, "NewProgramAlphaPad_Closed", se);
			}
			finally
			{
				if(ap != null) ap.Dispose();
				ap = null;
			}		
		}

		// if user pushes cancel in here there still is a program loaded
		private void CancelLoadProgram(object sender, EventArgs ea)
		{
			// the code in UI thread
			try
			{
				// The cancel event can arrive from the progress dialog on another thread, so
				// Invoke moves the follow-up onto this control's UI thread and waits for it.
				Invoke(new EventHandler(UnloadProgramManagerOperationCanceled), new object[]{sender, ea});
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "CancelLoadProgram", se);
			}
		}

		/// <summary>
		/// Ends the create flow by raising ProgramLoaded, which also releases mastership when there
		/// are listeners. Errors are logged under the name "CancelLoadProgram".
		/// </summary>
		private void UnloadProgramManagerOperationCanceled(object sender, EventArgs e)
		{
			try
			{
				OnProgramLoaded();
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "CancelLoadProgram", se);
			}
		}

		//This function will be called when the UnloadProgramManager 
		//says finished, if cancel is clicked in dialog, it's 
		//not called since we get no "Finished" signal then
		private void DoCreateProgramForce(object sender, EventArgs ea)
		{
			// Runs on the UI thread, because UnloadProgramManager raises its finish event through
			// Control.Invoke.
			try
			{
				// ProgramClosed is raised before ProgramLoading, so listeners see the old program
				// end before the new one starts. CreateProgramForce raises ProgramLoaded in its
				// own finally and this finally raises it again, so a create ends with two
				// ProgramLoaded events.
				_closeDlg = true; // close the dialog in that case if we create a new program 

				OnProgramClosed();
				OnProgramLoading();
				CreateProgramForce(_newProgramName);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "DoCreateProgramForce", se);
			}
			finally
			{
				OnProgramLoaded();
			}
		}

		/// <summary>
		/// The name is set on the task and pushed to the controller server, which only happens when
		/// the server has a task, before NewDefaultProgram builds the program with a module called
		/// MainModule in MainModule.mod. A GeneralException becomes a message box: a semantic error
		/// gets its own text and every other code gets a generic one. Both boxes close through
		/// MessageBox_Closed. Other exception types are not caught here and propagate after the
		/// finally has run.
		/// </summary>
		public void CreateProgramForce(string ProgramName)
		{
			try
			{
				_programManagerTask.ProgramName = ProgramName;
				if(_controllerServer != null && _controllerServer.Task != null)
				{
					_controllerServer.UpdateProgramName();
				}
				_programManagerTask.NewDefaultProgram("MainModule","MainModule.mod");
			}
			catch(GeneralException ex)
			{
				ReturnCodeRobAPI retValue = (ReturnCodeRobAPI)ex.HResult;
				if(retValue == ReturnCodeRobAPI.TBasicSemanticError)
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRPPSEMANTIC"), Resources.Manager.GetString("VIEWRCO_TXT_ERRPPCAPTION"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
				}
				else
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRADDPRGUNABLE"), Resources.Manager.GetString("VIEWRCO_TXT_ERRADDPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				}
			}
			finally
			{
				OnProgramLoaded();
			}
		}

		/// <summary>
		/// Cancel marks the dialog as not to be closed and ends the flow with ProgramLoaded. Save
		/// subscribes a handler that removes itself after one call and then saves, and the new
		/// program is started only after ProgramSaved fires. Any other button skips saving and
		/// opens the name pad.
		/// </summary>
		private void AddNewProgram_MessageBoxEvent(object sender, MessageBoxEventArgs e)
		{
			try
			{		
				if(e.DialogResult != DialogResult.Cancel)
				{
					if( e.ButtonText == Resources.Manager.GetString("VIEWRCO_TXT_SAVEPRG"))
					{		
						ProgramSaved += new EventHandler(TpsRapidProgramManager_ProgramSaved);
						SaveProgram();							
					}
					else
					{
						CreateNewProgram();
					}
				}
				else
				{
					_closeDlg = false;
					OnProgramLoaded();
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "AddNewProgram_MessageBoxEvent", se);
			}
		}

		/// <summary>
		/// This function will be called when SaveProgramForce raises ProgramSaved.
		/// When the bProgramSaved is true, we assume the saving was done and then we can
		/// create the new program
		/// </summary>		
		private void TpsRapidProgramManager_ProgramSaved(object sender, EventArgs e)
		{
			try
			{
				// Removing the handler before anything else keeps it to one call, even if the
				// creation below fails.
				ProgramSaved -= new EventHandler(TpsRapidProgramManager_ProgramSaved);
				// _bProgramSaved is set only by a successful SaveProgramForce, so a save that
				// raised ProgramSaved without writing anything cannot start a new program; the
				// flag is cleared afterwards for the next save.
				if(_bProgramSaved)
				{
					CreateNewProgram();	
					_bProgramSaved = false;
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "TpsRapidProgramManager_ProgramSaved", se);
			}
		}

		/// <summary>
		/// This function will be called when SaveProgramForce raises ProgramSaved.
		/// When the bProgramSaved is true, we assume the saving was done and then we can
		/// Load the program
		/// </summary>		
		private void TpsRapidProgramManager_ProgramSaved2(object sender, EventArgs e)
		{
			try
			{
				// Same self-removing pattern as the handler above, but it continues into the load
				// file dialog instead of the new-program pad.
				ProgramSaved -= new EventHandler(TpsRapidProgramManager_ProgramSaved2);
				if(_bProgramSaved)
				{
					LoadProgramForce();	
					_bProgramSaved = false;
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "TpsRapidProgramManager_ProgramSaved2", se);
			}
		}

		/// <summary>
		/// The warning appears only when the task has a program and the caller reports it as
		/// changed; in every other case the file dialog opens directly.
		/// </summary>
		public void LoadProgramTry(bool isProgramChanged)
		{
			try
			{
				_closeDlg = true;
				if(_programManagerTask.ProgramExist && isProgramChanged != false)
				{
                    string[] buttonTexts = { Resources.Manager.GetString("VIEWRCO_TXT_SAVEPRG"), Resources.Manager.GetString("VIEWRCO_TXT_DONTSAVEPRG"), Resources.Manager.GetString("COMMON_TXT_CANCEL") };
					string msg = Resources.Manager.GetString("VIEWRCO_TXT_WARNLOADPRG");
					string loadWarning = String.Format(msg, _programManagerTask.Name, _programManagerTask.ProgramName); 
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(LoadProgramWarning_MessageBoxEvent), loadWarning, Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRGCAPTION"), MessageBoxIcon.Exclamation, buttonTexts);
				}
				else
				{
					LoadProgramForce();
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "LoadProgramTry", ex);
			}
			catch(System.Exception se)
			{
                ExceptionHelp.GenerateException(this, "LoadProgramTry", se);
			}
		}

		/// <summary>
		/// Picks the dialog's start folder in this order: the configured default program path when
		/// that option is on and the path is not empty, then the last program save location, then
		/// LastDirectoryPath. Whatever results is used only if it exists on the controller file
		/// system; otherwise the home directory is used. The load itself happens in
		/// LoadProgramForce_FileDialog_EventHandler.
		/// </summary>
		public void LoadProgramForce()
		{
			try
			{
				// load a program in the Rapid task
				GTPUOpenFileDialog dlg = new GTPUOpenFileDialog();
				dlg.AddExtension = false;
				dlg.DefaultExt = ".pgf";
				dlg.Filter = Resources.Manager.GetString("COMMON_TXT_FDLFILTERPRG");			
				dlg.FilterIndex = 0;
				dlg.Closed += new EventHandler(LoadProgramForce_FileDialog_EventHandler);

				string initialDirectory = string.Empty, useSaveProgramAsDefaultPath = string.Empty;

				if (TpsRapidFileManager.UseDefaultRapidProgramPath(out useSaveProgramAsDefaultPath) &&
					(useSaveProgramAsDefaultPath != String.Empty))
				{
					initialDirectory = useSaveProgramAsDefaultPath;
				}

				if (initialDirectory == String.Empty)
				{
					initialDirectory = TpsRapidFileManager.ProgramSaveLocation();
					if (initialDirectory.Length == 0)
						initialDirectory = TpsRapidFileManager.LastDirectoryPath;
				}

				using (FileSystem fileSys = new FileSystem())
				{
					if (fileSys.DirectoryExists(initialDirectory))
						dlg.InitialDirectory = initialDirectory;
					else
						dlg.InitialDirectory = TpsRapidFileManager.HomeDirectoryPath;
				}
				dlg.ShowMe(_parent);
			}
			catch (GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "LoadProgramForce", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "LoadProgramForce", se);
			}
		}

		/// <summary>
		/// Buttons are told apart by their text. Cancel does nothing at all, so no ProgramLoaded is
		/// raised for it. Save loads only after ProgramSaved fires, through
		/// TpsRapidProgramManager_ProgramSaved2. Any other answer loads without saving.
		/// </summary>
		private void LoadProgramWarning_MessageBoxEvent(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if( e.ButtonText == Resources.Manager.GetString("COMMON_TXT_CANCEL") )
				{
				}
				else if( e.ButtonText == Resources.Manager.GetString("VIEWRCO_TXT_SAVEPRG"))
				{
					ProgramSaved += new EventHandler(TpsRapidProgramManager_ProgramSaved2);
					SaveProgram();							
				}
				else
				{
					LoadProgramForce();
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "LoadProgramWarning_MessageBoxEvent", se);
			}
		}

		/// <summary>
		/// Only an OK result loads anything; in every case the dialog is disposed and the progress
		/// bar stopped in finally.
		/// </summary>
		private void LoadProgramForce_FileDialog_EventHandler(object sender, System.EventArgs e)
		{
			string fullName = string.Empty;
			string fileName = string.Empty;
			

			GTPUFileDialog dlg = null; 
			try
			{
				dlg = sender as GTPUFileDialog;
				if (dlg != null && dlg.DialogResult == DialogResult.OK)
				{
					// OpenFilename dialog seems to be using '/' in path instead of '\'
					fullName = dlg.FileName;
					// Splits at the last '/'. Example: "A/B/Main.pgf" has its last '/' at index 3,
					// so indx is 4, path is "A/B/" and fileName is "Main.pgf". A name with no '/'
					// gives indx 0, an empty path and the whole string as the file name.
					int indx = fullName.LastIndexOf('/') + 1;
					string path = fullName.Substring(0, indx);
					fileName = fullName.Substring(indx);

					Cursor.Current = Cursors.Default;
					_progressDialog.Caption = Resources.Manager.GetString("VIEWRCO_TXT_LOADPRGCAPTION");
					_progressDialog.MessageText = Resources.Manager.GetString("VIEWRCO_TXT_LOADPRGPROGRESS");
					// The progress dialog is shown before the load starts and stays until finally
					// calls OperationFinished, even when the load fails.
					_progressDialog.ShowMe(_parent); 					
					OnProgramLoading();
					
					// Subscribed before loading so the BuildStatus event raised by the load
					// reaches _task_BuildStatus, which removes itself and raises ProgramLoaded.
					_programManagerTask.BuildStatus += new EventHandler(_task_BuildStatus);
					BuildStatusType bst = BuildStatusType.Successful;
					
					// The extension is matched in lower case, so ".PGF" and ".pgf" both use
					// LoadProgram. A ".prg" file uses LoadS4Program instead. For any other
					// extension neither runs, bst stays Successful, and only the directory is
					// remembered.
					string tempName = fullName.ToLower();
					if (tempName.EndsWith(".pgf"))
						bst = _programManagerTask.LoadProgram(fullName, LoadMode.AddLast, true);
					if (tempName.EndsWith(".prg"))
					{
						_programManagerTask.LoadS4Program(fullName);
					}
					
					// On a failed build the BuildStatus subscription is removed here, because the
					// completion handler is not relied on to do it in this case.
					if (bst == BuildStatusType.Failed)
					{
						GTPUMessageBox.Show(_parent, null, Resources.Manager.GetString("VIEWRCO_TXT_SYNTAXERRPRG"), Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRGCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK); 			
							_programManagerTask.BuildStatus -= new EventHandler(_task_BuildStatus);
						}			
				
					// Remember last Directory opened
					TpsRapidFileManager.LastDirectoryPath = path;
					TpsRapidFileManager.ProgramSavedAt(path);			// also persists it
					TpsRapidFileManager.StoreUsedPaths();				// persist to user settings in case state is not shut down
				}
			}
			catch(System.Exception se)
			{
				// Maps the controller's HResult to a message: a missing work file and full program
				// memory get their own texts, and the memory message box is shown without an owner
				// control. Every other code except CantOpenPlatformFile gets the generic load
				// error. In all cases the BuildStatus subscription is removed before the exception
				// is handled, so a later build does not raise ProgramLoaded unexpectedly.
				GeneralException ge = se as GeneralException;
				if (ge != null && ge.HResult == (int)ReturnCodeRobAPI.WorkFileMissing)
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRG_FILEMISSING"), fileName), Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				}
				else if (ge != null && ge.HResult == (int)ReturnCodeRobAPI.TBasicMLMemFull)  // TBasicMLMemFull
					{
						GTPUMessageBox.Show((Control)null, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRG_MEMFULL"), fileName), Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
					}
				else if (ge != null && ge.HResult == (int)ReturnCodeRobAPI.CantOpenPlatformFile)  // CantOpenPlatformFile
				{
					// Build errors of this kind are reported through the BuildStatus event,
					// so no message is shown here.
				}
				else
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRG"), fileName), Resources.Manager.GetString("VIEWRCO_TXT_ERRLOADPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				}

				_programManagerTask.BuildStatus -= new EventHandler(_task_BuildStatus);
				ExceptionHelp.HandleException(this, "LoadProgramForce_FileDialog_EventHandler", se);
			}
			finally
			{
				if (dlg != null) dlg.Dispose();
				dlg = null; 
				if(_progressDialog != null) _progressDialog.OperationFinished();  
			}		
		}

		/// <summary>
		/// Removes itself first, so each load that subscribed raises exactly one ProgramLoaded from
		/// here.
		/// </summary>
		private void _task_BuildStatus(object sender, EventArgs e)
		{
			try
			{
				_programManagerTask.BuildStatus -= new EventHandler(_task_BuildStatus);
				OnProgramLoaded();
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "_task_BuildStatus", se);
			}
		}

		/// <summary>
		/// Stops the progress bar and then raises ProgramLoaded; the delegate for it is created
		/// once in the constructor.
		/// </summary>
		private void ProgramLoadingFinished(object sender, System.EventArgs  eventArgs)
		{
			try
			{
				if(_progressDialog != null) _progressDialog.OperationFinished();   // trigger to stop the progress bar
				OnProgramLoaded();
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "ProgramLoadingFinished", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "ProgramLoadingFinished", se);
			}
		}

		/// <summary>
		/// Only notifies; unlike OnProgramLoaded it does not touch mastership.
		/// </summary>
		protected virtual void OnProgramLoading()
		{
			try
			{
				if (ProgramLoading != null)
				{
					ProgramLoading(this, EventArgs.Empty);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnProgramLoading", se);
			}
		}

		/// <summary>
		/// Mastership is released only when ProgramLoaded has at least one subscriber. With none,
		/// any mastership taken in the constructor stays held until another releasing raiser runs
		/// or the control is disposed.
		/// </summary>
		protected virtual void OnProgramLoaded()
		{
			try
			{
				if (ProgramLoaded != null)
				{
					ReleaseMasterShip();
					ProgramLoaded(this, EventArgs.Empty);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnProgramLoaded", se);
			}
		}

		/// <summary>
		/// Save program, if no program name or path exists go to save as
		/// </summary>
		public void SaveProgram()
		{
			// Save As is chosen when the program has no name, no program save location is known,
			// or the program has not been saved since it was created. Example: right after
			// CreateProgramTry, _programNotYetSaved is true, so even "Main" with a known path goes
			// to Save As.
			try
			{
				_closeDlg = false;
				
				string savedPath = TpsRapidFileManager.ProgramSaveLocation();
				string programName = _programManagerTask.ProgramName; 

				if(programName.Length == 0 || savedPath.Length == 0 || _programNotYetSaved == true )
				{
					SaveProgramAs();
				}
				else
				{
					SaveProgramForce(programName, savedPath);
				}   
			}
			catch(GeneralException ex)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEPRG"), Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "SaveProgram", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "SaveProgram", se);
			}
		}

		/// <summary>
		/// Save as is used whenever the program has not yet been saved (not symbol check required) or
		/// whenever save program wants to write the program to another directory or another name
		/// </summary>
		public void SaveProgramAs()
		{
			//check if system module has been changed
			if (CheckIfSysModIsChanged())
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(SaveProgramAs_SysModChOK_MsgBoxEvent), Resources.Manager.GetString("VIEWRCO_TXT_SYSMODCHANGED"), Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
				return;
			}

			SaveProgramAs_SysModChOK();
		}

		private void SaveProgramAs_SysModChOK_MsgBoxEvent(object sender, MessageBoxEventArgs e)
		{
			SaveProgramAs_SysModChOK();
		}

		/// <summary>
		/// Works out the folder to suggest and opens the save dialog; the save itself continues in
		/// SaveProgram_FileDialog_EventHandler. Errors from the controller are shown as a Save As
		/// error box closed through MessageBox_Closed.
		/// </summary>
		public void SaveProgramAs_SysModChOK()
		{
			_closeDlg = false;
			try
			{				
				string programName = _programManagerTask.ProgramName;
				
				string path = TpsRapidFileManager.ProgramSaveLocation();
				if (path == System.String.Empty && TpsRapidFileManager.LastDirectoryPath != null)
				{
                    // Use the last opened directory (as in case of Robot Studio which does not
                    // complay to the DRAVEVIO Rapid way of saving programs in their directory datastructure
                    path = TpsRapidFileManager.LastDirectoryPath;
				}
				// Saved programs sit in a folder named after the program, so the suggested folder
				// is cut to just before that name. Example: path "A/B/Main" with programName
				// "Main" gives indx 4 and path "A/B". Requiring a non-empty name keeps an empty
				// program name from matching every path.
				int indx = path.LastIndexOf(programName);
				if(indx > -1 && programName != "")
				{
					path = path.Substring(0, indx-1);
				}
				else if(_programNotYetSaved && path != "")
				{
					if(path.EndsWith("/"))
					{
						int index = path.LastIndexOf("/");
						if(index != -1)
						{
							path = path.Substring(0,index);
						}
					}
					int tempIndx = path.LastIndexOf("/");
					if(tempIndx != -1)
					{
						path = path.Substring(0,tempIndx);
						path.Insert(path.Length,"/");
					}						
					
				}
				// An unnamed program is offered the default program name as the file name.
				if(programName.Length == 0) programName = TpsRapidFileManager.DefaultProgramName; 

				GTPUSaveFileDialog dlg = new GTPUSaveFileDialog();
				dlg.AddExtension = true;
				dlg.DefaultExt = ".pgf";
				// The overwrite prompt is off because SaveProgramTry asks its own question when
				// the target program file already exists.
				dlg.OverwritePrompt = false;
				dlg.Filter = Resources.Manager.GetString("COMMON_TXT_FDLFILTERPGF");
				dlg.FilterIndex = 0;

				bool initialDirChanged = false;
				string initialDirSaveAs = string.Empty;
				// A configured default program path takes priority over the folder computed above;
				// the computed folder is used only if it exists, and the home directory otherwise.
				if (TpsRapidFileManager.UseDefaultRapidProgramPath(out initialDirSaveAs) &&
					(initialDirSaveAs != String.Empty))
				{
					dlg.InitialDirectory = initialDirSaveAs;
					initialDirChanged = true;
				}

				if ((path != String.Empty) && !initialDirChanged)
				{
					using (FileSystem fileSys = new FileSystem())
					{
						if (fileSys.DirectoryExists(path))
							dlg.InitialDirectory = path;
						else
							dlg.InitialDirectory = TpsRapidFileManager.HomeDirectoryPath;
					}
				}

				dlg.FileName = programName;
				dlg.Closed += new EventHandler(SaveProgram_FileDialog_EventHandler);
				dlg.ShowMe(_parent);
			}
			catch (GeneralException ex)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRG"), Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "SaveProgramAs", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "SaveProgramAs", se);
			}
		}

		/// <summary>
		/// Accepts only OK results for names ending in ".pgf" whose base name passes CheckName, and
		/// saves into a folder named after the program. Example: "A/B/Main.pgf" gives path "A/B/",
		/// fileName "Main.pgf" and programName "Main", so SaveProgramTry receives "Main" and
		/// "A/B/Main".
		/// </summary>
		private void SaveProgram_FileDialog_EventHandler(object sender, System.EventArgs e)
		{
            string fileName = String.Empty;

			GTPUFileDialog dlg = null; 
			try
			{
				string fullName = string.Empty;
				string path = string.Empty;

				dlg = sender as GTPUFileDialog;
				if (dlg != null && dlg.DialogResult == DialogResult.OK)
				{
					fullName = dlg.FileName;
					int indx = fullName.LastIndexOf('/') + 1; // .NET6
					path = fullName.Substring(0, indx); 
					fileName = fullName.Substring(indx, fullName.Length - path.Length); 

					if(fileName.ToLower().EndsWith(".pgf"))
					{
						// Removes exactly the four characters of ".pgf", which the test above
						// guarantees are present in some letter case.
						string programName = fileName.Substring(0, fileName.Length-4);
						if(CheckName(programName))
						{
							SaveProgramTry(programName, path+programName);
						}
						else
						{
							string msg = Resources.Manager.GetString("VIEWRCO_TXT_ERRRENPRG2");
							string msg2 = String.Format(msg, programName);
							GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), msg2, Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
							return;
						}
					}
					else
					{
						string msg = Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRG3");
						string msg2 = String.Format(msg, fileName);
						GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), msg2, Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
						return;
					}
				}
				else
				{
					// When the dialog is not confirmed, the self-removing ProgramSaved handlers
					// are removed here, so a later unrelated save does not continue a create or
					// load that the user abandoned.
					ProgramSaved -= new EventHandler(TpsRapidProgramManager_ProgramSaved);
					ProgramSaved -= new EventHandler(TpsRapidProgramManager_ProgramSaved2);
				}
			}
			catch(GeneralException)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRG4"), Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
			}
			catch(System.Exception)
			{
				string msg = Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRG2");
				string msg2 = String.Format(msg, fileName);
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), msg2, Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEASPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
			}
			finally
			{
				if (dlg != null) dlg.Dispose();
				dlg = null; 
			}
		}

		/// <summary>
		/// Refreshes the server's module list and returns true when at least one module has a load
		/// state other than None and a Prop9 value other than ModDefault. The loop does not stop at
		/// the first hit, but the result is the same. It throws if _controllerServer is null.
		/// </summary>
		private bool CheckIfSysModIsChanged()
		{
			bool result = false;

			_controllerServer.UpdateModuleList();
			foreach(RobSymbolDynamic dynamicModInfo in _controllerServer.Modules)
			{
				if((dynamicModInfo.Prop1 != LoadState.None) && (dynamicModInfo.Prop9 != ModuleStates.ModDefault))
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// save funtion 
		/// </summary>        
		private void SaveProgramForce(string programName, string path)
		{
			// Mastership is taken only around renaming the task. If the request fails the rename
			// is skipped and only traced, yet the save below still runs. The finally gives back
			// only mastership taken here, independent of _gotMasterShip. After a successful save
			// it records the paths, clears _programNotYetSaved, sets _bProgramSaved for the
			// ProgramSaved handlers and raises ProgramSaved.
			try
			{       
				// Need master ship in order to rename the program
				bool gotMaster = false;
				try
				{
					_controler.RequestMaster(MastershipResource.rap);
					gotMaster = true;
					_programManagerTask.ProgramName = programName;
					if(_controllerServer != null && _controllerServer.Task != null)
					{
						_controllerServer.UpdateProgramName();
					}
				}
				catch (System.Exception e1)
				{
					ExceptionHelp.TraceHandledSystemExceptions(this, "SaveProgramForce", e1);
				}
				finally
				{
					if (gotMaster) _controler.ReleaseMaster(MastershipResource.rap);
				}

				OnProgramSaving();
				_programManagerTask.SaveProgram(path);
				
				// Remember last Directory saved
				TpsRapidFileManager.ProgramSavedAt(path);
				TpsRapidFileManager.StoreUsedPaths();
				TpsRapidFileManager.LastDirectoryPath = path;
				
				_programNotYetSaved = false;
				_bProgramSaved = true;
				OnProgramSaved();
			}			
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "SaveProgramForce", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "SaveProgramForce", se);
			}	
		}	                              

		/// <summary>
		/// Checks for "&lt;programName&gt;.pgf" inside the target folder. A CantOpenControlFile
		/// result from that check counts as "not there"; any other controller error is handed to
		/// ReThrowException. When the file exists, the name and path are kept in fields for the
		/// overwrite question's callback, because the message box returns before the user answers.
		/// </summary>
		private void SaveProgramTry(string programName, string path)
		{
			try
			{				
				using (FileSystem fs = new FileSystem())
				{
					string convRutin = programName;
					convRutin = string.Concat(convRutin, ".pgf");

					bool bFileExist = false;
					try
					{
						bFileExist = fs.FileInfoExist(path, convRutin);
					}
					catch(GeneralException ex)
					{
						ReturnCodeRobAPI retRob = (ReturnCodeRobAPI)ex.HResult;
						if(retRob == ReturnCodeRobAPI.CantOpenControlFile)
						{
							bFileExist = false;		
						}
						else
						{
							ExceptionHelp.ReThrowException(this, "SaveProgramTry", ex);
						}
					}

					if( bFileExist ) 
					{
						_newProgramName = programName;	
						_savePath = path;

	                    string msg = Resources.Manager.GetString("VIEWRCO_TXT_WARNSAVEPRG");
						string saveWarning = String.Format(msg, programName); 
						GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(SaveProgramWarning_MessageBoxEventHandler), saveWarning, Resources.Manager.GetString("VIEWRCO_TXT_ERRSAVEPRGCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OKCancel);
					}
					else
					{
						SaveProgramForce(programName, path);
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "SaveProgramTry", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "SaveProgramTry", se);
			}
		}

		/// <summary>
		/// OK saves to the stored name and path. Any other answer removes the pending ProgramSaved
		/// continuations so the abandoned create or load does not run later. If saving throws,
		/// mastership is released after the error is handled.
		/// </summary>
		private void SaveProgramWarning_MessageBoxEventHandler(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if(e.DialogResult == DialogResult.OK)
				{		
					SaveProgramForce(_newProgramName, _savePath);
				}
				else
				{
					ProgramSaved -= new EventHandler(TpsRapidProgramManager_ProgramSaved);
					ProgramSaved -= new EventHandler(TpsRapidProgramManager_ProgramSaved2);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "SaveProgramWarning_MessageBoxEventHandler", se);
				ReleaseMasterShip();
			}
		}

		/// <summary>
		/// Notifies only; it leaves mastership alone, because SaveProgramForce raises it before the
		/// save is attempted.
		/// </summary>
		protected virtual void OnProgramSaving()
		{
			try
			{	
				if (ProgramSaving != null)
				{
					ProgramSaving(this, EventArgs.Empty);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnProgramSaving", se);
			}
		}

		/// <summary>
		/// Like OnProgramLoaded, it releases mastership only when ProgramSaved has subscribers, and
		/// that release happens before the handlers run.
		/// </summary>
		protected virtual void OnProgramSaved()
		{
			try
			{
				if (ProgramSaved != null)
				{
					ReleaseMasterShip();
					ProgramSaved(this, EventArgs.Empty);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnProgramSaved", se);
			}
		}

		/// <summary>
		/// Wraps the dialog result in MessageBoxEventArgs with an empty button text, so
		/// ModuleChanged listeners see OK or Cancel but no button label.
		/// </summary>
		protected virtual void OnModuleChanged(DialogResult result)
		{
			try
			{
				if (ModuleChanged != null)
				{
					ReleaseMasterShip();
					ModuleChanged(this, new MessageBoxEventArgs(result, String.Empty));
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnModuleChanged", se);
			}
		}

		protected virtual void OnRoutineChanged()
		{
			try
			{
				if (RoutineChanged != null)
				{
					ReleaseMasterShip();
					RoutineChanged(this, EventArgs.Empty);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnRoutineChanged", se);
			}
		}


		public event EventHandler ProgramClosing;
		public event EventHandler ProgramClosed;

		//
		//------------------------------ CLOSE ---------------------------
		//

		public void CloseProgramTry()
		{        
			_closeDlg = false;
			try
			{
				if(!_programManagerTask.ProgramExist)
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRGUNABLE"), Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRGCAPTION"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
				}
				else
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(ProgramCloseMessageBoxEventHandler), string.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRGCONFIRM"), _programManagerTask.ProgramName), Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRGCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OKCancel);
				}
			}
			catch(GeneralException ex)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRGUNABLE"), Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "CloseProgramTry", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "CloseProgramTry", se);
			}
		}

		/// <summary>
		/// Closes on the calling thread without waiting for event routines, unlike the
		/// UnloadProgramManager path used when creating a program. The 500 ms sleep blocks the
		/// caller, which is the UI thread when it is reached from a message box. Controller errors
		/// become a message box and are traced, and ProgramClosed is not raised in that case.
		/// </summary>
		public void CloseProgramForce()
		{
			try
			{
				OnProgramClosing();

				_programManagerTask.UnloadProgram();
				Thread.Sleep(500); // give the task time to stop if it is running
				_programManagerTask.ProgramName = "";
				if(_controllerServer != null && _controllerServer.Task != null)
				{
					_controllerServer.UpdateProgramName();
				}

				OnProgramClosed();
			}
			catch(GeneralException ex)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRG"), Resources.Manager.GetString("VIEWRCO_TXT_ERRCLOSEPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "CloseProgramForce", ex);
			}
			catch(System.Exception se)
			{
                ExceptionHelp.GenerateException(this, "CloseProgramForce", se);
			}
		}

		/// <summary>
		/// Only OK closes the program; Cancel raises no event at all.
		/// </summary>
		private void ProgramCloseMessageBoxEventHandler(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if(e.DialogResult == DialogResult.OK)
				{		
					CloseProgramForce();
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "ProgramCloseMessageBoxEventHandler", se);
			}
		}

		protected virtual void OnProgramClosing()
		{
			try
			{	
				if (ProgramClosing != null)
				{
					ProgramClosing(this, EventArgs.Empty);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnProgramClosing", se);
			}
		}

		/// <summary>
		/// Releases mastership before notifying, and only when ProgramClosed has subscribers.
		/// </summary>
		protected virtual void OnProgramClosed()
		{
			try
			{
				if (ProgramClosed != null)
				{
					ReleaseMasterShip();
					ProgramClosed(this, EventArgs.Empty);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnProgramClosed", se);
			}
		}
		////////////////////////////////////////////
		/// Module
		////////////////////////////////////////////

		// needed by the command manager
		internal string GetLatestCreatedModuleName()
		{
			// Returns the module name from the last add-module dialog. TpsCtrlAddModule_Closed
			// records it whatever the dialog result was, so a cancelled dialog also updates it.
			string returnString = String.Empty;
			try
			{
				returnString = _latestCreatedModuleName;
			}
			catch (System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "GetLatestCreatedModule", se);
			}

			return returnString;
		}

		/// <summary>
		/// TpsCtrlAddModule does the actual creation against the task; this control only shows it
		/// and relays its result as ModuleChanged.
		/// </summary>
		public void AddNewModule()
		{
			try
			{
				TpsCtrlAddModule ctrl = new TpsCtrlAddModule();
				ctrl.Init(_programManagerTask);
				ctrl.Closed += new EventHandler(TpsCtrlAddModule_Closed);
				ctrl.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "AddNewModule", se);
			}	
		}

		/// <summary>
		/// Takes the name and result from the closing dialog, raises ModuleChanged with that
		/// result, and disposes the dialog in finally.
		/// </summary>
		private void TpsCtrlAddModule_Closed(object Sender, System.EventArgs e)
		{
			TpsCtrlAddModule ctrl = null;
			try
			{
				ctrl = (TpsCtrlAddModule)Sender;
				_latestCreatedModuleName = ctrl.ModuleName;
				OnModuleChanged(ctrl.DialogResult);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "TpsCtrlAddModule_Closed", se);
			}
			finally
			{
				if (ctrl != null) ctrl.Dispose();
				ctrl = null; 
			}		
		}

        /// <summary>
        /// Built once from localized names and cached in _filter. The entry order (modules, system
        /// modules, all files) matters because SaveModuleAs picks an entry by index.
        /// </summary>
        private string GetFileFilter()
        {
            if (_filter.Length == 0)
				_filter = string.Format ("{0} (*.mod)|*.mod|{1} (*.sys)|*.sys|{2} (*.*)|*.*",
                            Resources.Manager.GetString("COMMON_TXT_MODULES"),
                            Resources.Manager.GetString("COMMON_TXT_SYSMODULES"),
                            Resources.Manager.GetString("COMMON_TXT_ALLFILES"));
            return _filter;
        }

		/// <summary>
		/// The filter index last used is restored from user settings and saved again when the
		/// dialog closes. The start folder is the configured default module path if one is set,
		/// then the last module save location, then the home directory. A folder that no longer
		/// exists also falls back to the home directory.
		/// </summary>
		public void AddExistingModule()
		{
			try
			{
				_closeDlg = false;
				GTPUOpenFileDialog dlg = new GTPUOpenFileDialog();
				dlg.AddExtension = false;
				dlg.DefaultExt = ".mod";
				dlg.Filter = GetFileFilter();
				dlg.FilterIndex = _userSettings.LoadFileFilterIndex;

                string initialDirectory = string.Empty, useSaveModuleAsDefaultPath = string.Empty;

                if (TpsRapidFileManager.UseDefaultRapidModulePath(out useSaveModuleAsDefaultPath) &&
                    (useSaveModuleAsDefaultPath != String.Empty))
                {
                    initialDirectory = useSaveModuleAsDefaultPath;
                }

                if (initialDirectory == String.Empty)
                {
                    initialDirectory = TpsRapidFileManager.ModuleSaveLocation();
                    if (initialDirectory.Length == 0)
                        initialDirectory = TpsRapidFileManager.HomeDirectoryPath;
                }

				using (FileSystem fileSys = new FileSystem())
				{
					bool bDirExists = fileSys.DirectoryExists(initialDirectory);
					if(!bDirExists)
						initialDirectory = TpsRapidFileManager.HomeDirectoryPath;
				}
			
				dlg.InitialDirectory = initialDirectory;
				dlg.Closed += new EventHandler(AddExistingModule_FileDialog_EventHandler);
				dlg.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "AddExistingModule", se);
			}		
		}

		/// <summary>
		/// Loads only files ending in ".mod" or ".sys", compared in lower case, and appends them to
		/// the task. On success the module's folder is remembered and persisted. ModuleChanged is
		/// raised with the dialog's own result, so a cancelled dialog reports Cancel, but it is
		/// skipped when LoadModule throws.
		/// </summary>
		private void AddExistingModule_FileDialog_EventHandler(object sender, System.EventArgs e)
		{
			string path = string.Empty;

			GTPUFileDialog dlg = null; 
			try
			{
				dlg = sender as GTPUFileDialog;
				_userSettings.LoadFileFilterIndex = dlg.FilterIndex;
				if (dlg != null && dlg.DialogResult == DialogResult.OK)
				{
					path = dlg.FileName;
					string path2 = path.ToLower();
					// A wrong extension ends here with an error box; MessageBox_Closed then raises
					// ModuleChanged with Cancel.
					if(!path2.EndsWith(".mod") && !path2.EndsWith(".sys"))
					{
						GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOAD"), path), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOADCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
						return;
					}

					_programManagerTask.LoadModule(path, LoadMode.AddLast); 
					
					// Same split as the program paths: "A/B/Util.mod" stores "A/B/" as the folder.
					int indx = path.LastIndexOf('/') + 1;
					string savedPath = path.Substring(0, indx);
					TpsRapidFileManager.LastDirectoryPath = savedPath;
					TpsRapidFileManager.ModuleSavedAt(savedPath);
					TpsRapidFileManager.StoreUsedPaths();
				}
				OnModuleChanged(dlg.DialogResult);
			}
			catch(GeneralException ex)
			{
				// A parsing error passes DialogResult.OK as the box's State, so MessageBox_Closed
				// reports ModuleChanged with OK: the module was loaded despite the syntax errors.
				// A duplicate module name asks whether to replace it and carries the file path in
				// State. CantOpenPlatformFile shows nothing, and every other code gets the generic
				// load error.
				ReturnCodeRobAPI retValue = (ReturnCodeRobAPI)ex.HResult;
				if(retValue == ReturnCodeRobAPI.TBasicParsingError)
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_SYNTAXERRMOD"), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOADCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK, new object[1]{DialogResult.OK});
				}
				else if (retValue == ReturnCodeRobAPI.TPUSameFileName)
				{
					// Avoid unhandled exception. Show Replace dialog
					GTPUMessageBox.Show(
						_parent, 
						new MessageBoxEventHandler(OnReplaceExistingModuleAnswer),
						Resources.Manager.GetString("VIEWRCO_TXT_AMBNAMEMOD"),
						Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOADCAPTION"),
						MessageBoxIcon.Exclamation,
						MessageBoxButtons.YesNo,
						new object[1]{path});
				}
				else if (retValue != ReturnCodeRobAPI.CantOpenPlatformFile)
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOAD1"), path), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOAD1CAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				}
				ExceptionHelp.HandleException(this, "AddExistingModule_FileDialog_EventHandler", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "AddExistingModule_FileDialog_EventHandler", se);
			}
			finally
			{
				if (dlg != null) dlg.Dispose();
				dlg = null; 
			}		
		}

		/// <summary>
		/// Yes reloads the file from the path kept in State with ReplaceSilent, updates the
		/// remembered folder and reports ModuleChanged with OK. No raises nothing. Parse errors and
		/// other failures are reported the same way as in the first load attempt.
		/// </summary>
		private void OnReplaceExistingModuleAnswer(object sender, MessageBoxEventArgs e)
		{
			string modulePath = String.Empty;
			try
			{
				if(e.DialogResult == DialogResult.Yes)
				{			
					modulePath = (string)e.State; // getpath
					_programManagerTask.LoadModule(modulePath, LoadMode.ReplaceSilent);					
					
					int indx = modulePath.LastIndexOf('/') + 1;
					string savedPath = modulePath.Substring(0, indx);
					TpsRapidFileManager.LastDirectoryPath = savedPath;
					TpsRapidFileManager.ModuleSavedAt(savedPath);
					TpsRapidFileManager.StoreUsedPaths();
					OnModuleChanged(DialogResult.OK);
				}
			}
			catch(GeneralException ex)
			{
				ReturnCodeRobAPI retValue = (ReturnCodeRobAPI)ex.HResult;
				if(retValue == ReturnCodeRobAPI.TBasicParsingError)
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_SYNTAXERRMOD"), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOADCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK, new object[1]{DialogResult.OK});
				}
				else
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOAD1"), modulePath), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODLOAD1CAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				}
				ExceptionHelp.HandleException(this, "OnReplaceExistingModuleAnswer", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnReplaceExistingModuleAnswer", se);
			}
		}

		/// <summary>
		/// Reuses NewProgramAlphaPad_Closing, so a new program name must pass the same CheckName
		/// rules as a name for a new program. The pad opens with the current name.
		/// </summary>
		public void RenameProgram()
		{
			try
			{
				_closeDlg = false;
				AlphaPad ap = new AlphaPad();
				ap.Text = Resources.Manager.GetString("COMMON_TXT_FDLGRENAMEPROGRAM");
				ap.SelectedText = _programManagerTask.ProgramName;
				ap.Closing += new CancelEventHandler(NewProgramAlphaPad_Closing);
				ap.Closed += new EventHandler(RenameProgram_AlphaPad_Closed);
				ap.ShowMe(_parent);
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "RenameProgram", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "RenameProgram", se);
			}
		}

		/// <summary>
		/// On OK it renames the task and the controller server's copy of the name, then raises
		/// ProgramLoaded so listeners refresh. Any failure shows the rename error with the
		/// attempted name. The pad is always disposed.
		/// </summary>
		private void RenameProgram_AlphaPad_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			string programName = string.Empty;
			try
			{
				ap = (AlphaPad)sender;
				if(ap.DialogResult == DialogResult.OK)
				{
					programName = ap.SelectedText.Trim();
					_programManagerTask.ProgramName = programName;
					if(_controllerServer != null && _controllerServer.Task != null)
					{
						_controllerServer.UpdateProgramName();
					}
					OnProgramLoaded();
				}
			}
			catch(System.Exception se)
			{
				string msg = Resources.Manager.GetString("VIEWRCO_TXT_ERRRENAMEPRG");
				string msg2 = String.Format(msg, programName);
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), msg2, Resources.Manager.GetString("VIEWRCO_TXT_ERRRENPRGCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "RenameProgram_AlphaPad_Closed", se);
			}
			finally
			{
				if(ap != null) ap.Dispose();
				ap = null;
			}		
		}

		///////------------------------------------------------------------
		///////
		///////  MODULE specific stuff
		///////
		///////------------------------------------------------------------
		public void SaveModule(ModuleInfo moduleInfo)
		{
			// Always goes through Save As. If preparing the dialog throws, an error box is shown
			// and ModuleChanged reports Cancel.
			try
			{
				_moduleInfo = moduleInfo;
				SaveModuleAs(_moduleInfo);
			}
			catch(System.Exception se)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODSAVE"), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODSAVECAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				OnModuleChanged(DialogResult.Cancel);
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "SaveModule", se);
			}		
		}

		/// <summary>
		/// The module and its default extension are stored in fields because the dialog's callback
		/// and the overwrite question that may follow both need them later. System modules get
		/// ".sys" and filter index 2; other modules get ".mod" and index 0. The start folder is the
		/// configured default module path, then the last module save location, then the
		/// controller's default module path.
		/// </summary>
		public void SaveModuleAs(ModuleInfo moduleInfo)
		{
			try
			{
				_closeDlg = false;
				_moduleInfo = moduleInfo;
				_defaultModuleExtension = ".mod";

				int defaultModuleIndex = 0;
				if (_moduleInfo.Type == ModuleType.SysMod)
				{
					_defaultModuleExtension = ".sys";
					defaultModuleIndex = 2;
				}
					
				string path = string.Empty, useSaveModuleAsDefaultPath = string.Empty;

				if (TpsRapidFileManager.UseDefaultRapidModulePath(out useSaveModuleAsDefaultPath) &&
					(useSaveModuleAsDefaultPath != String.Empty))
				{
					path = useSaveModuleAsDefaultPath;
				}

				if ( path == String.Empty)
				{
					path = TpsRapidFileManager.ModuleSaveLocation();
					if (path.Length == 0)
						path = TpsRapidFileManager.DefaultModulePath(_controler);
				}

				GTPUSaveFileDialog dlg = new GTPUSaveFileDialog();
				dlg.OverwritePrompt = false;
				dlg.AddExtension = true;
				dlg.DefaultExt = _defaultModuleExtension;
				dlg.Filter = GetFileFilter();
				dlg.FilterIndex = defaultModuleIndex;
				dlg.InitialDirectory = path;
				dlg.FileName = _moduleInfo.Name;
				dlg.Closed += new EventHandler(ModuleSaveAs_FileDialog_EventHandler);
				dlg.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODSAVEAS"), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODSAVEASCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				OnModuleChanged(DialogResult.Cancel);
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "SaveModuleAs", se);
			}		
		}

		/// <summary>
		/// Splits the chosen name into the _fullName, _path and _fileName fields, which
		/// SaveModuleForce reads, possibly later from the overwrite question. Example:
		/// "A/B/Util.mod" gives _path "A/B/" and _fileName "Util.mod".
		/// </summary>
		private void ModuleSaveAs_FileDialog_EventHandler(object sender, System.EventArgs e)
		{
			GTPUFileDialog dlg = null; 

			try
			{
				_fullName = string.Empty;
				_path = string.Empty;
				_fileName = string.Empty; 

				dlg = sender as GTPUFileDialog;
				if (dlg != null && dlg.DialogResult == DialogResult.OK)
				{
					_fullName = dlg.FileName;
					int indx = _fullName.LastIndexOf('/') + 1; // .NET6
					_path = _fullName.Substring(0, indx); 
					_fileName = _fullName.Substring(indx, _fullName.Length - _path.Length); 

					// validate the filename is it ends with .mod
					if(!_fileName.ToLower().EndsWith(_defaultModuleExtension))
					{
						string msg = Resources.Manager.GetString("VIEWRCO_TXT_ERRMODVALID");
						string msg2 = String.Format(msg, _fullName);
						GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), msg2, Resources.Manager.GetString("VIEWRCO_TXT_ERRMODVALIDCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
						return;
					}
		
					using (FileSystem fileSys = new FileSystem())
					{
						// An existing file triggers an OK/Cancel question built from localized
						// button texts; only an OK result reaches SaveModuleForce.
						if(fileSys.FileExists(_fullName))
						{
	                        string[] buttonTexts = { Resources.Manager.GetString("COMMON_TXT_OK"), Resources.Manager.GetString("COMMON_TXT_CANCEL")};
							
							string msg = Resources.Manager.GetString("VIEWRCO_TXT_WARNSAVEMOD");
							string saveWarning = String.Format(msg, _fileName); 
							GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(SaveModuleWarning_MessageBoxEvent), saveWarning, Resources.Manager.GetString("VIEWRCO_TXT_ERRMODSAVECAPTION"), MessageBoxIcon.Exclamation, buttonTexts);
						}
						else
						{
							SaveModuleForce();		
						}
					}
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "ModuleSaveAs_FileDialog_EventHandler", se);
			}
			finally
			{
				if (dlg != null) dlg.Dispose();
				dlg = null; 
			}
		}

		private void SaveModuleWarning_MessageBoxEvent(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if( e.DialogResult == DialogResult.OK )
				{
					SaveModuleForce();
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "SaveModuleWarning_MessageBoxEvent", se);
			}
		}

		/// <summary>
		/// Collapses every run of slashes and backslashes into one '/', so "A\\B//" becomes "A/B/"
		/// before the controller receives it. On success the folder is remembered and ModuleChanged
		/// reports OK. On failure an error box is shown, and closing it through MessageBox_Closed
		/// reports ModuleChanged with Cancel.
		/// </summary>
		private void SaveModuleForce()
		{
			try
			{
				Regex regex = new Regex(@"[\\/]+");
				_path = regex.Replace(_path, "/");
				_programManagerTask.SaveModule(_moduleInfo, _path, _fileName);
				TpsRapidFileManager.ModuleSavedAt(_path);
				TpsRapidFileManager.StoreUsedPaths();
				OnModuleChanged(DialogResult.OK);
			}
			catch(System.Exception se)
			{
				string msg = Resources.Manager.GetString("VIEWRCO_TXT_ERRMODUNABLE");
                string msg2 = String.Format(msg, _fullName);
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), msg2, Resources.Manager.GetString("VIEWRCO_TXT_ERRMODUNABLECAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "SaveModuleForce", se);
			}
		}

		/// <summary>
		/// TpsCtrlChangeModDeclaration applies the change itself; its close result is forwarded as
		/// ModuleChanged and the control is disposed.
		/// </summary>
		public void ChangeModuleDeclaration(ModuleInfo moduleInfo)
		{
			try
			{
				TpsCtrlChangeModDeclaration ctrl = new TpsCtrlChangeModDeclaration(moduleInfo);
				ctrl.Init(_programManagerTask);
				ctrl.Closed += new EventHandler(TpsCtrlChangeModDeclaration_Closed);
				ctrl.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "ChangeModuleDeclaration", se);
			}	
		}

		private void TpsCtrlChangeModDeclaration_Closed(object sender, System.EventArgs e)
		{
			TpsCtrlChangeModDeclaration ctrl = null;
			try
			{
				ctrl = (TpsCtrlChangeModDeclaration)sender;
				OnModuleChanged(ctrl.DialogResult);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "TpsCtrlChangeModDeclaration_Closed", se);
			}
			finally
			{
				if (ctrl != null) ctrl.Dispose();
				ctrl = null; 
			}	
		}

		/// <summary>
		/// A null module does nothing. Otherwise the module travels in the message box's State to
		/// RemoveModuleMessageBoxEventHandler.
		/// </summary>
		public void RemoveModule(ModuleInfo moduleInfo)
		{
			try
			{
				if(moduleInfo != null)
				{
					// Ask for remove

					GTPUMessageBox.Show(
						_parent, 
						new MessageBoxEventHandler(RemoveModuleMessageBoxEventHandler),
						string.Format(Resources.Manager.GetString("VIEWRCO_TXT_WARNINGREMOVEMODULE"), moduleInfo.Name), 
						Resources.Manager.GetString("VIEWRCO_TXT_ERRREMOVEMODCAPTION"), 
						MessageBoxIcon.Warning, 
						MessageBoxButtons.OKCancel,
						new object[1]{moduleInfo});
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "RemoveModule", se);
			}		
		}

		/// <summary>
		/// Deletes the module only on OK and when State really holds a ModuleInfo. ModuleChanged is
		/// raised with the box's result in both cases, so listeners also hear about a cancel. A
		/// failed delete shows an error box, whose MessageBox_Closed reports ModuleChanged once
		/// more, with Cancel.
		/// </summary>
		private void RemoveModuleMessageBoxEventHandler(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if( e.DialogResult == DialogResult.OK )
				{
					ModuleInfo moduleInfo = e.State as ModuleInfo;
					if(moduleInfo != null) 
					{
						_closeDlg = false;
						_programManagerTask.DeleteModule(moduleInfo);
					}
				}
				OnModuleChanged(e.DialogResult);
			}
			catch(System.Exception se)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODDEL"), Resources.Manager.GetString("VIEWRCO_TXT_ERRMODDELCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "RemoveModuleMessageBoxEventHandler", se);
			}
		}

		////////////////////////////////////////////
		/// Routine
		////////////////////////////////////////////
		public void AddNewRoutine(ControllerServer cServer)
		{
			// The dialog gets the current task, module and routine as its active scope, so its
			// defaults follow the caller's selection.
			try
			{
				TpsCtrlAddRoutine ctrl = new TpsCtrlAddRoutine();
				ctrl.Init(cServer.Module);
				ctrl.Closed += new EventHandler(TpsCtrlAddRoutine_Closed);
                ctrl.ActiveRapidScope(cServer.Task, cServer.Module.Info, cServer.RoutineInfo);

				ctrl.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "AddNewRoutine", se);
			}	
		}

		/// <summary>
		/// Shared Closed handler for the add, change, copy and move routine dialogs, all treated as
		/// TpsCtrlRoutineDeclaration. The routine name is recorded before the result is checked, so
		/// a cancelled dialog also updates it. Only OK raises RoutineChanged, after a change dialog
		/// that picked another module has moved the routine. The dialog is always disposed.
		/// </summary>
		internal void TpsCtrlAddRoutine_Closed(object sender, System.EventArgs e)
		{
			TpsCtrlRoutineDeclaration ctrl = null;
			try
			{
				ctrl = (TpsCtrlRoutineDeclaration)sender;
				_latestCreatedRoutineName = ctrl.RoutineName;
                if (ctrl.DialogResult == DialogResult.OK)
                {
                    if (sender is TpsCtrlChangeDeclaration)  // If we moved a routine - move it here explicitly
                    {
                        TpsCtrlChangeDeclaration decl = (TpsCtrlChangeDeclaration)sender;
                        ChangeRoutineScope(decl);
                    }
                    OnRoutineChanged();
                }
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "TpsCtrlAddRoutine_Closed", se);
			}
			finally
			{
				if (ctrl != null) ctrl.Dispose();
				ctrl = null; 
			}	
		}

		// needed by the command manager
		internal string GetLatestCreatedRoutineName()
		{
			string returnString = String.Empty;
			try
			{
				returnString = _latestCreatedRoutineName;
			}
			catch (System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "GetLatestCreatedRoutineName", se);
			}

			return returnString;
		}

		/// <summary>
		/// Errors while preparing the dialog undo the Closed subscription and dispose the control,
		/// so the shared Closed handler cannot run for a dialog that was never shown.
		/// </summary>
		public void ChangeRoutine(RoutineInfo selectedRoutineInfo, ControllerServer cServer)
		{
			TpsCtrlChangeDeclaration ctrl = null;
			try
			{
				ctrl = new TpsCtrlChangeDeclaration();
				ctrl.Init(selectedRoutineInfo, cServer.Module);
				ctrl.Closed += new EventHandler(TpsCtrlAddRoutine_Closed);
				ctrl.ActiveRapidScope(cServer.Task, cServer.Module.Info, cServer.RoutineInfo);
				
				ctrl.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				if (ctrl != null) 
				{ 
					ctrl.Closed -= new EventHandler(TpsCtrlAddRoutine_Closed);
					ctrl.Dispose(); 
					ctrl = null;
				}
				ExceptionHelp.GenerateException(this, "ChangeRoutine", se);
			}	
		}

        /// <summary>
        /// Runs only when the change dialog named a module other than the current one. It builds a
        /// move dialog that is never shown, presets the routine and target module, and calls
        /// ActItem as if the user had pressed OK. _latestCreatedRoutineName is then cleared, so the
        /// name taken from the change dialog is not used.
        /// </summary>
        private void ChangeRoutineScope(TpsCtrlChangeDeclaration changeDecl)
        {
            try
            {
                if (changeDecl.SelectedModuleName != _controllerServer.Module.Name)
                {
                    using(TpsCtrlMoveRoutine moveDecl = new TpsCtrlMoveRoutine())
                    {
                        RoutineInfo scopedRoutineInfo = new RoutineInfo(changeDecl.RoutineName, _controllerServer.Module.Info);
                        moveDecl.Init(scopedRoutineInfo, _controllerServer.Module);           // use this routine as default routine for the dialog
                        moveDecl.ActiveRapidScope(_controllerServer.Task, _controllerServer.Module.Info, _controllerServer.RoutineInfo);
                        moveDecl.SelectedModuleName = changeDecl.SelectedModuleName; // use this module as default in the items list
                        moveDecl.ActItem(this, new System.EventArgs());                        // call OK and move routine
                        _latestCreatedRoutineName = String.Empty;
                    }
                }
            }
            catch (System.Exception se)
            {
                ExceptionHelp.GenerateException(this, "ChangeRoutineScope", se);
            }
        }

		/// <summary>
		/// Same wiring as ChangeRoutine but for copying; the result arrives through the shared
		/// TpsCtrlAddRoutine_Closed.
		/// </summary>
		public void CopyRoutine(RoutineInfo selectedRoutineInfo, ControllerServer cServer)
		{
			try
			{
				TpsCtrlCopyRoutine ctrl = new TpsCtrlCopyRoutine();
				ctrl.Init(selectedRoutineInfo, cServer.Module);
				ctrl.Closed += new EventHandler(TpsCtrlAddRoutine_Closed);
				ctrl.ActiveRapidScope(cServer.Task, cServer.Module.Info, cServer.RoutineInfo);

				ctrl.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "CopyRoutine", se);
			}	
		}

		/// <summary>
		/// Before the dialog is shown, the module the routine comes from is removed from the target
		/// list, but only when the list has more than one entry, and the first remaining entry is
		/// selected. With a single entry the list is left as it is.
		/// </summary>
		public void MoveRoutine(RoutineInfo selectedRoutineInfo, ControllerServer cServer)
		{
			try
			{
				TpsCtrlMoveRoutine ctrl = new TpsCtrlMoveRoutine();
				ctrl.Init(selectedRoutineInfo, cServer.Module);
				ctrl.Closed += new EventHandler(TpsCtrlAddRoutine_Closed);
				ctrl.ActiveRapidScope(cServer.Task, cServer.Module.Info, cServer.RoutineInfo);
                
                DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox module = ctrl.ModuleComboBox;
                // remove the source module from the list of target modules
                if(module.Items.Count > 1)
                {
                    for (int i=0; i < module.Items.Count; i++)
                    {
                        if (module.Items[i].ToString().Equals(cServer.Module.Name))
                        {
                            module.Items.RemoveAt(i);
                            module.SelectedIndex = 0;
                        }
                    }
                }
                ctrl.ShowMe(_parent);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "CopyRoutine", se);
			}	
		}


		/// <summary>
		/// The routine and its module travel together in the message box's State as
		/// RoutineExpansionData.
		/// </summary>
		public void RemoveRoutine(RoutineInfo selectedRoutineInfo, ControllerServer cServer)
		{
			try
			{
				RoutineExpansionData routineExpansionData = new RoutineExpansionData(selectedRoutineInfo, cServer.Module);
			
				// Ask for remove
				GTPUMessageBox.Show(
					_parent, 
					new MessageBoxEventHandler(RemoveRoutineMessageBoxEventHandler),
					String.Format(Resources.Manager.GetString("VIEWRCO_TXT_WARNINGREMOVEROUTINE"), selectedRoutineInfo.Name), 
					Resources.Manager.GetString("VIEWRCO_TXT_ERRREMOVEROUTCAPTION"), 
					MessageBoxIcon.Warning, 
					MessageBoxButtons.OKCancel,
					new object[1]{routineExpansionData});
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "RemoveRoutine", se);
			}		
		}

		/// <summary>
		/// Removes only on OK with valid State; Cancel raises no event.
		/// </summary>
		private void RemoveRoutineMessageBoxEventHandler(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if( e.DialogResult == DialogResult.OK )
				{
					RoutineExpansionData routineExpansionData = e.State as RoutineExpansionData;
					if(routineExpansionData != null) 
					{
						RemoveRoutineForce(routineExpansionData);
					}
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "RemoveRoutineMessageBoxEventHandler", se);
			}
		}

		/// <summary>
		/// Removal is first tried without forcing. When the controller answers EventRoutineExist,
		/// the user is asked again and MessageBoxEventHandlerC004900B repeats the removal with
		/// force. Any other controller error shows a removal error naming the routine.
		/// </summary>
		private void RemoveRoutineForce(RoutineExpansionData routineExpansionData)
		{
			try
			{
				RemoveRoutineEx(routineExpansionData, false);
				OnRoutineChanged();
			}
			catch(GeneralException ex)
			{
				ReturnCodeRobAPI retValue = (ReturnCodeRobAPI)ex.HResult;
				// Event routine exist, warning dialog
				if(retValue == ReturnCodeRobAPI.EventRoutineExist)
				{
					GTPUMessageBox.Show(
						_parent, 
						new MessageBoxEventHandler(MessageBoxEventHandlerC004900B),
						Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), 
						Resources.Manager.GetString("VIEWRCO_TXT_ERRREMOVEROUTCAPTION"), 
						MessageBoxIcon.Question, 
						MessageBoxButtons.OKCancel,
						new object[1]{routineExpansionData});
				}
				// Internal error
				else
				{
					GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRREMOVEROUTNAME"), routineExpansionData.RoutineInfo.Name), Resources.Manager.GetString("VIEWRCO_TXT_ERRREMOVEROUTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				}
				ExceptionHelp.HandleException(this, "RemoveRoutineForce", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "RemoveRoutineForce", se);
			}
		}
		
		/// <summary>
		/// Deletes the routine's text from its module by replacing the span with an empty string.
		/// The column values 1 and -1 make the span cover the first and last row completely.
		/// Without force, the controller may reject the edit with EventRoutineExist. Controller
		/// errors go to ExceptionHelp.ReThrowException, and RemoveRoutineForce catches
		/// GeneralException and reads its HResult.
		/// </summary>
		private void RemoveRoutineEx(RoutineExpansionData routineExpansionData, bool force)
		{
			try
			{
				using (Routine routine = new Routine(routineExpansionData.RoutineInfo, routineExpansionData.Module))
				{
					// remove the whole rows of the routine to make sure we do not
					// leave an empty row or something in the source after deleting the routine
					TextPos removeTextPos = new TextPos(routine.TextPos.StartRow, 1, routine.TextPos.EndRow, -1);
					if (force)
					{
						routineExpansionData.Module.SetText(removeTextPos, String.Empty, ReplaceMode.Insert, QueryMode.NoQueryRoutineChanged); // NoQueryRoutineChanged gives the
																																			// same result as Yes_QueryEventRoutineChanged
					}
					else
					{
						routineExpansionData.Module.SetText(removeTextPos, String.Empty, ReplaceMode.Insert);						
					}

				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "RemoveRoutineEx", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "RemoveRoutineEx", se);
			}
		}
		/// <summary>
		/// A null routine does nothing. A routine in an encoded, no-step-in, no-view, read-only or
		/// view-only module is refused with an info box. Otherwise the routine is kept in the pad's
		/// Tag so the Closing and Closed handlers can reach it.
		/// </summary>
		public void RenameRoutine(RoutineInfo ri)
		{
			try
			{
				if(ri != null)
				{
					if (!ri.ModuleInfo.IsEncoded && !ri.ModuleInfo.IsNoStepIn && !ri.ModuleInfo.IsNoView && !ri.ModuleInfo.IsReadOnly && !ri.ModuleInfo.IsViewOnly)
					{
						_closeDlg = false;
						AlphaPad ap = new AlphaPad();
						ap.Tag = ri;
						ap.Text = String.Format("{0} - '{1}'", Resources.Manager.GetString("VIEWRCO_TXT_RENAMEROUTCAPT"), ri.Name);  
						ap.SelectedText = ri.Name;
						ap.Closing += new CancelEventHandler(RenameRoutine_Alphapad_Closing);
						ap.Closed += new EventHandler(RenameRoutine_Alphapad_Closed);
						ap.ShowMe(_parent);
					}
					else
					{
						GTPUMessageBox.Show(_parent, null, Resources.Manager.GetString("VIEWRCO_TXT_RENAMEROUTMODPROT"), Resources.Manager.GetString("VIEWRCO_TXT_RENAMEROUTCAPT"), MessageBoxIcon.Information, MessageBoxButtons.OK);
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "RenameRoutine", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "RenameRoutine", se);
			}
		}

		/// <summary>
		/// An unchanged name always passes. A changed name is refused when any symbol with exactly
		/// that name exists in the task, or when the identifier checker does not return OK. For an
		/// empty name the general invalid-name text is used, and a too-long name adds an extra
		/// explanation. Unlike program names, this text is not trimmed.
		/// </summary>
		private void RenameRoutine_Alphapad_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				AlphaPad ap = sender as AlphaPad;
				if (ap != null && ap.DialogResult == DialogResult.OK)
				{
					RoutineInfo ri = ap.Tag as RoutineInfo;
					string oldName = String.Empty;
					string withnewName = ap.SelectedText;
					if(ri != null)
					{
						oldName = ri.Name;				
					}
					if(oldName != withnewName)
					{
						if(CheckRoutineExist(ri.ModuleInfo.TaskInfo, withnewName))
						{
							GTPUMessageBox.Show(ap, null, String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRNAMEALREADYEXIST"), withnewName), Resources.Manager.GetString("VIEWRCO_TXT_RENAMEROUTCAPT"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
							e.Cancel = true;
						}
						else if (DRAVEVIO.Robotics.Dcl.Rapid.Rapid.IsValidIdentifier(withnewName) != ValidIdentifierResult.OK)
						{
							string infoStr = Resources.Manager.GetString("VIEWRCO_TXT_DEFAULTINVALIDROUTNAME");
							if (withnewName != String.Empty)
							{
								infoStr = String.Format(Resources.Manager.GetString("VIEWRCO_TXT_INVALIDROUTNAME"), withnewName);
							}
							string exceptionStr = String.Empty;
							if (DRAVEVIO.Robotics.Dcl.Rapid.Rapid.IsValidIdentifier(withnewName) == ValidIdentifierResult.TooLong)
							{
								exceptionStr = Resources.Manager.GetString("VIEWRCO_TXT_ERRROUTNAME_TOOLONG");
							}
							GTPUMessageBox.Show(ap, null, infoStr+"\n\n"+exceptionStr, Resources.Manager.GetString("VIEWRCO_TXT_RENAMEROUTCAPT"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
							e.Cancel = true;
						}
					}
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "RenameRoutine_Alphapad_Closing", se);					
			}
		}

		/// <summary>
		/// Writes the new name only on OK and only when it differs from the current one; the pad is
		/// always disposed.
		/// </summary>
		private void RenameRoutine_Alphapad_Closed(object sender, EventArgs e)
		{
			AlphaPad ap = null;
			try
			{
				ap = sender as AlphaPad;
				if (ap != null && ap.DialogResult == DialogResult.OK)
				{
					RoutineInfo ri = ap.Tag as RoutineInfo;
					string newName = ap.SelectedText;
					if(ri != null && ri.Name != ap.SelectedText)
					{
						RenameRoutineData rrd = GetRenameRoutineData(ri, newName, false);
						WriteNewRoutineName(rrd);
					}
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "RenameRoutine_Alphapad_Closed", se);					
			}
			finally
			{
				if(ap != null) ap.Dispose();
				ap = null;
			}		
		}

		/// <summary>
		/// Returns only the text span of the routine's name (PROC, FUNC or TRAP); null for other declarations.
		/// </summary>
		private RenameRoutineData GetRenameRoutineData(RoutineInfo ri, string name, bool bForce)
		{
			try
			{
				using (Module module = new Module(ri.ModuleInfo))
				{
					using (Routine routine = new Routine(ri, module))
					{
						ObjectChildrenBase objChild = module.GetObjectChildren(routine.TextPos);
						TextPos txtPos = TextPos.Empty;
						switch (objChild.Type)
						{
							case ObjectType.ProcDecl:
								txtPos = ((ObjectChildrenProcDecl)objChild).GetName();
								break;
							case ObjectType.FuncImplementation:
							case ObjectType.FuncDecl:
							case ObjectType.TrapDecl:
								txtPos = ((ObjectChildren)objChild).GetName();
								break;
							default:
								txtPos = TextPos.Empty;
								break;
						}

						if (txtPos != TextPos.Empty)
						{
							QueryMode qm = QueryMode.QueryRoutineChanged;
							if (bForce) qm = QueryMode.NoQueryRoutineChanged;
							TextInfo ti = new TextInfo(name, txtPos);
							return new RenameRoutineData(ti, ri, qm);
						}
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "GetRenameRoutineData", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "GetRenameRoutineData", se);
			}
			return null;
		}

		/// <summary>
		/// Replaces the routine's name span in its module. On success it records the new name and
		/// raises RoutineChanged. EventRoutineExist leads to an OK/Cancel question that carries the
		/// same RenameRoutineData in State. Any other controller error is shown and traced. A null
		/// argument throws before the try, so it reaches the caller's handler instead of these
		/// catches.
		/// </summary>
		private void WriteNewRoutineName(RenameRoutineData rrd)
		{
			if (rrd == null)
			{
				throw new ArgumentNullException(" RenameRoutineData may not be null! ");
			}

			try
			{
				using (Module module = new Module(rrd.routineInfo.ModuleInfo))
				{
					module.SetText(rrd.textInfo, ReplaceMode.Insert, rrd.queryMode);
				}
				_latestCreatedRoutineName = rrd.textInfo.Text; // keep the renamed routine selected
				OnRoutineChanged();
			}
			catch(GeneralException ex)
			{
				if (ex.HResult == (int)ReturnCodeRobAPI.EventRoutineExist)
				{
					GTPUMessageBox.Show(
						_parent, 
						new MessageBoxEventHandler(OnRenameRoutExecConflictAnswer),
						Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), 
						Resources.Manager.GetString("VIEWRCO_TXT_RENAMEROUTCAPT"), 
						MessageBoxIcon.Question, 
						MessageBoxButtons.OKCancel,
						false,
						new object[1] {rrd});
				}
				else
				{
					GTPUMessageBox.Show(_parent, null, String.Format(Resources.Manager.GetString("VIEWRCO_TXT_UNABLERENAMEROUT"), rrd.routineInfo.Name), Resources.Manager.GetString("VIEWRCO_TXT_RENAMEROUTCAPT"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
					ExceptionHelp.TraceHandledSystemExceptions(this, "WriteNewRoutineName", ex);
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "WriteNewRoutineName", se);
			}
		}

		/// <summary>
		/// On OK it switches the stored data to NoQueryRoutineChanged and writes again, so the
		/// controller no longer asks about the event-routine conflict. State of another type is
		/// only traced.
		/// </summary>
		private void OnRenameRoutExecConflictAnswer(object sender, DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs me)
		{
			try
			{
				if(me.DialogResult == DialogResult.OK)
				{			
					RenameRoutineData rrd = me.State as RenameRoutineData; 
					if (rrd != null)
					{
						rrd.queryMode = QueryMode.NoQueryRoutineChanged;
						WriteNewRoutineName(rrd);
					}
					else
					{
						ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnRenameRoutExecConflictAnswer", new System.ArgumentException(" MessageBoxEventArgs.State is not of type RenameRoutineData! "));
					}
				}
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "OnRenameRoutExecConflictAnswer", se);
			}
		}

				
		/// <summary>
		/// Searches the whole task, from position 0,0 to -1,-1, for complete symbols matching the
		/// name, then keeps only exact, case-sensitive name matches. Any symbol kind counts, not
		/// only routines. A task created here just for the search is disposed in finally; one
		/// obtained from GetTaskReference is left alone.
		/// </summary>
		private bool CheckRoutineExist(TaskInfo ti, string routName)
		{
			bool bRetValue = false;
			bool bRapObjref = false;
			Task task = null;
			try
			{
				task = DRAVEVIO.Robotics.Dcl.Rapid.Rapid.GetTaskReference(ti.Name);
				if(task == null)
				{	// else create a new one
					task = new Task(ti);
					bRapObjref = true;
				}

				if(task != null)
				{
					// The routine name is used as the search expression and the result list is
					// checked again, because the regular-expression search may return symbols
					// whose names differ from routName.
					SymbolInfo[] siArrFilter = task.SearchSymbolsByRegularExpression(new TextPos(0, 0, -1, -1), routName, SymbolSearchMethod.CompleteSymbol , "", true);
					if(siArrFilter.Length > 0)
					{
						foreach(SymbolInfo s in siArrFilter)
						{
							if(s.Name == routName)
							{
								bRetValue = true;
								break;
							}
						}
					}
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "CheckRoutineExist", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "CheckRoutineExist", se);
			}
			finally
			{
				if(bRapObjref && task != null)
				{
					task.Dispose();
					task = null;
				}
			}
			return bRetValue;
		}

		/// <summary>
		/// Common close handler for the error and info boxes. It raises ProgramLoaded and then
		/// ModuleChanged, using the DialogResult carried in State when there is one and Cancel
		/// otherwise, so a flow that ended in an error still ends for its listeners.
		/// </summary>
		private void MessageBox_Closed(object sender, DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs e)
		{
			try
			{
				OnProgramLoaded();
				DialogResult dr = DialogResult.Cancel;
				if(e.State is DialogResult)
				{
					dr = (DialogResult)e.State;
				}
				OnModuleChanged(dr);			
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "MessageBox_Closed", se);
			}
		}

		/// <summary>
		/// Runs after the user confirmed losing the event-routine link. On OK it removes the
		/// routine with force and raises RoutineChanged. A controller error here shows the removal
		/// error with the routine's name.
		/// </summary>
		protected void MessageBoxEventHandlerC004900B(object sender, DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs MessageBoxEventArgs)
		{
			RoutineExpansionData routineExpansionData = null;
			try
			{
				if(MessageBoxEventArgs.DialogResult == DialogResult.OK)
				{
					routineExpansionData = MessageBoxEventArgs.State as RoutineExpansionData;
					if(routineExpansionData != null) 
					{
						RemoveRoutineEx(routineExpansionData, true);
						OnRoutineChanged();
					}
				}
			}
			catch(GeneralException ex)
			{
				GTPUMessageBox.Show(_parent, new MessageBoxEventHandler(MessageBox_Closed), String.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRREMOVEROUTNAME"), routineExpansionData.RoutineInfo.Name), Resources.Manager.GetString("VIEWRCO_TXT_ERRREMOVEROUTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "MessageBoxEventHandlerC004900B", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "MessageBoxEventHandlerC004900B", se);
			}
		}

		/// <summary>
		/// Cancelling the program-load progress dialog ends the flow for listeners with
		/// ProgramLoaded.
		/// </summary>
		private void _progressDialog_OperationCanceled(object sender, System.EventArgs e)
		{
			try
			{
				OnProgramLoaded();
			}
			catch(System.Exception se)
			{
				ExceptionHelp.HandleException(this, "_progressDialog_OperationCanceled", se);
			}
		}

		/// <summary>
		/// Releases only mastership taken in the constructor and clears the flag, so any number of
		/// calls gives it back at most once. The RequestMaster and ReleaseMaster pair in
		/// SaveProgramForce is separate and is not tracked here.
		/// </summary>
		private void ReleaseMasterShip()
		{
			try
			{
				if(_gotMasterShip)
				{
					_controler.ReleaseMaster(MastershipResource.rap);
					_gotMasterShip = false;
				}
			}
			catch(GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this, "ReleaseMasterShip", ex);
			}
			catch(System.Exception se)
			{
				ExceptionHelp.GenerateException(this, "ReleaseMasterShip", se);
			}
		}


#endregion
#region private

		private System.Windows.Forms.Control _parent;
		private TpsCtrlProgressDialog _progressDialog;
		private EventHandler _programLoadingFinished;
		private Task _programManagerTask;
		/// <summary>
		/// Holds the name from the new-program pad until DoCreateProgramForce runs. SaveProgramTry
		/// also uses it to keep the program name across the overwrite question.
		/// </summary>
		private string _newProgramName;
		/// <summary>
		/// Target folder waiting for the answer to the overwrite question in SaveProgramTry.
		/// </summary>
		private string _savePath;
		/// <summary>
		/// Full path, folder and file name of the module being saved, kept between
		/// ModuleSaveAs_FileDialog_EventHandler and SaveModuleForce.
		/// </summary>
		private string _fullName;
		private string _path;
		private string _fileName;
		/// <summary>
		/// Either ".mod" or ".sys", set by SaveModuleAs and checked against the chosen file name.
		/// </summary>
		private string _defaultModuleExtension;
		private ModuleInfo _moduleInfo;
		private Controller _controler;
		private ControllerServer _controllerServer;
		/// <summary>
		/// True only while mastership taken in the constructor is still held.
		/// </summary>
		private bool _gotMasterShip;
		/// <summary>
		/// At most one at a time; it is replaced on each new-program attempt and disposed with this
		/// control.
		/// </summary>
		private UnloadProgramManager _unloadProgramManager;
		/// <summary>
		/// Set by SaveProgramForce after a successful save and cleared by the one-shot ProgramSaved
		/// handlers after they continue.
		/// </summary>
		private bool _bProgramSaved;
		/// <summary>
		/// True only when the constructor created the Task itself, so Dispose never disposes a
		/// shared task reference.
		/// </summary>
		private bool _bDisposeTask;
		private Tps.Settings.FPUserSysSettings _userSettings;
		/// <summary>
		/// Empty until GetFileFilter builds it the first time.
		/// </summary>
		private string _filter = String.Empty;

#endregion
	}
}
