/*
 * Keeps the program editor's menu items and debug palette in step with the controller, and opens
 * the editor at a starting position in the current task. UpdateCommands reads execution state,
 * operating mode and module attributes from CtrlServer, then sets Enabled and Pressed on the
 * add-instruction, edit, debug, ModPos and declaration items, hiding open picklists where needed.
 * When the debug picklist is shown, both UpdateCommands and the selection handler call
 * UpdateDebugPallette. TryLoadProgram loads the module at the program pointer or at the task entry
 * routine and then starts watching the controller; TaskOpenDialogClosed sets the chosen task
 * before calling it. GeneralException is passed to ExceptionHelp.ReThrowException, and any other
 * exception goes to GenerateException.
 */
using System;
using System.Windows.Forms;
using System.Resources;

using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Forms;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
	{
        #region event metods

        #region protected void UpdateCommands(object sender,EventArgs e)

        /// <summary>
		/// Update all commands
		/// </summary>
		protected void UpdateCommands(object sender,EventArgs e)
		{
			// Three cases are tested in order: any running execution first; then undefined or
			// limited mode, no module, a protected module or a service routine run; and otherwise
			// full editing.
			try
			{
					// While task or program execution reports Running, add-instruction, edit,
					// ModPos and declaration are disabled whatever the mode. _miDebug is left as
					// it is, and UpdateDebugPallette disables the palette's own buttons.
					if (CtrlServer.TaskExecutionState == ExecutionState.Running
						|| CtrlServer.RapidExecutionStatus == ExecutionStatus.Running)
					{
                        // Pressed is cleared before the picklist is hidden, so the item does not
                        // stay shown as pressed over a closed picklist.
                        if (_showingAddInstrPicklist)
                        {
                            _miAddInstruction.Pressed = false;
                            HideAddInstrPicklist();
                        }
                        _miAddInstruction.Enabled = false;

                        if (_showingEditPicklist)
                        {
                            _miEdit.Pressed = false;
                            HideEditPickList();
                        }
                        _miEdit.Enabled = false;

                        if (_showingDebugPicklist)
                            UpdateDebugPallette();

					    _miModPos.Enabled = false;
					    _miDecl.Enabled = false;
					}
					else if ((CtrlServer.Mode == OperatingModeType.Undefined) ||
					        (CtrlServer.Module == null) ||
							(CtrlServer.ProtectedModule) ||
							(CtrlServer.ExecuteServiceRoutine) ||
							(CtrlServer.Mode == OperatingModeType.Limited))
					{
						// An open TpsCtrlChangeInstruction is hidden and disposed, and this
						// control becomes CtrlServer.ActiveControl again, so later code does not
						// reach the disposed control.
						if (CtrlServer.ActiveControl is TpsCtrlChangeInstruction)
						{
							((TpsCtrlChangeInstruction)CtrlServer.ActiveControl).Hide();
							((TpsCtrlChangeInstruction)CtrlServer.ActiveControl).Dispose();
							CtrlServer.ActiveControl = this;
						}

					    if (_showingAddInstrPicklist)
					    {
					        _miAddInstruction.Pressed = false;
					        HideAddInstrPicklist();
					    }
					    _miAddInstruction.Enabled = false;

                        // In this case the edit picklist is refreshed for the current selection
                        // rather than hidden.
                        if (_showingEditPicklist)
                            UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
					    _miEdit.Enabled = true;

					    if (_showingDebugPicklist)
					        UpdateDebugPallette();

					    // The later assignments decide the final state. In Limited mode, debug
					    // stays enabled while edit and ModPos turn off. In Undefined mode, debug
					    // turns off while edit stays enabled.
					    _miDebug.Enabled = (CtrlServer.Mode != OperatingModeType.Undefined);
					    _miEdit.Enabled = (CtrlServer.Mode != OperatingModeType.Limited);
					    _miModPos.Enabled = (CtrlServer.Mode != OperatingModeType.Limited);

					    // The debug picklist closes only when its item has just been disabled,
					    // which happens in Undefined mode.
					    if (_showingDebugPicklist && !_miDebug.Enabled)
					    {
					        HideDebugPicklist();
					        _miDebug.Pressed = false;
					    }

					    _miModPos.Enabled = false;
					    // Declarations are allowed only when ModuleAttributes exists and the
					    // module is neither Encoded nor NoView; a null ModuleAttributes gives
					    // false.
					    _miDecl.Enabled = (CtrlServer.ModuleAttributes != null &&
                            !CtrlServer.ModuleAttributes.Encoded && !CtrlServer.ModuleAttributes.NoView);
					}
					else
					{
					    _miAddInstruction.Enabled = true;
					    if (_showingAddInstrPicklist)
					    {
					        // The open add-instruction picklist keeps its place, and its buttons
					        // are enabled to suit the selected object.
					        EnableAddInstructionButtons(_tpsCtrlRapidEditor.SelectedObject);
					    }

					    if (_showingEditPicklist)
					        UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
						_miEdit.Enabled = true;

					    if (_showingDebugPicklist)
					        UpdateDebugPallette();
					    _miDebug.Enabled = true;

                        // ModPos is cleared first, so it stays disabled if ModPosEnabled throws.
                        // That exception is only traced, and the declaration item below is still
                        // enabled.
                        try
                        {
                            _miModPos.Enabled = false;
                            _miModPos.Enabled = ModPosEnabled();
                        }
                        catch (System.Exception error)
                        {
                            Robotics.Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "UpdateCommands", error);
                        }

					    _miDecl.Enabled = true;
					}
			}
			catch(GeneralException ie)
			{
				// Both handlers name this method to ExceptionHelp, so errors can be traced to
				// UpdateCommands.
				Robotics.Dcl.ExceptionHelp.ReThrowException(this, "UpdateCommands", ie);
			}
			catch(System.Exception ex)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "UpdateCommands", ex);
			}
		}

		#endregion // UpdateCommands

        #region protected void inSystemFailure(object sender, EventArgs e)

        /// <summary>
        /// Shows an OK message box; closing it runs OnCloseViewForce, which closes the view. An
        /// error while showing the box goes to GenerateException.
        /// </summary>
        protected void InSystemFailure(object sender, EventArgs e)
        {
            try
            {
                GTPUMessageBox.Show(
                    Parent,
                    new MessageBoxEventHandler(OnCloseViewForce),
                    Resources.Manager.GetString("COMMON_TXT_INSYSTEMFAILURE"),
                    Resources.Manager.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"),
                    MessageBoxIcon.Exclamation,
                    MessageBoxButtons.OK);
            }
            catch (System.Exception error)
            {
                Robotics.Dcl.ExceptionHelp.GenerateException(this, "inSystemFailure", error);
            }
        }
        #endregion

        #region protected void OnCloseViewForce(object sender, MessageBoxEventArgs e)

        /// <summary>
        /// Closes this view through _tafSite, passing _viewContext by reference so the call may
        /// change it. Failures go to HandleException and are not rethrown.
        /// </summary>
        protected void OnCloseViewForce(object sender, MessageBoxEventArgs e)
        {
            try
            {
                /*
                 * Recursive cycle. The View closes this application causing other possible system connections
                 * to close.
                 */
                _tafSite.CloseTPAppControl(ref _viewContext);
            }
            catch (System.Exception error)
            {
                ExceptionHelp.HandleException(this, "onNoTasksInSystem", error);
            }
        }
        #endregion

        #endregion

		#region protected void TryLoadProgram()
		/// <summary>
		/// Try to load the last program the user edited
		/// </summary>
		protected void TryLoadProgram()
		{
		    // There are two starting points: the program pointer when one exists, and otherwise
		    // the entry routine of the task.
		    try
			{
				if (CtrlServer.ProgramPointer != null)
				{
					// Program pointer change watching is paused while the editor moves to the
					// pointer. The finally resumes it even when loading throws.
					CtrlServer.SleepPPChange();
					try
					{
						// CtrlServer is set up from the pointer position first; the
						// ModuleAttributes checked next are read after that.
						CtrlServer.InitFromTextPos(CtrlServer.ProgramPointer.Position);
						// An Encoded or NoView module is not loaded into the editor, and a message
						// is shown in the text box instead.
						bool bStateCanNotEditProgram = CtrlServer.ModuleAttributes.Encoded || CtrlServer.ModuleAttributes.NoView;
						if (!bStateCanNotEditProgram)
						{
							_tpsCtrlRapidEditor.LoadModule(CtrlServer.ProgramPointer.Position);
							_tpsCtrlRapidEditor.SelectRapidObject(CtrlServer.ProgramPointer.Position.StartRow, CtrlServer.ProgramPointer.Position.StartColumn, false, true);
						}
						else
						{
							OnShowMsgInTextBox(Resources.Manager.GetString("VIEWRCO_TXT_PPINNOVIEWMODMSG"),null);
						}
					}
					finally
					{
						CtrlServer.WatchPPChange();
					}
				}
				else 
				{
					// If the task has a program, the editor opens at the entry routine, and
					// UpdateCommands runs at once to match the menu to it. With no entry routine,
					// the module list is shown; with no program, NoProgramFound runs.
					if (CtrlServer.Task.ProgramExist)
					{
						RoutineInfo ri = CtrlServer.GetTaskEntry();
						if (ri != null)
						{
							CtrlServer.SetRoutine(ri);
							TextPos textPos;
							// The routine's text position is returned through the out parameter
							// and used both to load the module and to place the selection.
							CtrlServer.Module.GetObjectListExt(ri.SymbolUrl, RobObjectListType.RoutineTextPos, out textPos);
							_tpsCtrlRapidEditor.LoadModule(textPos);
							_tpsCtrlRapidEditor.SelectRapidObject(textPos.StartRow, textPos.StartColumn, false, true);
							UpdateCommands(null, null);
						}
						else
						{
							OnShowModules(null, null);
						}
					}
					else
					{
						NoProgramFound();
					}
				}
			    // _isProgramChanged is set whenever the task has a program, whichever branch above
			    // ran.
			    if (CtrlServer.Task.ProgramExist)
			    {
			        _isProgramChanged = true;
			    }

                // Watching starts only after loading, then state is read. Program change
                // notifications are put to sleep unless Mode is Undefined.
                CtrlServer.Watch();
				ReadState();
				if (CtrlServer.Mode != OperatingModeType.Undefined)
				{
					CtrlServer.SleepProgramChange();
				}
			}
			catch(GeneralException ie)
			{
				Robotics.Dcl.ExceptionHelp.ReThrowException(this, "TryLoadProgram", ie);
			}
			catch(System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "TryLoadProgram", e);
			}
		}
		#endregion

		#region private void initCommandInterface()
		/// <summary>
		/// Initialize the command interface to the editor
		/// </summary>
		private void InitCommandInterface()
		{
			try
			{
				// A new command interface is created on each call and tied to the editor and
				// CtrlServer. If Initialize throws, the field still holds the new object.
				_commandInterface = new TpsRapidCommandInterface();
				_commandInterface.Initialize(_tpsCtrlRapidEditor,
					CtrlServer);
			}
			catch (System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "InitCommandInterface", e);
			}
		}
		#endregion

		#region TaskOpenDialogClosed
		/// <summary>
		/// Eventhandler for the OpenITPGM(SMC) dialog
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void TaskOpenDialogClosed(object sender, EventArgs eventArgs)
		{
			// ti is declared outside the try so the error message in the catch can name the task.
			TaskInfo ti = null;
			try
			{
				// The refresh handler is removed before the selection is read; the dialog itself
				// is disposed in the finally.
				_tpsCtrlTaskOpenDialog.RefreshRequest -=  new EventHandler(OnRapidListDialog_RefreshRequest);
				ti = _tpsCtrlTaskOpenDialog.SelectedTaskInfo;
				// With no selection in the dialog, the first entry of CtrlServer.Tasks is used.
				if (ti == null)
				{
					ti = CtrlServer.Tasks[0];
				}
				// The task is set before TryLoadProgram, so the program is loaded from the chosen
				// task.
				CtrlServer.SetTask(ti);
				TryLoadProgram();
				_bTaskOpenDialogOpen = false;
				ActivateBase(true);
			}
			catch (System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "TaskOpenDialogClosed", e);
				// On failure a warning names the task, and closing it runs OnCloseViewForce, which
				// closes the view. The return still runs the finally.
				GTPUMessageBox.Show(
					this,
					new MessageBoxEventHandler(OnCloseViewForce),
					Resources.Manager.GetString("VIEWRCO_TXT_ERRORCREATINGTASK") + (ti != null ? ti.Name : string.Empty),
					Resources.Manager.GetString("VIEWRCO_TXT_RAPIDEDCAP"),
					MessageBoxIcon.Warning,
					MessageBoxButtons.OK);
				return;
			}
			finally
			{
				// Runs on success and failure alike: it clears the open flag, disposes the dialog
				// once and nulls it, makes this control active again, and activates mechanical
				// units for jogging on whatever task CtrlServer now holds.
				_bTaskOpenDialogOpen = false;
                if(_tpsCtrlTaskOpenDialog != null)
				    _tpsCtrlTaskOpenDialog.Dispose();
				_tpsCtrlTaskOpenDialog = null;
				CtrlServer.ActiveControl = this;
                _tpsMechUnitManager.ActivateMechUnitForJogging(CtrlServer.Task);
			}
		}
		#endregion

		#region protected void SelectedFirstSmtInPrg()
		/// <summary>
		/// Moves the editor selection to a start point in the current module and sets CtrlServer's
		/// routine to match. The program pointer is used when it lies in this module; otherwise the
		/// routine holding the module's first statement is used. A NoView or Encoded module is left
		/// untouched.
		/// </summary>
		protected void SelectedFirstSmtInPrg()
		{
			try
			{
				ModuleAttributes ma = CtrlServer.Module.Attributes;
				if (ma.NoView || ma.Encoded)
				{
					return;
				}
				// The pointer counts only when its module URL equals the current module's URL.
				if (CtrlServer.ProgramPointer != null &&
					CtrlServer.Module.Info.Url == CtrlServer.ProgramPointer.Module.Url)
				{
					_tpsCtrlRapidEditor.SelectRapidObject(
						CtrlServer.ProgramPointer.Position.StartRow, CtrlServer.ProgramPointer.Position.StartColumn, true);
					// The routine is looked up only when none is set yet, using a zero-width
					// TextPos at the pointer start.
					if (CtrlServer.RoutineInfo == null)
					{
						SymbolInfo si = CtrlServer.Module.GetRoutine(
							new TextPos(CtrlServer.ProgramPointer.Position.StartRow,
							CtrlServer.ProgramPointer.Position.StartColumn,
							CtrlServer.ProgramPointer.Position.StartRow,
							CtrlServer.ProgramPointer.Position.StartColumn));
						if (si != null)
						{
							CtrlServer.SetRoutine(RoutineInfo.CreateFromUrl(si.Url));
						}
					}
				}
				else
				{
					TextPos textPos;
					CtrlServer.Module.GetObjectListExt(CtrlServer.Module.Info.Url, RobObjectListType.FirstSmt, out textPos);
					// StartColumn below EndColumn means a non-empty first-statement position. For
					// example, StartColumn 5 and EndColumn 5 selects nothing and leaves the
					// routine unchanged.
					if (textPos.StartColumn < textPos.EndColumn)
					{
						SymbolInfo si = CtrlServer.Module.GetRoutine(
							new TextPos(textPos.StartRow, textPos.StartColumn, textPos.StartRow, textPos.StartColumn));
						if (si != null)
						{
							TextPos routinePos;
							CtrlServer.Module.GetObjectListExt(si.Url, RobObjectListType.RoutineTextPos, out routinePos);
							// The selection moves only for a non-empty routine position, but the
							// routine is set either way.
							if (routinePos.StartColumn < routinePos.EndColumn)
							{
                                _tpsCtrlRapidEditor.SelectRapidObject(
									routinePos.StartRow, routinePos.StartColumn, true);
							}
							CtrlServer.SetRoutine(RoutineInfo.CreateFromUrl(si.Url));
						}
					}
				}
			}
			catch (GeneralException ie)
			{
				Robotics.Dcl.ExceptionHelp.ReThrowException(this, "SelectedFirstSmtInPrg", ie);
			}
			catch(System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "SelectedFirstSmtInPrg", e);
			}
		}
		#endregion

		#region private void TpsCtrlRapidText_TextSelectionChanged(Object Sender, TextSelectionEventArgs TextSelectionEventArgs)
		/// <summary>
		/// Selction of text has changed
		/// </summary>
		/// <param name="Sender">object calling this function</param>
		/// <param name="TextSelectionEventArgs">
		/// The event arguments for this event type
		/// </param>
		private void TpsCtrlRapidText_TextSelectionChanged(Object Sender, TextSelectionEventArgs TextSelectionEventArgs)
		{
			try
			{
				// The wait cursor covers the whole handler, and the finally restores the default
				// even after the early returns.
				Cursor.Current = Cursors.WaitCursor; 
				// Selection work happens only when _grantEDIT or _grantMOD is set; otherwise only
				// the debug palette is refreshed.
				if (_grantEDIT != null || _grantMOD != null)   // BATC
				{
					if (!_tpsCtrlRapidEditor.MultiLineSelect)
					{
						ObjectInfo selectedObject = _tpsCtrlRapidEditor.SelectedObject;
						if (selectedObject == null)
						{	   // NOSL
							NoSelectionIsMade();
							return;
						}
						// Show which topic is active in UI
						SetSelectionState();
						SymbolInfo routine = null;
						// The routine around the selection becomes CtrlServer's current routine
						// only when its URL differs. A GeneralException from the lookup clears the
						// routine instead of failing the handler.
						try
						{
							routine = CtrlServer.Module.GetRoutine(selectedObject.Position);
							if (routine != null &&
								((CtrlServer.RoutineInfo == null) ||
								(routine.Url != CtrlServer.RoutineInfo.SymbolUrl)))
							{
								CtrlServer.SetRoutine(RoutineInfo.CreateFromUrl(routine.Url));
							}
						}
						catch (GeneralException)
						{
							CtrlServer.SetRoutine(null);
						}
						if (_grantEDIT != null)
						{   // aware of edit state
							ObjectInfo prevSelectedObject = _tpsCtrlRapidEditor.PreviousSelectedObject;
							// With no previous selection there is nothing to compare, so the
							// handler stops here.
							if (prevSelectedObject == null)
							{
								return;
							}
							// Start row, start column, end column and type equal to the previous
							// selection mean the same object was picked again. Outside Undefined
							// or Limited mode, and with no service routine run, that opens a
							// change of the object.
							if ((CtrlServer.Mode != OperatingModeType.Undefined) &&
								(CtrlServer.Mode != OperatingModeType.Limited) &&
								(!CtrlServer.ExecuteServiceRoutine) &&
								(selectedObject.Position.StartRow == prevSelectedObject.Position.StartRow) &&
								(selectedObject.Position.StartColumn == prevSelectedObject.Position.StartColumn) &&
								(selectedObject.Position.EndColumn == prevSelectedObject.Position.EndColumn) &&
								(selectedObject.Type == prevSelectedObject.Type))
							{
								switch (selectedObject.Type)
								{
									case ObjectType.Smt:					// SMT
										// For Smt, ChangeInstruction runs only when the module
										// lookup in IsCurrentSelectionSMT does not also report Smt
										// at that position.
										if (IsCurrentSelectionSMT())
										{
											/*
											 * do nothing in this case
											 */
										}
										else
										{
											ChangeInstruction(selectedObject.Type);
										}
										break;
									// MultiLine and Declaration selections only show an
									// information box; nothing is edited.
									case ObjectType.MultiLine:				// MULTI
										GTPUMessageBox.Show(
											this,
											null,
											Resources.Manager.GetString("VIEWRCO_TXT_WHILESMTEDITMSG"),
											Resources.Manager.GetString("VIEWRCO_TXT_WHILESMTCAP"),
											MessageBoxIcon.Information,
											MessageBoxButtons.OK);
										break;
									case ObjectType.Declaration:			// declare
										GTPUMessageBox.Show(this,
											null,
											Resources.Manager.GetString("VIEWRCO_TXT_CMPIFSMTEDITMSG"),
											Resources.Manager.GetString("VIEWRCO_TXT_CMPIFSMTCAP"),
											MessageBoxIcon.Information,
											MessageBoxButtons.OK);
										break;
									// Each of these types opens an instruction change with its own
									// type; types not listed fall to default and are ignored.
									case ObjectType.Data:					// data
									case ObjectType.RecordComp:				// record component
									case ObjectType.ArrElem:				// array element
									case ObjectType.ArrLen:					// array length
									case ObjectType.Arg:					// ARG, Argument
									case ObjectType.ArrDim:					// ARRDIM, ArrayDimention
									case ObjectType.If:						// IF
									case ObjectType.ElseIf:					// ELSEIF
									case ObjectType.While:					// WHILE
									case ObjectType.For:					// FOR
									case ObjectType.TestLst:				// TESTLST
									case ObjectType.TestCase:				// TESTCASE
									case ObjectType.Forward:				// FORWARD
									case ObjectType.Return:					// RETURN
									case ObjectType.Stop:					// STOP
									case ObjectType.Exit:					// EXIT
									case ObjectType.Retry:					// RETRY	
									case ObjectType.UndoFunc:				// UNDOFUNC
									case ObjectType.Raise:					// RAISE
									case ObjectType.Case:					// CASE
									case ObjectType.Default:				// DEFAULT
									case ObjectType.Goto:					// GOTO
									case ObjectType.Set:					// SET
									case ObjectType.RetValue:				// RETVALUE
										ChangeInstruction(selectedObject.Type);
										break;
									default:
										break;
								}
							}
							// In Limited mode, each selection turns ModPos and add-instruction off
							// again, whatever UpdateCommands set.
							if (CtrlServer.Mode == OperatingModeType.Limited)		// PROTECTED
							{
								_miModPos.Enabled = false;
								_miAddInstruction.Enabled = false;
								return;
							}
						}
					}
					else
					{   // IsMultiLineSelection
						// SetMultiLineSelection is told whether a single selected object also
						// exists; a null SelectedText is handled as no selection.
						SetMultiLineSelection(_tpsCtrlRapidEditor.SelectedObject != null);
						if (_tpsCtrlRapidEditor.SelectedText == null)
						{ // NOSL
							NoSelectionIsMade();
						}
						else
						{
							SetSelectionState();
						}
					}
				}
				else
				{
					if (_showingDebugPicklist)
						UpdateDebugPallette();
				}
			}
			catch (GeneralException ie)
			{
				Robotics.Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlRapidText_TextSelectionChanged", ie);
			}
			catch (System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlRapidText_TextSelectionChanged", e);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}
		#endregion

		#region private bool EnableGotoPosButton()

		/// <summary>
		/// True only when the selected object's DataType is exactly "robtarget" or "jointtarget",
		/// compared case-sensitively. A null selection gives false, and false is also returned if
		/// an exception helper returns.
		/// </summary>
		private bool EnableGoToPosButton()
		{
			try
			{
				if(_tpsCtrlRapidEditor.SelectedObject != null)
				{
					return (_tpsCtrlRapidEditor.SelectedObject.DataType == "robtarget") ||
						(_tpsCtrlRapidEditor.SelectedObject.DataType == "jointtarget");
				}
			}
			catch(GeneralException ie)
			{
				Robotics.Dcl.ExceptionHelp.ReThrowException(this, "EnableGoToPosButton", ie);
			}
			catch(System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "EnableGoToPosButton", e);
			}

			return false;
		}
		#endregion

		#region private void UpdateDebugPallette()
		private void UpdateDebugPallette()
		{
			try 
			{
				// The go-to-position panel is closed in Undefined or Limited mode even when the
				// debug picklist is hidden.
				if (CtrlServer.Controller.OperatingMode == OperatingModeType.Undefined
					|| CtrlServer.Controller.OperatingMode == OperatingModeType.Limited)
				{
					CloseGoToPositionPanel();
				}

                if (_showingDebugPicklist)
				{
					if (CtrlServer.TaskExecutionState == ExecutionState.Running
						|| CtrlServer.RapidExecutionStatus == ExecutionStatus.Running)
					{
                        // foreach casts every control in ButtonPanel to PicklistButton, so the
                        // panel must hold only that type.
                        foreach (PicklistButton pb in _tpsCtrlPicklistDebug.ButtonPanel.Controls)
						{
							pb.Enabled = false;
						}
						CloseGoToPositionPanel();
						if (_lblServiceRoutineMsg != null)
							_lblServiceRoutineMsg.Visible = false;
					}
					else
					{
						try
						{
							// Example: in a service routine run with a pointer, MvPpToMain and
							// CallServiceRoutine are off, CancelCallRoutine is on and the label is
							// shown. In a Main run with no pointer, MvCursorToPp is still turned
							// on by the override below.
							bool svExecType = (CtrlServer.Task.ExecutionType == RobExecutionType.ServiceRoutine);
							bool bPpExists = (CtrlServer.ProgramPointer != null);
							_pbMvPpToMain.Enabled = (!svExecType);
							_pbMvPpToCursor.Enabled = (true);
							_pbMvCursorToPp.Enabled = (bPpExists);
							if (CtrlServer.Task.ExecutionType == RobExecutionType.Main && !bPpExists)
							{
								_pbMvCursorToPp.Enabled = true;
							}
							// The motion pointer is refreshed before its null check decides
							// MvCursorToMp.
							CtrlServer.UpdateMotionPointer();
							_pbMvCursorToMp.Enabled = (
								(!svExecType) && (CtrlServer.MotionPointer != null));
							_pbMvPpToRoutine.Enabled = (!svExecType);
							_pbCallServiceRoutine.Enabled = ((
								(svExecType) ? false : bPpExists));
							_pbCancelCallRoutine.Enabled = (svExecType);
							_pbGoToPosition.Enabled = ((EnableGoToPosButton()));
							_pbBuildPrg.Enabled = ((CtrlServer.Mode != OperatingModeType.Undefined));
							if (_lblServiceRoutineMsg != null)
							{
								_lblServiceRoutineMsg.Visible = svExecType;
								if (_lblServiceRoutineMsg.Visible)
								{
									// The label text depends on whether the call-routine dialog's
									// current selection is a service routine.
									if ((_tpsRapidDebugCallRoutine != null) && _tpsRapidDebugCallRoutine.SelectionIsServiceRoutine)
									{
										_lblServiceRoutineMsg.Text = Resources.Manager.GetString("VIEWRCO_TXT_STARTSERVROUTMSG");
									}
									else
									{
										_lblServiceRoutineMsg.Text = Resources.Manager.GetString("VIEWRCO_TXT_STARTROUTMSG");
									}
								}
							}
							// View value is off when nothing is selected, the mode is Undefined or
							// the module is protected.
							if ((_tpsCtrlRapidEditor.SelectedObject == null)
								|| (CtrlServer.Mode == OperatingModeType.Undefined)
								|| (CtrlServer.ProtectedModule))
							{
								_pbViewValue.Enabled = false;
							}
							else if (_pbViewValue.Enabled = ((
								_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.Data
								|| _tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.RecordComp
								|| _tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.ArrElem
								|| _tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.ArrLen)))
							{
								try
								{
									SymbolInfo si = CtrlServer.Module.GetSymbol(
										_tpsCtrlRapidEditor.SelectedObject.Position);
									_pbViewValue.Enabled = (si.Type != SymbolType.ConstantVariable)
										&& (si != null);
									// For a constant, view value stays enabled only when the
									// lowercased data type contains robtarget or jointtarget; any
									// exception in the lookup turns it off.
									if (si.Type == SymbolType.ConstantVariable)
									{
										string sSelDataType = _tpsCtrlRapidEditor.SelectedObject.DataType.ToLower();
										_pbViewValue.Enabled =
											(sSelDataType.IndexOf("robtarget") >= 0
											|| sSelDataType.IndexOf("jointtarget") >= 0);
									}
								}
								catch
								{
									_pbViewValue.Enabled = false;
								}
							}
						}
						catch (GeneralException ge)
						{
							/*
							 * We really have to have this dependency somewhere. It is probable because the PP has
							 * been removed just before this line is called.
							 */
							if (ge.HResult == (int)ReturnCodeRobAPI.NoProgramPointer)
							{
								try
								{
									_pbMvPpToMain.Enabled = true;
									_pbMvPpToCursor.Enabled = false;
									_pbMvCursorToPp.Enabled = false;
									_pbMvCursorToMp.Enabled = false;
									_pbMvPpToRoutine.Enabled = true;
									_pbCallServiceRoutine.Enabled = false;
									_pbGoToPosition.Enabled = (EnableGoToPosButton());
									_pbBuildPrg.Enabled = (CtrlServer.Mode != OperatingModeType.Undefined);
									_pbCancelCallRoutine.Enabled = false;

									if (_lblServiceRoutineMsg != null)
									{
										_lblServiceRoutineMsg.Visible = false;
									}
								}
								catch (GeneralException conge)
								{
									Robotics.Dcl.ExceptionHelp.ReThrowException(this, "UpdateDebugPallette: PP LOST", conge);
								}
								catch (System.Exception convse)
								{
									Robotics.Dcl.ExceptionHelp.GenerateException(this, "UpdateDebugPallette: PP LOST", convse);
								}
							}
							else
							{
								Robotics.Dcl.ExceptionHelp.ReThrowException(this, "UpdateDebugPallette: execution level", ge);
							}
						}
					}
					// The palette is repainted after its buttons change, in both the running and
					// the idle case.
					_tpsCtrlPicklistDebug.Invalidate();
				}
			}
			catch (GeneralException ie)
			{
				Robotics.Dcl.ExceptionHelp.ReThrowException(this, "UpdateDebugPallette", ie);
			}
			catch (System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "UpdateDebugPallette", e);
			}
		}
		#endregion

		#region private bool IsCurrentSelectionSMT()

		/// <summary>
		/// Asks the module for the object at the selected position with ObjectDestination.ObjEditor
		/// and reports true only for Smt. NotModuleObjectInfo gives false, and RegionOutsideModule
		/// is rethrown. Other codes and other exceptions go to GenerateException, and false is
		/// returned if the helpers return.
		/// </summary>
		private bool IsCurrentSelectionSMT()
		{
			bool bIsSMT = false;
			try
			{
				if (_tpsCtrlRapidEditor.SelectedObject != null &&
					CtrlServer.Module != null)
				{
					ObjectInfo oi = CtrlServer.Module.GetObject(_tpsCtrlRapidEditor.SelectedObject.Position, ObjectDestination.ObjEditor);
					bIsSMT = (oi.Type == ObjectType.Smt);
				}
			}
			catch (GeneralException ie)
			{
				switch ((ReturnCodeRobAPI)ie.HResult)
				{
					case ReturnCodeRobAPI.NotModuleObjectInfo:
						bIsSMT = false;
						break;
					case ReturnCodeRobAPI.RegionOutsideModule:
						Robotics.Dcl.ExceptionHelp.ReThrowException(this, "IsCurrentSelectionSMT", ie);
						break;
					default:
						Robotics.Dcl.ExceptionHelp.GenerateException(this, "IsCurrentSelectionSMT", ie);
						break;
				}
			}
			catch (System.Exception e)
			{
				Robotics.Dcl.ExceptionHelp.GenerateException(this, "IsCurrentSelectionSMT", e);
			}
			return bIsSMT;
		}
		#endregion
    }
}
