/*
 * Runs the RAPID editor's edit commands (undo, redo, cut, in-place text change through an
 * AlphaPad, build, mirror) and reads alternative move-type settings from controller configuration.
 * Most commands first call _commandInterface with QueryMode.asyncMethod. On a GeneralException,
 * the HResult cast to ReturnCodeRobAPI picks the next step: retry at once through a "force" answer
 * handler given a made-up OK, ask the user with an OK/Cancel box whose answer handler does the
 * forced retry, or show an error. CtrlServer.MsgBox holds the open question box, and each answer
 * handler clears it first. For the text change, _abcColumn and _alphaPad carry state from the
 * button click through alpha_Closing and MessageBoxEventHandlerForceABC to alpha_Closed.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using static DRAVEVIO.Robotics.Dcl.Rapid.Instruction;
    using DRAVEVIO.Robotics.Tps;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.Tps.Windows.Forms.Skins;
    using System;
    using System.ComponentModel;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Windows.Forms;

    public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
    {
        /// <summary>
        /// Answer handler for a three-button box whose button captions come from
        /// _strArrAboveOrBelow. The caption at index 2 does nothing. Index 0 inserts
        /// _textCollection with ReplaceMode.addInstruction. Any other caption, such as index 1,
        /// inserts with ReplaceMode.beforePosition.
        /// </summary>
        private void MsgBox_AddInstruction(object sender, MessageBoxEventArgs e)
        {
            try
            {
                try
                {
                    // MsgBox is cleared before inserting, so the control no longer refers to the
                    // closed box even if InsertInstruction throws.
                    this.CtrlServer.MsgBox = null;
                    if (e.ButtonText != this._strArrAboveOrBelow[2])
                    {
                        ReplaceMode replaceMode = ReplaceMode.beforePosition;
                        if (e.ButtonText == this._strArrAboveOrBelow[0])
                        {
                            replaceMode = ReplaceMode.addInstruction;
                        }
                        this.InsertInstruction(replaceMode, this._textCollection);
                    }
                }
                catch (GeneralException generalException)
                {
                    // A GeneralException from the insert goes to ReThrowException; anything thrown
                    // from there, or any other exception, lands in the outer catch and is reported
                    // through HandleException.
                    ExceptionHelp.ReThrowException(this, "MsgBox_AddInstruction", generalException);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "MsgBox_AddInstruction", exception);
            }
        }

        /// <summary>
        /// First redo attempt uses plain asyncMethod. UpdateCommands refreshes the command states
        /// only when that call returns normally; failures are routed through the switch below.
        /// </summary>
        private void EditPicklistRedoButtonClicked(object sender, EventArgs EventArgs)
        {
            try
            {
                this._commandInterface.Redo(QueryMode.asyncMethod);
                this.UpdateCommands(null, null);
            }
            catch (GeneralException generalException)
            {
                // IllegalErrorHanding, alone or combined with LohError, skips the question and
                // forces the redo at once by calling the answer handler with a made-up OK and a
                // null sender. InvalidArgument asks the user first. Every other code shows the
                // generic error box under the redo caption.
                switch (((ReturnCodeRobAPI) generalException.HResult))
                {
                    case ReturnCodeRobAPI.IllegalErrorHanding:
                    case (ReturnCodeRobAPI.IllegalErrorHanding | ReturnCodeRobAPI.LohError):
                        this.ForceRedoMessageBoxAnswer(null, new MessageBoxEventArgs(DialogResult.OK, string.Empty));
                        break;

                    case ReturnCodeRobAPI.InvalidArgument:
                        // The box is stored in CtrlServer.MsgBox through the out argument, so
                        // ForceRedoMessageBoxAnswer can clear it when answered. The exception is
                        // still reported while the question stays open.
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.ForceRedoMessageBoxAnswer), Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDREDO"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out this.CtrlServer.MsgBox, new object[0]);
                        ExceptionHelp.HandleException(this, "EditPicklistRedoButtonClicked", generalException);
                        break;

                    default:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDREDO"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
                        ExceptionHelp.HandleException(this, "EditPicklistRedoButtonClicked", generalException);
                        break;
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "EditPicklistRedoButtonClicked", exception);
            }
        }

        /// <summary>
        /// Shared by the question box and the direct call from EditPicklistRedoButtonClicked. Only
        /// OK retries, adding syncUserMethod to asyncMethod and then refreshing commands. Cancel
        /// only clears MsgBox.
        /// </summary>
        private void ForceRedoMessageBoxAnswer(object sender, MessageBoxEventArgs e)
        {
            try
            {
                this.CtrlServer.MsgBox = null;
                if (e.DialogResult == DialogResult.OK)
                {
                    this._commandInterface.Redo(QueryMode.asyncMethod | QueryMode.syncUserMethod);
                    this.UpdateCommands(null, null);
                }
            }
            catch (GeneralException generalException)
            {
                // A failed forced redo is not retried again; the user sees the generic error box
                // and the exception is reported.
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDREDO"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
                ExceptionHelp.HandleException(this, "ForceRedoMessageBoxAnswer", generalException);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "ForceRedoMessageBoxAnswer", exception);
            }
        }

        /// <summary>
        /// Follows the same code-to-action routing as redo. However, UpdateCommands is not called
        /// after a successful undo, either here or in ForceUndoMessageBoxAnswer.
        /// </summary>
        private void EditPicklistUndoButtonClicked(object sender, EventArgs EventArgs)
        {
            try
            {
                this._commandInterface.Undo(QueryMode.asyncMethod);
            }
            catch (GeneralException generalException)
            {
                switch (((ReturnCodeRobAPI) generalException.HResult))
                {
                    case ReturnCodeRobAPI.IllegalErrorHanding:
                    case (ReturnCodeRobAPI.IllegalErrorHanding | ReturnCodeRobAPI.LohError):
                        this.ForceUndoMessageBoxAnswer(null, new MessageBoxEventArgs(DialogResult.OK, string.Empty));
                        break;

                    case ReturnCodeRobAPI.InvalidArgument:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.ForceUndoMessageBoxAnswer), Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDUNDO"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out this.CtrlServer.MsgBox, new object[0]);
                        ExceptionHelp.HandleException(this, "EditPicklistUndoButtonClicked", generalException);
                        break;

                    default:
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDUNDO"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
                        ExceptionHelp.HandleException(this, "EditPicklistUndoButtonClicked", generalException);
                        break;
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "EditPicklistUndoButtonClicked", exception);
            }
        }

        /// <summary>
        /// Forced undo: runs only on OK, with syncUserMethod added to asyncMethod. Cancel just
        /// clears the stored box.
        /// </summary>
        private void ForceUndoMessageBoxAnswer(object sender, MessageBoxEventArgs e)
        {
            try
            {
                this.CtrlServer.MsgBox = null;
                if (e.DialogResult == DialogResult.OK)
                {
                    this._commandInterface.Undo(QueryMode.asyncMethod | QueryMode.syncUserMethod);
                }
            }
            catch (GeneralException generalException)
            {
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDUNDO"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
                ExceptionHelp.HandleException(this, "ForceUndoMessageBoxAnswer", generalException);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "ForceUndoMessageBoxAnswer", exception);
            }
        }

        /// <summary>
        /// A selected object wins over selected text. When neither is set, nothing is cut, but the
        /// selection is still cleared and the picklist refreshed.
        /// </summary>
        private void EditPicklistCutButtonClicked(object sender, EventArgs EventArgs)
        {
            try
            {
                try
                {
                    if (this._tpsCtrlRapidEditor.SelectedObject != null)
                    {
                        this._commandInterface.Cut(this._tpsCtrlRapidEditor.SelectedObject, QueryMode.asyncMethod);
                    }
                    else if (this._tpsCtrlRapidEditor.SelectedText != null)
                    {
                        this._commandInterface.CutTextRange(this._tpsCtrlRapidEditor.SelectedText, QueryMode.asyncMethod);
                    }
                    // The selection is cleared before the picklist update, so UpdateEditPickList
                    // receives SelectedObject as read after the clear.
                    this._tpsCtrlRapidEditor.ClearSelection();
                    this.UpdateEditPickList(this._tpsCtrlRapidEditor.SelectedObject);
                }
                catch (GeneralException generalException)
                {
                    // Unlike undo and redo, no code forces the cut at once. IllegalErrorHanding
                    // and InvalidArgument both ask through onMsgBoxAnswerForceCut, each with its
                    // own message. BOFEdit reloads the module list silently.
                    // StkOverflowInInternalCalc shows a box with no answer handler. The
                    // GeneralException is not passed to HandleException here.
                    switch (((ReturnCodeRobAPI) generalException.HResult))
                    {
                        case ReturnCodeRobAPI.IllegalErrorHanding:
                            GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.onMsgBoxAnswerForceCut), Resources.Manager.GetString("RAPIDEDIT_TXT_SRCPOS_ILLEGAL"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCUT"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out this.CtrlServer.MsgBox, new object[0]);
                            break;

                        case ReturnCodeRobAPI.InvalidArgument:
                            GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.onMsgBoxAnswerForceCut), Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCUT"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out this.CtrlServer.MsgBox, new object[0]);
                            break;

                        case ReturnCodeRobAPI.BOFEdit:
                            this.ForceUpdateModuleList();
                            break;

                        case ReturnCodeRobAPI.StkOverflowInInternalCalc:
                            GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_CUTBUFFEROVERFLOW"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCUT"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
                            break;

                        default:
                            GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"), Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCUT"), MessageBoxIcon.Hand, MessageBoxButtons.OK, new object[0]);
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "EditPicklistCutButtonClicked", exception);
            }
        }

        /// <summary>
        /// Switches the editor back to single-object selection.
        /// </summary>
        private void EditPickListSelectSingleClicked(object sender, EventArgs e)
        {
            try
            {
                this.SetMultiLineSelection(false);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "EditPickListSelectSingleClicked", exception);
            }
        }

        /// <summary>
        /// Switches the editor to range selection across several lines.
        /// </summary>
        private void EditPickListSelectRangeClicked(object sender, EventArgs e)
        {
            try
            {
                this.SetMultiLineSelection(true);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "EditPickListSelectRangeClicked", exception);
            }
        }

        /// <summary>
        /// Common "no change" error box for the AlphaPad edit path; shown when there is nothing to
        /// edit or when applying the edit fails.
        /// </summary>
        private void ShowErrorMessage()
        {
            GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_NOCHANGE"), Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK, new object[0]);
        }

        /// <summary>
        /// Opens an AlphaPad filled with the selected code so the user can retype it. It needs both
        /// SelectedText and a SelectedObject with a Position; with text but no usable object, the
        /// error box is shown instead. If SelectedText is null, nothing happens.
        /// </summary>
        private void EditPicklistABCButtonClicked(object sender, EventArgs EventArgs)
        {
            try
            {
                if ((this._tpsCtrlRapidEditor != null) && (this._tpsCtrlRapidEditor.SelectedText != null))
                {
                    string text = string.Empty;
                    ObjectInfo selectedObject = this._tpsCtrlRapidEditor.SelectedObject;
                    if ((selectedObject != null) && (selectedObject.Position != null))
                    {
                        TextPos position = selectedObject.Position;
                        // _abcColumn records where the replacement will start, and alpha_Closing
                        // and the force handler read it back. It is 1 for a statement, or the
                        // object's own start column otherwise.
                        this._abcColumn = 1;
                        if (selectedObject.Type == ObjectType.Statement)
                        {
                            // For a statement, only its first row is edited; a statement starting
                            // on row 12 loads GetText(12, 12), and alpha_Closing replaces row 12
                            // from column 1.
                            text = this.CtrlServer.Module.GetText(position.StartRow, position.StartRow);
                        }
                        else
                        {
                            text = this.CtrlServer.Module.GetText(position);
                            // Tabs and line breaks become spaces so a multi-row selection shows as
                            // one line in the pad; Trim then drops the leading indent.
                            text = text.Replace('\t', ' ');
                            text = text.Replace('\n', ' ');
                            this._abcColumn = position.StartColumn;
                        }
                        AlphaPad pad = new AlphaPad();
                        pad.SelectedText = text.Trim();
                        // Closing applies the edit and can keep the pad open; Closed disposes it.
                        pad.Closing += new CancelEventHandler(this.alpha_Closing);
                        pad.Closed += new EventHandler(this.alpha_Closed);
                        pad.ShowMe(this);
                    }
                    else
                    {
                        this.ShowErrorMessage();
                    }
                }
            }
            catch (Exception exception)
            {
                this.ShowErrorMessage();
                ExceptionHelp.HandleException(this, "EditPicklistABCButtonClicked", exception);
            }
        }

        /// <summary>
        /// Runs before the pad closes and applies the typed text. Setting e.Cancel keeps the pad
        /// open so the user can correct the input. Empty text returns at once and lets the pad
        /// close with no change. Only DialogResult.OK applies the edit.
        /// </summary>
        private void alpha_Closing(object sender, CancelEventArgs e)
        {
            string str = string.Empty;
            AlphaPad pad = null;
            try
            {
                pad = (AlphaPad)sender;
                if (pad.SelectedText == string.Empty)
                {
                    return;
                }
                str = pad.SelectedText;
                if (pad.DialogResult == DialogResult.OK)
                {
                    TextPos range;
                    if (this._tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.Statement)
                    {
                        // A statement gets a trailing newline, and its range runs from _abcColumn
                        // on the start row to end column -1 on that same row. For a statement on
                        // row 12 the range is (12, 1) to (12, -1).
                        str = str + "\n";
                        range = new TextPos(this._tpsCtrlRapidEditor.SelectedObject.Position.ModuleInfo, this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow, this._abcColumn, this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow, -1);
                    }
                    else
                    {
                        // Any other object is replaced over exactly the span it occupied.
                        range = new TextPos(this._tpsCtrlRapidEditor.SelectedObject.Position.ModuleInfo, this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow, this._tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, this._tpsCtrlRapidEditor.SelectedObject.Position.EndRow, this._tpsCtrlRapidEditor.SelectedObject.Position.EndColumn);
                    }
                    this._commandInterface.ReplaceText(range, str);
                    // Reselects at the range start with nextToken set, so MakeSelection moves the
                    // cursor past any indent onto the first token.
                    this.MakeSelection(range.StartRow, range.StartColumn, true);
                    this.UpdateEditPickList(this._tpsCtrlRapidEditor.SelectedObject);
                }
            }
            catch (GeneralException generalException)
            {
                // IllegalErrorHanding and BOFEdit force the replace at once with a null sender, so
                // CloseAlphaPad is not called and the pad closes normally. BOFEdit also reloads
                // the module list. InvalidArgument asks first and keeps the pad open. The
                // IllegalErrorHanding and LohError combination shows the syntax-error message and
                // keeps the pad open, as does any other code.
                switch (((ReturnCodeRobAPI) generalException.HResult))
                {
                    case ReturnCodeRobAPI.IllegalErrorHanding:
                        // The column goes along as the event state, which
                        // MessageBoxEventHandlerForceABC casts back to int for reselection.
                        this.MessageBoxEventHandlerForceABC(null, new MessageBoxEventArgs(DialogResult.OK, string.Empty, this._abcColumn));
                        break;

                    case ReturnCodeRobAPI.InvalidArgument:
                        // _abcColumn is passed as the box's extra argument, matching the direct
                        // calls that pass it as the event state.
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBoxEventHandlerForceABC), Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out this.CtrlServer.MsgBox, new object[] { this._abcColumn });
                        e.Cancel = true;
                        // The open pad is kept in _alphaPad so the force handler can close it
                        // after the user answers OK.
                        this._alphaPad = pad;
                        break;

                    case ReturnCodeRobAPI.BOFEdit:
                        this.MessageBoxEventHandlerForceABC(null, new MessageBoxEventArgs(DialogResult.OK, string.Empty, this._abcColumn));
                        this.ForceUpdateModuleList();
                        break;

                    case (ReturnCodeRobAPI.IllegalErrorHanding | ReturnCodeRobAPI.LohError):
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.MessageBox_Closed), Resources.Manager.GetString("VIEWRCO_TXT_NOCHANGESYNTAXERR"), Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"), MessageBoxIcon.Exclamation, MessageBoxButtons.OK, new object[0]);
                        e.Cancel = true;
                        break;

                    default:
                        this.ShowErrorMessage();
                        e.Cancel = true;
                        break;
                }
                // GeneralExceptions are only traced as handled here; the user has already seen a
                // box or had the edit forced.
                ExceptionHelp.TraceHandledSystemExceptions(this, "alpha_Closing", generalException);
            }
            catch (Exception exception)
            {
                // Any other failure keeps the pad open and shows the generic error.
                e.Cancel = true;
                this.ShowErrorMessage();
                ExceptionHelp.TraceHandledSystemExceptions(this, "alpha_Closing", exception);
            }
        }

        /// <summary>
        /// Disposes the pad however it closed. The finally block always clears _alphaPad, so
        /// CloseAlphaPad will not act on a disposed pad.
        /// </summary>
        private void alpha_Closed(object sender, EventArgs e)
        {
            AlphaPad pad = null;
            try
            {
                pad = sender as AlphaPad;
                if (pad != null)
                {
                    pad.Dispose();
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "alpha_Closed", exception);
            }
            finally
            {
                this._alphaPad = null;
            }
        }

        /// <summary>
        /// With nextToken set, the column is moved onto the first token. This is done only when the
        /// row has a non-empty indent. For a column inside that indent, with an indent of length 4
        /// and column 2, the column becomes 5. Otherwise, the whitespace at the start of the text
        /// from the column to the row end is skipped: column 10 with two leading spaces there gives
        /// 12.
        /// </summary>
        private void MakeSelection(int row, int column, bool nextToken)
        {
            try
            {
                if (nextToken)
                {
                    string rowIndent = this._tpsCtrlRapidEditor.GetRowIndent(row);
                    if (!string.IsNullOrEmpty(rowIndent))
                    {
                        if (column <= rowIndent.Length)
                        {
                            column = rowIndent.Length + 1;
                        }
                        else
                        {
                            string indent = StringOperations.GetIndent(this.CtrlServer.Module.GetText(new TextPos(row, column, row, -1)));
                            if (!string.IsNullOrEmpty(indent))
                            {
                                column += indent.Length;
                            }
                        }
                    }
                }
                this._tpsCtrlRapidEditor.SelectRapidObject(row, column, true);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "MakeSelection", exception);
            }
        }

        /// <summary>
        /// The result is set to Cancel before closing. If alpha_Closing runs for this close, it
        /// then skips the replacement, because it only acts on OK, so the forced edit is not
        /// applied twice.
        /// </summary>
        private void CloseAlphaPad()
        {
            try
            {
                if (this._alphaPad != null)
                {
                    this._alphaPad.DialogResult = DialogResult.Cancel;
                    this._alphaPad.CloseMe();
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "CloseAlphaPad", exception);
            }
        }

        /// <summary>
        /// On OK, ForceLastOperation repeats the rejected operation. The sender is non-null only
        /// when this runs as the answer to the InvalidArgument question, which is the only case
        /// where the pad was kept open, so only then is it closed.
        /// </summary>
        private void MessageBoxEventHandlerForceABC(object sender, MessageBoxEventArgs e)
        {
            try
            {
                this.CtrlServer.MsgBox = null;
                if (e.DialogResult == DialogResult.OK)
                {
                    this._commandInterface.ForceLastOperation();
                    if (sender != null)
                    {
                        this.CloseAlphaPad();
                    }
                    // The column comes from e.State and is reapplied on the selected object's
                    // start row.
                    int column = (int) e.State;
                    if ((this._tpsCtrlRapidEditor.SelectedObject != null) && (this._tpsCtrlRapidEditor.SelectedObject.Position != null))
                    {
                        int startRow = this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow;
                        this.MakeSelection(startRow, column, true);
                    }
                }
                // The picklist is refreshed whether the answer was OK or Cancel.
                this.UpdateEditPickList(this._tpsCtrlRapidEditor.SelectedObject);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "MessageBoxEventHandlerForceABC", exception);
            }
            finally
            {
                // ClearTextInfoExStack runs on every path, including Cancel and failure.
                this._commandInterface.ClearTextInfoExStack();
            }
        }

        /// <summary>
        /// On success, error marks are cleared, the editor is redrawn, and a success box is shown.
        /// On a GeneralException, the build errors are read back, and only those whose module name
        /// matches the current module are marked and selected.
        /// </summary>
        private void EditPicklistBuildModuleClicked(object sender, EventArgs EventArgs)
        {
            try
            {
                try
                {
                    this.CtrlServer.Task.Build();
                    this._tpsCtrlRapidEditor.ClearErrors();
                    this._tpsCtrlRapidEditor.Invalidate();
                    string buildPrgIsOk = Resources.Manager.GetString("RAPIDEDIT_TXT_BUILDPRGOK");
                    string buildPrg = Resources.Manager.GetString("RAPIDEDIT_TXT_BUILDPRG");
                    GTPUMessageBox.Show(this, null, buildPrgIsOk, buildPrg, MessageBoxIcon.Asterisk, MessageBoxButtons.OK, new object[0]);
                }
                catch (GeneralException generalException)
                {
                    BuildError[] buildErrors = this.CtrlServer.Task.GetBuildErrors();
                    if (buildErrors.Length > 0)
                    {
                        foreach (BuildError error in buildErrors)
                        {
                            if (error.Module == this.CtrlServer.Module.Name)
                            {
                                this._tpsCtrlRapidEditor.SetError(error);
                                // Each matching error is marked and selected with the first flag
                                // false. Afterwards, the first error in the list gets a final
                                // selection with that flag true, but only if it belongs to this
                                // module.
                                this._tpsCtrlRapidEditor.SelectRapidObject(error.Line, error.Column, false, true);
                            }
                        }
                        if (buildErrors[0].Module == this.CtrlServer.Module.Name)
                        {
                            this._tpsCtrlRapidEditor.SelectRapidObject(buildErrors[0].Line, buildErrors[0].Column, true, true);
                        }
                    }
                    // The module list is reloaded and the exception reported, whether or not any
                    // error matched this module.
                    this.ForceUpdateModuleList();
                    ExceptionHelp.HandleException(this, "EditPicklistBuildModuleClicked", generalException);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "EditPicklistBuildModuleClicked", exception);
            }
        }

        /// <summary>
        /// Opens the mirror dialog for the current task's URL; its result is handled in
        /// mirrUI_Closed.
        /// </summary>
        private void EditPicklistMirrorClicked(object sender, EventArgs EventArgs)
        {
            try
            {
                TpsCtrlMirror control = new TpsCtrlMirror(this.CtrlServer.Task.Info.Url);
                control.Closed += new EventHandler(this.mirrUI_Closed);
                control.ShowMe(this);
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "EditPicklistMirrorClicked", exception);
            }
        }

        /// <summary>
        /// On OK, the module list is reloaded and the module whose name equals NewModuleName
        /// becomes current. If several match, the last one set wins; if none match, the current
        /// module stays. The editor is then told the program changed. The dialog is disposed in the
        /// finally block whatever the result.
        /// </summary>
        private void mirrUI_Closed(object sender, EventArgs e)
        {
            TpsCtrlMirror mirror = null;
            try
            {
                mirror = (TpsCtrlMirror)sender;
                if (mirror.DialogResult == DialogResult.OK)
                {
                    this.CtrlServer.UpdateModuleList();
                    foreach (RobSymbolDynamic symbol in this.CtrlServer.Modules)
                    {
                        ModuleInfo module = new ModuleInfo(symbol);
                        if (module.Name.Equals(mirror.NewModuleName))
                        {
                            this.CtrlServer.SetModule(module);
                        }
                    }
                    this._tpsCtrlRapidEditor.ProgramChanged(null, null);
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "mirrUI_Closed", exception);
            }
            finally
            {
                if (mirror != null)
                {
                    mirror.Dispose();
                }
                mirror = null;
            }
        }

        /// <summary>
        /// Returns the cached array once it is set. On the first call, it reads the children of the
        /// MMC_CHANGE_MOTION_MODE configuration node and builds one entry per child. For a child
        /// named X, it reads .../X/shift_name, .../X/shift_mode and .../X/param_restr.
        /// </summary>
        private AltMoveTypeData[] GetCfgMoveTypeAlt()
        {
            if (this._altMoveTypeDatas != null)
            {
                return this._altMoveTypeDatas;
            }
            ObjectBrowser browser = null;
            DRAVEVIO.Robotics.Dcl.Cfg.Cfg cfg = null;
            RobObjectInfo[] objArray = null;
            try
            {
                browser = new ObjectBrowser();
                cfg = new DRAVEVIO.Robotics.Dcl.Cfg.Cfg();
                using (cfg)
                {
                    using (browser)
                    {
                        browser.Url = DclBase.ControllerUrl + "/CONFIG/MMC/MMC_CHANGE_MOTION_MODE";
                        browser.GetChildren(ref objArray);
                        // The array length follows the child count, and index walks it in step
                        // with the loop.
                        this._altMoveTypeDatas = new AltMoveTypeData[objArray.Length];
                        int index = 0;
                        foreach (RobObjectInfo info in objArray)
                        {
                            this._altMoveTypeDatas[index] = new AltMoveTypeData();
                            this._altMoveTypeDatas[index].OriginalInstructionName = info.Name;
                            string outData = string.Empty;
                            string str2 = string.Empty;
                            string str3 = string.Empty;
                            cfg.ReadData(DclBase.ControllerUrl + "/CONFIG/MMC/MMC_CHANGE_MOTION_MODE/" + info.Name + "/shift_name", out outData);
                            cfg.ReadData(DclBase.ControllerUrl + "/CONFIG/MMC/MMC_CHANGE_MOTION_MODE/" + info.Name + "/shift_mode", out str2);
                            cfg.ReadData(DclBase.ControllerUrl + "/CONFIG/MMC/MMC_CHANGE_MOTION_MODE/" + info.Name + "/param_restr", out str3);
                            this._altMoveTypeDatas[index].AltInstructionName = outData;
                            // Only "lin" and "joint" set a type label, each from its own resource
                            // key; any other shift_mode value leaves AltTypeLabel unset.
                            if (str2 == "lin")
                            {
                                this._altMoveTypeDatas[index].AltTypeLabel = Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRTYPELINEAR");
                            }
                            else if (str2 == "joint")
                            {
                                this._altMoveTypeDatas[index].AltTypeLabel = Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRTYPEJOINT");
                            }
                            // param_restr is parsed only when non-empty; empty text leaves
                            // AltParamRestriction at its default. Text that int.Parse rejects
                            // throws, and the catch below handles it.
                            if (str3.Length > 0)
                            {
                                this._altMoveTypeDatas[index].AltParamRestriction = int.Parse(str3);
                            }
                            index++;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures go to GenerateException under the tag "CfgMoveType". If that call
                // returns, the method returns whatever the cache field holds at that point.
                ExceptionHelp.GenerateException(this, "CfgMoveType", exception);
            }
            return this._altMoveTypeDatas;
        }
    }
}
