/*
 * Handles the closing of dialogs and message boxes raised by the RAPID editor control, and the
 * access-denied events from its task, module and routine selectors. The central path starts in
 * onAddParametersToRoutine. It saves the statement list extension on CtrlServer, opens a
 * change-instruction dialog and hooks that dialog's Closed event. ChangeInstructionDialog_Closed
 * then shifts the selection by the change in that extension, replaces the text on OK and disposes
 * the dialog. Message box handlers act only on the expected answer and route exceptions through
 * ExceptionHelp, while a lock guards the pending-object list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Control to view and edit RAPID code.
    /// </summary>
    public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
    {
        #region IPendingEventHandlerObjects Members

        /// <summary>
        /// Both interface methods take _lockPendingObjects, so the lazy creation of the list and
        /// each add or remove happen one at a time.
        /// </summary>
        void IPendingEventHandlerObjects.AddPendingObject(Object obj)
        {
            lock (_lockPendingObjects)
            {
                if (_pendingObjects == null)
                    _pendingObjects = new System.Collections.ArrayList();
                _pendingObjects.Add(obj);
            }
        }

        /// <summary>
        /// Removing before anything was added does nothing, because the list is still null.
        /// </summary>
        void IPendingEventHandlerObjects.RemovePendingObject(Object obj)
        {
            lock (_lockPendingObjects)
            {
                if (_pendingObjects != null)
                    _pendingObjects.Remove(obj);
            }
        }
        #endregion
        #region Change instruction dialog events

        /// <summary>
        /// Event handler for the ChangeInstructionDialogForm Closed event
        /// </summary>
        void ChangeInstructionDialog_Closed(object sender, EventArgs e)
        {
            // Stays empty unless a known sender supplies a value; it is also handed to the
            // confirmation box shown for one error code below.
            string instruction = string.Empty;
            try
            {
                // Gives the active-control role back to this editor; onAddParametersToRoutine gave
                // it to the dialog while the dialog was open.
                CtrlServer.ActiveControl = this;
                // When the program changed while the dialog was open, the undo and redo history is
                // cleared.
                if (CtrlServer.UpdatedNeeded)
                {
                    _commandInterface.ClearUndoAndRedoStack();
                }

                //Get the result from the dialog.
                DialogResult dialogResult = DialogResult.Cancel;

                // If the selected object is null send error message
                if (this._tpsCtrlRapidEditor.SelectedObject == null)
                {
                    NetTrace.Write(" !!! ERROR:\n[TpsCtrlRapidBase].ChangeInstructionDialog_Closed! SelectedObject is null.\nInstruction could not be changed\n\n");
                    dialogResult = DialogResult.Cancel;
                    // Show a message box and exit, something went wrong...
                    GTPUMessageBox.Show(this, this.MessageBox_Closed, Resources.Manager.GetString("VIEWRCO_TXT_TEXTCHANGEDERROR"), Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
                }
                else if (sender is TpsCtrlRapidDataEditValue)
                {
                    // Two sender types are accepted: a value editor supplies NewValueAsString and
                    // a change-instruction dialog supplies InstructionText; any other sender
                    // leaves dialogResult at Cancel and the text empty.
                    dialogResult = ((TpsCtrlRapidDataEditValue)sender).DialogResult;
                    instruction = ((TpsCtrlRapidDataEditValue)sender).NewValueAsString;
                }
                else if (sender is TpsCtrlChangeInstruction)
                {
                    // Stored in the field so the finally block disposes it through the field and
                    // then clears it.
                    this._changeInstructionDialog = sender as TpsCtrlChangeInstruction;
                    dialogResult = ((TpsCtrlChangeInstruction)sender).DialogResult;
                    instruction = ((TpsCtrlChangeInstruction)sender).InstructionText;
                }

                // Check if the number of rows has changed
                TextPos newSmtListExtension = this._commandInterface.GetStatementListExtension();
                // PrevSmtListExtension was saved before the dialog opened. For example, a saved
                // StartRow of 10 and a current StartRow of 12 give rowDiff 2, so the selection
                // moves down two rows to follow the statement.
                int rowDiff = newSmtListExtension.StartRow - this.CtrlServer.PrevSmtListExtension.StartRow;

                // Update the selected objects position
                this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow += rowDiff;
                this._tpsCtrlRapidEditor.SelectedObject.Position.EndRow += rowDiff;

                // Check if the change is made on one row only and if so update the TextPosition
                if (this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow == this._tpsCtrlRapidEditor.SelectedObject.Position.EndRow)
                {
                    // Column shifts apply only when the selection sits on one row, and start and
                    // end use separate differences. For example, if StartColumn is unchanged and
                    // EndColumn grew by 3, the selection keeps its start and its end moves 3
                    // columns right.
                    int columnDiffStart = newSmtListExtension.StartColumn - this.CtrlServer.PrevSmtListExtension.StartColumn;
                    int columnDiffStop = newSmtListExtension.EndColumn - this.CtrlServer.PrevSmtListExtension.EndColumn;

                    this._tpsCtrlRapidEditor.SelectedObject.Position.StartColumn += columnDiffStart;
                    this._tpsCtrlRapidEditor.SelectedObject.Position.EndColumn += columnDiffStop;
                }

                // Only change instruction if user didn't press cancel
                if (dialogResult == DialogResult.OK)
                {
                    // The text is replaced at the shifted position, and the editor then selects
                    // again from the start of that position or of one argument.
                    this._commandInterface.ReplaceText(this._tpsCtrlRapidEditor.SelectedObject.Position, instruction);
                    TextPos textPos = this._tpsCtrlRapidEditor.SelectedObject.Position;
                    //If the change was made by the AddParameters tool and a new text was added,
                    //the arguments have to be re-selected. That is to trigger a new mouse release event
                    //event though the mouse has not moved and returned to the same position.
                    if (this._reSelectArgNumber > -1)
                    {
                        // A _reSelectArgNumber above -1 asks to select one argument of the changed
                        // instruction instead of the whole object. If the lookup throws, textPos
                        // keeps the whole-object position. The finally resets the number to -1 so
                        // a later close does not reuse it.
                        try
                        {
                            textPos = CtrlServer.Module.GetTextPosFromArgumentNr(this._tpsCtrlRapidEditor.SelectedObject.Position, this._reSelectArgNumber);
                        }
                        catch (Exception exc)
                        {
                            ExceptionHelp.TraceHandledSystemExceptions(this, "ChangeInstructionDialog_Closed", exc, " Could not get argument TextPos");
                        }
                        finally
                        {
                            this._reSelectArgNumber = -1;
                        }
                    }
                    this._tpsCtrlRapidEditor.SelectRapidObject(textPos.StartRow, textPos.StartColumn, true);
                }
                else
                {
                    // Cancel also drops any pending argument re-selection.
                    this._reSelectArgNumber = -1;
                    if (CtrlServer.UpdatedNeeded)
                    {
                        // A program change during the dialog leads to a full refresh through
                        // OnProgramChanged instead of only updating ModPos.
                        OnProgramChanged(null, null);
                    }
                    else
                    {  // Update ModPos enabled state after cancel
                        try
                        {
                            // Disabled first, so the item stays disabled if ModPosEnabled throws.
                            this._miModPos.Enabled = false;
                            this._miModPos.Enabled = ModPosEnabled();
                        }
                        catch (Exception exc)
                        {
                            ExceptionHelp.TraceUnhandledSystemExceptions(this, "ChangeInstructionDialog_Closed", exc, " Could not update modpos enabled. ");
                        }
                    }
                }
                // Runs after both the OK and the Cancel path, so command states match the current
                // text.
                this.UpdateCommands(null, null);
            }
            catch (GeneralException exc)
            {
                // Selected HResult codes get their own response: two force a module list refresh,
                // one is ignored, one asks the user to confirm, and any other shows the generic
                // error message. In every case the exception is then still passed to
                // HandleException.
                switch (exc.HResult)
                {
                    case unchecked((int)0xC0048416):
                    case unchecked((int)0xC004FFFF):
                        ForceUpdateModuleList();
                        break;
                    case unchecked((int)0xC0049001):
                        break;
                    case unchecked((int)0xC004900B):
                        // The instruction text travels with the box, and CtrlServer.MsgBox holds
                        // the open box until MessageBoxEventHandlerC004900B clears it.
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBoxEventHandlerC004900B), Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out CtrlServer.MsgBox, instruction);
                        break;
                    default:
                        ShowErrorMessage();
                        break;
                }
                ExceptionHelp.HandleException(this, "ChangeInstructionDialog_Closed", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "ChangeInstructionDialog_Closed", exc);
            }
            finally
            {
                // Clear the UpdatedNeeded flag
                CtrlServer.UpdatedNeeded = false;
                // Runs on every exit path after the flag is reset: a change-instruction dialog is
                // disposed through the field so the field is also cleared, and any other sender is
                // disposed directly.
                if (sender is TpsCtrlChangeInstruction)
                {
                    if (this._changeInstructionDialog != null) this._changeInstructionDialog.Dispose();
                    this._changeInstructionDialog = null;
                }
                else
                {
                    ((Control)sender).Dispose();
                }

            }
        }

        #endregion
        #region Events when Active Task Changes

        /// <summary>
        /// Event handler for the ActiveTaskChanged event in the CtrlServer
        /// </summary>
        void _ctrlServer_ActiveTaskChanged(object sender, EventArgs e)
        {
            //Remove addInstruction dialog if active.
            if (this._tpsCtrlPicklistAddInstruction != null)
            {
                // Un-presses the menu button, hides and disposes the picklist, then nulls the
                // field, so the check above is false until a new picklist is assigned.
                this._miAddInstruction.Pressed = false;
                HideAddInstrPicklist();
                this._tpsCtrlPicklistAddInstruction.Dispose();
                this._tpsCtrlPicklistAddInstruction = null;
            }
        }
        #endregion

        #region GeneralMessageBox_Closed
        /// <summary>
        /// General message box closed event.
        /// </summary>
        protected void MessageBox_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Only resets the build-error check flag, whatever button was pressed.
                if (_checkBuildErrors)
                {
                    _checkBuildErrors = false;
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "MessageBox_Closed", exc);
            }
        }
        /// <summary>
        /// General message box closed event.
        /// </summary>
        protected void MessageBox_ClosedMoveCursorToPP(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // On Yes, the task's current execution level is aborted before the cursor moves;
                // any other answer does nothing.
                if (e.DialogResult == DialogResult.Yes)
                {
                    CtrlServer.Task.AbortExecutionLevel();
                    MoveCursorToPP();
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "MessageBox_ClosedMoveCursorToPP", exc);
            }
        }
        /// <summary>
        /// General message box closed event.
        /// </summary>
        protected void MessageBox_ClosedMovePPToCursor(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    // Same order as the handler above: abort the execution level first, then move
                    // the program pointer.
                    CtrlServer.Task.AbortExecutionLevel();
                    MovePPToCursor();
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "MessageBox_ClosedMovePPToCursor", exc);
            }
        }



        /// <summary>
        /// General message box closed event for no program loaded.
        /// </summary>
        protected void NoProgramMessageBoxEventHandler(object sender, MessageBoxEventArgs e)
        {
            try
            {
                string createNewProgram = Resources.Manager.GetString("VIEWRCO_TXT_NOPROGRAM_CREATEBTN");
                string useExisting = Resources.Manager.GetString("VIEWRCO_TXT_NOPROGRAM_OPENBTN");
                string cancel = Resources.Manager.GetString("COMMON_TXT_CANCEL");
                // Buttons are matched by their localized caption, so a caption equal to none of
                // the three strings causes no action. Cancel returns to the module view, while the
                // other two switch to the task view and start the new-program or existing-program
                // flow in the task selector.
                if (e.ButtonText == cancel)
                {
                    this.OnShowModules(null, null);
                }
                else if (e.ButtonText == createNewProgram)
                {
                    this.OnShowTasks(null, null);
                    this._ctrlTaskSelector.AddNewProgram_Click(null, null);
                }
                else if (e.ButtonText == useExisting)
                {
                    this.OnShowTasks(null, null);
                    this._ctrlTaskSelector.AddExistingProgram_Click(null, null);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "NoProgramMessageBoxEventHandler", exc);
            }
        }

        #endregion
        #region MessageBox_Closed Event
        /// <summary>
        /// Event handler for MessageBoxEventHandlerC004900B message close event.
        /// </summary>
        protected void MessageBoxEventHandlerC004900B(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Cleared first, so CtrlServer stops referring to the closed box even if
                // ForceLastOperation throws.
                CtrlServer.MsgBox = null;
                //Dialog closed and OK pressed (propagate changes).
                if (e.DialogResult == DialogResult.OK)
                {
                    // Only OK calls ForceLastOperation; any other answer leaves the operation
                    // undone.
                    _commandInterface.ForceLastOperation();
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.HandleException(this, "MessageBoxEventHandlerC004900B", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "MessageBoxEventHandlerC004900B", exc);
            }
            finally
            {
                // The text info stack is cleared whatever the answer or outcome.
                _commandInterface.ClearTextInfoExStack();
            }
        }
        #endregion
        /// <summary>
        /// Moves the program pointer to main only when the user answers Yes.
        /// </summary>
        private void onReplyMovePPToMainMsg(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    MovePPToMain();
                }
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.HandleException(this, "onReplyMovePPToMainMsg", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "onReplyMovePPToMainMsg", exc);
            }
        }
        /// <summary>
        /// Event handler for MessageBoxEventsReplyMovePPToCursorMsg response message.
        /// </summary>
        private void onReplyMovePPToCursorMsg(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    // After the move, commands and the motion pointer are refreshed so the view
                    // matches the new program pointer.
                    MovePPToCursor();
                    UpdateCommands(null, null);
                    _tpsCtrlRapidEditor.UpdateMotionPointer(false);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "onReplyMovePPToCursorMsg", exc);
            }
        }
        #region MessageBoxEvents Events

        /// <summary>
        /// Event handler for MessageBoxEvents onAddParametersToRoutine response message.
        /// Displays the change instruction dialog for the SelectedObject.
        /// </summary>
        private void onAddParametersToRoutine(object sender, MessageBoxEventArgs e)
        {
            try
            {
                //Fetch bottom object in textpos (so we are not at the disabled lev1 in bottomlevel execution mode.)
                ObjectInfo lastObj = _commandInterface.GetSelectedObjectStatement(this._tpsCtrlRapidEditor.SelectedObject);

                if (e.DialogResult == DialogResult.Yes)
                {
                    if (_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.Routine ||
                        (lastObj != null && lastObj.Type == ObjectType.Routine))
                    {
                        this.CtrlServer.Module.GetRoutineArguments(this._tpsCtrlRapidEditor.SelectedObject.Position);
                    }

                    // Get the Statement list extension for the SelectedObject.Position and save it
                    this.CtrlServer.PrevSmtListExtension = this._commandInterface.GetStatementListExtension();

                    //Fetch the old text
                    string oldText = CtrlServer.Module.GetText(this._tpsCtrlRapidEditor.SelectedObject.Position);
                    this._changeInstructionDialog = new TpsCtrlChangeInstruction(_tpsCtrlRapidEditor.SelectedObject, this.CtrlServer.Module.Info, oldText, -1);
                {
                    // Closed leads back to ChangeInstructionDialog_Closed, which restores
                    // ActiveControl, applies or discards the change and disposes the dialog.
                    this._changeInstructionDialog.Closed += new EventHandler(ChangeInstructionDialog_Closed);

                    this._changeInstructionDialog.ShowMe(this);
                    CtrlServer.ActiveControl = this._changeInstructionDialog;

                    // Clear the UpdatedNeeded flag
                    CtrlServer.UpdatedNeeded = false;
                }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "onAddParametersToRoutine", exc);
            }
        }
        #endregion

        #region Tasklist event handlers

        private void _ctrlTaskSelector_UasDeniedEvent(object sender, EventArgs e)
        {
            try
            {
                // Shown with no close handler; the module and routine selectors below show the
                // same box.
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), Resources.Manager.GetString("VIEWUAS_TXT_ACCDENIED"),
                     MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "_ctrlTaskSelector_UasDeniedEvent", exc);
            }
        }
        #endregion

        #region Modulelist event handlers

        private void _ctrlModSelector_UasDeniedEvent(object sender, EventArgs e)
        {
            try
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), Resources.Manager.GetString("VIEWUAS_TXT_ACCDENIED"),
                     MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "_ctrlModSelector_UasDeniedEvent", exc);
            }
        }
        #endregion

        #region RoutineSelector event handlers

        private void _ctrlRoutineSelector_UasDeniedEvent(object sender, EventArgs e)
        {
            try
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWUAS_TXT_ACCDENIEDMSG"), Resources.Manager.GetString("VIEWUAS_TXT_ACCDENIED"),
                     MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "_ctrlRoutineSelector_UasDeniedEvent", exc);
            }
        }
        #endregion

        #region IChildWindows Members

        /// <summary>
        /// Collects all child windows this object has open and return them.
        /// </summary>
        /// <returns>An IEnumerable object with all child windows.</returns>
        public IEnumerable<Object> GetChildWindows()
        {
            // The same _ChildWindows list is cleared and refilled on each call, so callers get a
            // shared object that holds at most the open change-instruction dialog.
            _ChildWindows.Clear();

            if (this._changeInstructionDialog != null)
            {
                _ChildWindows.Add(_changeInstructionDialog);
            }

            return this._ChildWindows;
        }

        #endregion
        #region ArgNoMapping
        /// <summary>
        /// Pairs an argument number with a data type name.
        /// </summary>
        private struct ArgNoMapping
        {
            #region Members
            public int argNo;
            public string dataType;
            #endregion
        }
        #endregion
    }
}
