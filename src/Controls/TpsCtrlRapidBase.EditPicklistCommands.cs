/*
 * Edit-picklist commands for a RAPID editor control: change move type, comment or uncomment rows,
 * copy, paste, delete, change the selected object and jump to top or bottom. Each handler works on
 * the editor's selected object, or on its selected text range when there is no object, sends the
 * edit through _commandInterface, and then refreshes the picklist with UpdateEditPickList. When an
 * edit throws a GeneralException whose HResult is a force code, the handler retries at once, shows
 * a confirmation dialog, or only refreshes the module list. A dialog's close handler then
 * completes the edit with ForceLastOperation or a Force query. Several dialogs are also stored in
 * CtrlServer.MsgBox, and their close handler sets it back to null.
 */
using System;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public partial class TpsCtrlRapidBase : TpsControl,IPendingEventHandlerObjects
    {
        #region Pickist memberfunctions

        void EditPicklistChangeMoveTypeClicked(object sender, System.EventArgs EventArgs)
        {
            // Stays true unless a force confirmation is opened. In that case the text info stack
            // must survive until OnForceMoveChangeClosed has forced the operation.
            bool bSuccess = true;
            ObjectInfo selObj = _tpsCtrlRapidEditor.SelectedObject;
            // Only a selected move instruction is handled; any other selection makes the click do
            // nothing.
            if (null != selObj && ObjectType.InstructionMoveType == selObj.Type)
            {
                TextPos instrNamePosition = null;
                try
                {
                    Module module = new Module(selObj.Position.ModuleInfo);
                    using (module)
                    {
                        Instruction instruction = new Instruction(selObj.Position.ModuleInfo.Url, selObj.Position, module);
                        using (instruction as IDisposable)
                        {
                            // Alternatives come from configuration, and the instruction is only
                            // renamed when one exists and a change is allowed. Otherwise the click
                            // changes nothing.
                            instruction.InitMoveTypeAlternatives(GetCfgMoveTypeAlt());
                            if (instruction.HasMoveTypeAlternative && instruction.MoveTypeChangePossible)
                            {
                                string moveTypeAltInstructionName = instruction.MoveTypeAltInstructionName();
                                // Kept outside the try so the catch can pass it as dialog state,
                                // letting the close handler reselect the renamed instruction.
                                instrNamePosition = instruction.GetInstructionNamePosition();
                                _commandInterface.ReplaceText(instrNamePosition, moveTypeAltInstructionName);
                                // Reselects at the start of the name, because the replaced text
                                // changes the selected object; the picklist is then rebuilt for
                                // it.
                                _tpsCtrlRapidEditor.SelectRapidObject(instrNamePosition.StartRow, instrNamePosition.StartColumn, true);
                                UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
                            }
                        }
                    }
                }
                catch (Robotics.GeneralException ge)
                {
                    // ForceNeedsConfirmation means the edit can only go through if the user
                    // accepts the warning shown from RAPIDEDIT_TXT_PPWILLBELOST.
                    // OnForceMoveChangeClosed then finishes it.
                    if (ge.HResult == ((int)ReturnCodeRobAPI.ForceNeedsConfirmation))
                    {
                        bSuccess = false;
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(OnForceMoveChangeClosed), Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"),
                                            Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Warning, MessageBoxButtons.OKCancel, instrNamePosition);
                    }
                    else
                    {
                        string errorTxt = Resources.Manager.GetString("VIEWRCO_TXT_ERRINSTRMOVETYPE");
                        string errorCaption = Resources.Manager.GetString("VIEWRCO_TXT_INSTRMOVETYPECAPTION");
                        GTPUMessageBox.Show(this, errorTxt, errorCaption, MessageBoxIcon.Hand);
                        ExceptionHelp.TraceHandledSystemExceptions(this, "EditPicklistChangeMoveTypeClicked", ge);
                    }
                }
                catch (Exception e)
                {
                    ExceptionHelp.GenerateException(this, "EditPicklistChangeMoveTypeClicked", e);
                }
                finally
                {
                    // On success, or after a non-force error, the stack is cleared here. For a
                    // pending confirmation it is left for OnForceMoveChangeClosed.
                    if (bSuccess)
                    {
                        _commandInterface.ClearTextInfoExStack();
                    }
                }
            }
        }
        /// <summary>
        /// Closes the move-type force dialog. OK forces the recorded replacement and Cancel leaves
        /// the text as it was. In both cases the state position is reselected and the stack is
        /// cleared in finally.
        /// </summary>
        void OnForceMoveChangeClosed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (DialogResult.OK == e.DialogResult)
                {
                    _commandInterface.ForceLastOperation();
                }
                // The state is the instruction name position passed when the dialog was opened.
                TextPos instrNamePosition = (TextPos)e.State;
                _tpsCtrlRapidEditor.SelectRapidObject(instrNamePosition.StartRow, instrNamePosition.StartColumn, true);
                UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);

            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnForceMoveChangeClosed", ex);
            }
            finally
            {
                _commandInterface.ClearTextInfoExStack();
            }
        }
        void EditPicklistCommentClicked(object sender, System.EventArgs EventArgs)
        {
            string commentRowsTxt = Resources.Manager.GetString("VIEWRCO_TXT_COMMENTROWS");
            // The button caption, with trailing dots removed, is checked as a prefix of the
            // comment-rows text. A match means comment, and any other caption means uncomment.
            bool comment = commentRowsTxt.StartsWith(_pbCommentText.Text.TrimEnd(new char[] { '.' }));
            try
            {
                ChangeCommentStm(comment, false);
            }
            catch (Robotics.GeneralException ge)
            {
                // The HResult picks how a failed comment edit is finished; every case ends with
                // UpdateCommands and a trace.
                ReturnCodeRobAPI rc = (ReturnCodeRobAPI)ge.HResult;
                switch (rc)
                {
                    case ReturnCodeRobAPI.ForceWarningExists:
                        // A Cancel answer to Comment_Ack only clears CtrlServer.MsgBox and forces
                        // nothing; the module list is then refreshed.
                        Comment_Ack(this, new MessageBoxEventArgs(DialogResult.Cancel));
                        ForceUpdateModuleList();
                        break;
                    case ReturnCodeRobAPI.ForceIllegalSourcePos:
                        // An illegal source position is forced at once, without asking, by
                        // imitating a Yes answer that carries the comment flag as state.
                        Comment_Ack(this, new MessageBoxEventArgs(DialogResult.Yes, "Yes", comment));
                        ForceUpdateModuleList();
                        break;
                    case ReturnCodeRobAPI.ForceNeedsConfirmation:
                        // CtrlServer.MsgBox holds the open dialog until Comment_Ack clears it. The
                        // comment flag is passed as the state so the forced retry repeats the same
                        // action (as an object: a bool would bind to the check-box overload).
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(Comment_Ack), Resources.Manager.GetString("VIEWRDA_TXT_RESETPP"),
                            Resources.Manager.GetString("VIEWRCO_TXT_COMMENTCAPTION"), MessageBoxIcon.Question, MessageBoxButtons.YesNo, out CtrlServer.MsgBox, (object)comment);
                        break;
                    default:
                        // Any other code is handled like ForceWarningExists: nothing is forced,
                        // and the module list is refreshed.
                        Comment_Ack(this, new MessageBoxEventArgs(DialogResult.Cancel));
                        ForceUpdateModuleList();
                        break;
                }

                UpdateCommands(null,null);
                ExceptionHelp.TraceHandledSystemExceptions(this, "EditPicklistCommentClicked", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EditPicklistCommentClicked", e);
            }
        }

        /// <summary>
        /// Comments or uncomments the selected rows, or with force set replays the last operation
        /// instead. GeneralException is handed to ExceptionHelp.ReThrowException; both callers
        /// catch GeneralException and switch on its HResult.
        /// </summary>
        private void ChangeCommentStm(bool comment, bool force)
        {
            try
            {
                try
                {
                    // A selected range has no selected object: its rows are the selected text's.
                    TextPos rows = (null != _tpsCtrlRapidEditor.SelectedObject) ? _tpsCtrlRapidEditor.SelectedObject.Position : _tpsCtrlRapidEditor.SelectedText;
                    // With neither an object nor a text selection there are no rows, so only the
                    // picklist refresh in finally runs.
                    if (null != rows)
                    {
                        int startRow = rows.StartRow;
                        int endRow = rows.EndRow;

                        if (!force)
                        {
                            if (comment)
                            {
                                _commandInterface.CommentTextRange(startRow, endRow);
                            }
                            else
                            {
                                _commandInterface.UnCommentTextRange(startRow, endRow);
                            }
                        }
                        else
                        {
                            // A forced retry does not re-send the range: it relies on
                            // _commandInterface still holding the operation that raised the force
                            // code.
                            _commandInterface.ForceLastOperation();
                        }

                        string firstRow = CtrlServer.Module.GetText(startRow, startRow);

                        // The selection is cleared after the edit, so the picklist refresh in
                        // finally sees a null selected object.
                        _tpsCtrlRapidEditor.ClearSelection();

                        // The caption is flipped to the opposite action, which the next click
                        // reads back. For example, after commenting, the caption becomes the
                        // uncomment text, so the next press uncomments.
                        if (comment)
                        {
                            _pbCommentText.Text = Resources.Manager.GetString("VIEWRCO_TXT_UNCOMMENTROWS");
                        }
                        else
                        {
                            _pbCommentText.Text = Resources.Manager.GetString("VIEWRCO_TXT_COMMENTROWS");
                        }
                    }
                }
                finally
                {
                    // Runs on failure too, so the picklist matches the editor even when a
                    // GeneralException propagates.
                    UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
                }
            }
            catch (Robotics.GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "ChangeCommentStm", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ChangeCommentStm", e);
            }
        }

        /// <summary>
        /// Closes the comment force dialog and is also called directly by
        /// EditPicklistCommentClicked with a synthetic answer. CtrlServer.MsgBox is cleared first,
        /// whatever the answer.
        /// </summary>
        void Comment_Ack(object sender, MessageBoxEventArgs e)
        {

            try
            {
                CtrlServer.MsgBox = null;

                if (e.DialogResult == DialogResult.Yes)
                {
                    // Only Yes forces the edit, and the state must then be the bool comment flag;
                    // a Cancel answer never reads State.
                    ChangeCommentStm((bool)e.State, true);
                }
            }
            catch (Robotics.GeneralException re)
            {
                ReturnCodeRobAPI rc = (ReturnCodeRobAPI)re.HResult;
                switch (rc)
                {
                    // A force warning is only traced, without showing a message box.
                    case ReturnCodeRobAPI.ForceWarningExists:
                        ExceptionHelp.TraceHandledSystemExceptions(this, "Comment_Ack", re);
                        break;
                    default:
                        GTPUMessageBox.Show(this, Resources.Manager.GetString("VIEWRCO_TXT_ERRCHANGETEXT"), Resources.Manager.GetString("VIEWRCO_TXT_COMMENTCAPTION"), MessageBoxIcon.Hand);
                        ExceptionHelp.TraceHandledSystemExceptions(this, "Comment_Ack", re);
                        break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(this, "Comment_Ack", ex);
            }
        }

        void EditPicklistGotoTopButtonClicked(object sender, System.EventArgs EventArgs)
        {
            try
            {
                _tpsCtrlRapidEditor.GotoTop();
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EditPicklistGotoTopButtonClicked", e);
            }
        }

        void EditPicklistCopyButtonClicked(object sender, System.EventArgs EventArgs)
        {
            try
            {
                // A selected object takes precedence over a text range; the text range is copied
                // from CtrlServer.Module.
                if (null != _tpsCtrlRapidEditor.SelectedObject)
                {
                    _commandInterface.Copy(_tpsCtrlRapidEditor.SelectedObject);
                }
                else if (null != _tpsCtrlRapidEditor.SelectedText)
                {
                    _commandInterface.CopyTextRange(CtrlServer.Module, _tpsCtrlRapidEditor.SelectedText);
                }
                UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
            }
            catch (Robotics.GeneralException re)
            {
                ReturnCodeRobAPI rc = (ReturnCodeRobAPI)re.HResult;
                switch (rc)
                {
                    // An overflowing clipboard gets its own message; every other GeneralException
                    // code shows the generic error text.
                    case ReturnCodeRobAPI.ClipBoardOverflow:
                        GTPUMessageBox.Show(this, Resources.Manager.GetString("VIEWRCO_TXT_COPYBUFFEROVERFLOW"), Resources.Manager.GetString("VIEWRCO_TXT_COPYCAPTION"), MessageBoxIcon.Hand);
                        break;
                    default:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"), Resources.Manager.GetString("VIEWRCO_TXT_COPYCAPTION"), MessageBoxIcon.Hand);
                        break;
                }
            }
            catch (Exception e)
            {
                // Any other exception is reported to the user with the no-selection message as
                // well as being handled.
                GTPUMessageBox.Show(this, Resources.Manager.GetString("VIEWRCO_TXT_COPYNOSELECTION"), Resources.Manager.GetString("VIEWRCO_TXT_COPYCAPTION"), MessageBoxIcon.Hand);
                ExceptionHelp.HandleException(this, "EditPicklistCopyButtonClicked", e);
            }
        }

        void EditPicklistGotoBottomButtonClicked(object sender, System.EventArgs EventArgs)
        {
            try
            {
                _tpsCtrlRapidEditor.GotoBottom();
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EditPicklistGotoBottomButtonClicked", e);
            }
        }

        void EditPicklistPasteButtonClicked(object sender, System.EventArgs EventArgs)
        {
            try
            {
                // Whether the click came from the paste-above button decides the side. It is
                // stored in the field so the force handlers below reuse the same side.
                this.bPasteBefore = sender.Equals(this._pbPasteAbove);
                _commandInterface.Paste(QueryMode.NormalQuery, this.bPasteBefore);
                UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
            }
            catch (Robotics.GeneralException re)
            {
                ReturnCodeRobAPI rc = (ReturnCodeRobAPI)re.HResult;
                switch (rc)
                {
                    // A force warning only refreshes the module list, without a retry or a
                    // message.
                    case ReturnCodeRobAPI.ForceWarningExists:
                        ForceUpdateModuleList();
                        break;
                    case ReturnCodeRobAPI.ForceIllegalSourcePos:
                        // An illegal source position is forced immediately by calling the close
                        // handler with a synthetic OK answer that carries the paste side as state.
                        this.PasteForceMessageBoxEventHandler(this, new MessageBoxEventArgs(DialogResult.OK, string.Empty, bPasteBefore));
                        break;
                    case ReturnCodeRobAPI.ForceNeedsConfirmation:
                        // The paste side goes in as dialog state, so
                        // PasteForceMessageBoxEventHandler repeats the paste on the same side.
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(PasteForceMessageBoxEventHandler)
                            , Resources.Manager.GetString("VIEWRCO_TXT_PASTEFORCE"), Resources.Manager.GetString("VIEWRCO_TXT_PASTECAPTION")
                            , MessageBoxIcon.Warning, MessageBoxButtons.OKCancel, out CtrlServer.MsgBox, false, bPasteBefore);
                        ExceptionHelp.HandleException(this, "EditPicklistPasteButtonClicked", re);
                        break;
                    default:
                        GTPUMessageBox.Show(this, Resources.Manager.GetString("VIEWRCO_TXT_PASTEERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PASTECAPTION"), MessageBoxIcon.Hand);
                        ExceptionHelp.HandleException(this, "EditPicklistPasteButtonClicked", re);
                        break;
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EditPicklistPasteButtonClicked", e);
            }
        }

        /// <summary>
        /// Closes the paste force dialog. OK repeats the paste with QueryMode.Force instead of
        /// ForceLastOperation; the state must be the bool paste side. The stack is cleared in
        /// finally whatever the answer or outcome.
        /// </summary>
        void PasteForceMessageBoxEventHandler(object sender, MessageBoxEventArgs e)
        {
            try
            {
                CtrlServer.MsgBox = null;
                if (DialogResult.OK == e.DialogResult)
                {
                    _commandInterface.Paste(QueryMode.Force, (bool)e.State);
                    UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
                }
            }
            catch (Robotics.GeneralException re)
            {
                GTPUMessageBox.Show(this, Resources.Manager.GetString("VIEWRCO_TXT_PASTEERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PASTECAPTION"), MessageBoxIcon.Hand);
                ExceptionHelp.HandleException(this, "PasteForceMessageBoxEventHandler", re);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "PasteForceMessageBoxEventHandler", ex);
            }
            finally
            {
                _commandInterface.ClearTextInfoExStack();
            }

        }



        void EditPicklistChangeSelectedButtonClicked(object sender, System.EventArgs EventArgs)
        {
            try
            {
                if (null != _tpsCtrlRapidEditor.SelectedObject)
                {
                    bool bChangeSelectedObject = true;
                    // A call statement is changed only if the routine lookup for it also returns a
                    // call statement. Any other returned type skips the change.
                    if (_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.CallStatement)
                    {
                        try
                        {
                            ObjectInfo objectInfo2 = CtrlServer.Module.GetObject(_tpsCtrlRapidEditor.SelectedObject.Position, ObjectDestination.CallToRoutine);
                            if ((objectInfo2.Type != ObjectType.CallStatement))
                            {
                                bChangeSelectedObject = false;
                            }
                        }
                        catch
                        {
                            //Do nothing here
                        }
                    }
                    if (bChangeSelectedObject)
                    {
                        ChangeInstruction(_tpsCtrlRapidEditor.SelectedObject.Type);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EditPicklistChangeSelectedButtonClicked", e);
            }
        }

        void EditPicklistDeleteButtonClicked(object sender, System.EventArgs EventArgs)
        {
            try
            {
                if (null != _tpsCtrlRapidEditor.SelectedObject)
                {
                    // The object's source text, trimmed, is placed into the confirmation message
                    // so the user sees what will be deleted.
                    string str = _tpsCtrlRapidEditor.GetText(_tpsCtrlRapidEditor.SelectedObject.Position);
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(DeleteMessageBoxEventHandler),
                        string.Format(Resources.Manager.GetString("VIEWRCO_TXT_DELETE_CONFIRM"), str.Trim()), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"), MessageBoxIcon.Question, MessageBoxButtons.YesNo, _tpsCtrlRapidEditor.SelectedObject);
                }
                else if (null != _tpsCtrlRapidEditor.SelectedText && TextPos.Empty != _tpsCtrlRapidEditor.SelectedText)
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(DeleteMessageBoxEventHandler),
                        Resources.Manager.GetString("VIEWRCO_TXT_DELETERANGE_CONFIRM"), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"), MessageBoxIcon.Question, MessageBoxButtons.YesNo, _tpsCtrlRapidEditor.SelectedText);
                }
                else
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_NODELETE"), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                }
            }
            catch (Exception e)
            {
                ExceptionHelp.HandleException(this, "EditPicklistDeleteButtonClicked", e);
            }
        }

        /// <summary>
        /// Runs when a delete confirmation closes. The state carries the ObjectInfo or TextPos
        /// chosen at click time, so the deletion targets what was confirmed even if the selection
        /// changed meanwhile.
        /// </summary>
        void DeleteMessageBoxEventHandler(object sender, MessageBoxEventArgs e)
        {
            try
            {
                if (e.State == null)
                {
                    // A null state is thrown and lands in the generic catch, so nothing is
                    // deleted.
                    throw new ArgumentNullException(" MessageBoxEventArgs.State is null! ");
                }
                // The confirmation uses Yes/No buttons; Yes deletes.
                if (DialogResult.Yes == e.DialogResult)
                {
                    if (e.State is ObjectInfo)
                    {
                        _commandInterface.DeleteRapidObject((ObjectInfo)e.State, QueryMode.NormalQuery);
                    }
                    else if (e.State is TextPos)
                    {
                        _commandInterface.DeleteRapidTextRange((TextPos)e.State, QueryMode.NormalQuery);
                    }
                    else
                    {
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRDELETE"), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                        throw new ArgumentException(" MessageBoxEventArgs.State is not of type ObjectInfo or TextPos! ");
                    }
                    // The editor's follow-up selection only happens after a deletion call returned
                    // without throwing.
                    _tpsCtrlRapidEditor.SelectAfterDelete();
                }
            }
            catch (Robotics.GeneralException re)
            {
                ReturnCodeRobAPI rc = (ReturnCodeRobAPI)re.HResult;
                switch (rc)
                {
                    case ReturnCodeRobAPI.ForceWarningExists:
                        ForceUpdateModuleList();
                        break;
                    // Both force codes that allow a retry open a confirmation handled by
                    // onMsgBoxAnswerForceDelete; they differ only in the message text.
                    case ReturnCodeRobAPI.ForceNeedsConfirmation:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(onMsgBoxAnswerForceDelete),
                            Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"),
                            MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out CtrlServer.MsgBox);
                        break;
                    case ReturnCodeRobAPI.ForceIllegalSourcePos:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(onMsgBoxAnswerForceDelete),
                            Resources.Manager.GetString("RAPIDEDIT_TXT_SRCPOS_ILLEGAL"), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"),
                            MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out CtrlServer.MsgBox);
                        break;
                    default:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRDELETE"), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                        break;
                }
                ExceptionHelp.HandleException(this, "DeleteMessageBoxEventHandler", re);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "DeleteMessageBoxEventHandler", ex);
            }

        }
        /// <summary>
        /// Closes a cut force dialog, stored in CtrlServer.MsgBox, which is cleared first. OK
        /// replays the recorded operation, clears the selection and refreshes the picklist; the
        /// stack is cleared in finally either way.
        /// </summary>
        void onMsgBoxAnswerForceCut(object sender, MessageBoxEventArgs e)
        {
            try
            {
                CtrlServer.MsgBox = null;
                if (DialogResult.OK == e.DialogResult)
                {
                    _commandInterface.ForceLastOperation();
                    _tpsCtrlRapidEditor.ClearSelection();
                    UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
                }
            }
            catch (Robotics.GeneralException re)
            {
                ReturnCodeRobAPI rc = (ReturnCodeRobAPI)re.HResult;
                switch (rc)
                {
                    // A force warning raised by the forced cut only refreshes the module list;
                    // every other code shows the cut error.
                    case ReturnCodeRobAPI.ForceWarningExists:
                        ForceUpdateModuleList();
                        break;
                    default:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCUT"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                        break;
                }
                ExceptionHelp.HandleException(this, "onMsgBoxAnswerForceCut", re);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "onMsgBoxAnswerForceCut", ex);
            }
            finally
            {
                _commandInterface.ClearTextInfoExStack();
            }

        }

        /// <summary>
        /// Same pattern as onMsgBoxAnswerForceCut for deletes. OK replays the delete recorded by
        /// DeleteMessageBoxEventHandler through ForceLastOperation, then clears the selection and
        /// refreshes the picklist.
        /// </summary>
        void onMsgBoxAnswerForceDelete(object sender, MessageBoxEventArgs e)
        {
            try
            {
                CtrlServer.MsgBox = null;
                if (DialogResult.OK == e.DialogResult)
                {
                    _commandInterface.ForceLastOperation();
                    _tpsCtrlRapidEditor.ClearSelection();
                    UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
                }
            }
            catch (Robotics.GeneralException re)
            {
                ReturnCodeRobAPI rc = (ReturnCodeRobAPI)re.HResult;
                switch (rc)
                {
                    case ReturnCodeRobAPI.ForceWarningExists:
                        ForceUpdateModuleList();
                        break;
                    default:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_ERRDELETE"), Resources.Manager.GetString("VIEWRCO_TXT_DELETECAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
                        break;
                }
                ExceptionHelp.HandleException(this, "onMsgBoxAnswerForceDelete", re);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "onMsgBoxAnswerForceDelete", ex);
            }
            finally
            {
                // DeleteMessageBoxEventHandler leaves the stack as it is, so it is cleared here
                // once the forced delete has finished or been cancelled.
                _commandInterface.ClearTextInfoExStack();
            }
        }
        #endregion
    }
}
