/*
 * Handles the RAPID editor control's picklist commands and program-pointer actions. The picklist
 * handlers clear or mark the selection, or look up the symbol under the selection through
 * CtrlServer and open a value editor, an array element list or the EditPicklistABCButtonClicked
 * fallback; the Closed handlers of those dialogs write back accepted values and dispose the
 * dialog. The warn-at-start path answers a reflected TAF message by comparing the program pointer,
 * the motion pointer and the cursor, and posts a warning box through BeginInvoke when they
 * disagree. The move-PP handlers reset or set the task's program pointer, turn controller error
 * codes into message boxes and redraw the pointer in the editor.
 */
namespace DRAVEVIO.Robotics.Tps.Controls {
    using System;
    using System.Resources;
    using System.Text;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Controllers.RapidDomain;
    using DRAVEVIO.Robotics.Controllers.Messaging;
    using DRAVEVIO.Robotics.Dcl;
    using static DRAVEVIO.Robotics.Dcl.Controller;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using DRAVEVIO.Robotics.Tps;
    using DRAVEVIO.Robotics.Tps.Controls;
    using DRAVEVIO.Robotics.Tps.RapidTextBox;
    using DRAVEVIO.Robotics.Tps.Rapid;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;

    /// <summary>
    /// RAPID editor control.
    /// </summary>
    public partial class TpsCtrlRapidBase : TpsControl {

        #region event handlers
        /// <summary>
        /// Event handler for the click here event of the picklist.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="EventArgs">Used to send some data.</param>
        private void EditPicklistMarkButtonClicked(object sender, System.EventArgs EventArgs) {
            // Clears the marking, then docks a message box beside the editor and disables the
            // command bar while it is shown.
            try {
               // Clear the marked area...
                _tpsCtrlRapidEditor.ClearSelection();
                // Invalidate repaints the editor so the cleared marking disappears before the
                // docked box covers the screen.
                _tpsCtrlRapidEditor.Invalidate();

               // Open modal message box...
                _tpsCtrlDockedMessageBox = new TpsCtrlDockedMessageBox();
                // The box fills the strip to the right of the editor; for example, a control 640
                // wide with a 480-wide editor gives a box 160 wide, as tall as the editor.
                _tpsCtrlDockedMessageBox.Location = new System.Drawing.Point(_tpsCtrlRapidEditor.Right, _tpsCtrlRapidEditor.Top);
                _tpsCtrlDockedMessageBox.Size = new System.Drawing.Size(this.Width - _tpsCtrlRapidEditor.Width, _tpsCtrlRapidEditor.Height);
                // Closing goes to CloseDockedMessageBox; nothing in this method re-enables
                // _cmdBar, so any restoring has to happen there or elsewhere.
                _tpsCtrlDockedMessageBox.Closing += new System.EventHandler(CloseDockedMessageBox);
                this.Controls.Add(_tpsCtrlDockedMessageBox);
                // BringToFront puts the box above the editor in z-order so it is visible and gets
                // input.
                _tpsCtrlDockedMessageBox.BringToFront();
                _cmdBar.Enabled = false;
            }
            catch (System.Exception exc) {
                // Failures are reported through ExceptionHelp under the handler's name rather than
                // leaving the UI event.
                ExceptionHelp.HandleException(this, "EditPicklistMarkButtonClicked", exc);
            }
        }

        /// <summary>
        /// Event handler for the click here event of the picklist.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="EventArgs">Used to send some data.</param>
        private void EditPicklistSelectNoneButtonClicked(object sender, System.EventArgs EventArgs) {
            // Only clears the selection; unlike the mark handler it does not call Invalidate.
            try {
                _tpsCtrlRapidEditor.ClearSelection();
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "EditPicklistSelectNoneButtonClicked", exc);
            }
        }

        /// <summary>
        /// Event handler for the click here event of the picklist.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="EventArgs">Used to send some data.</param>
        private void EditPicklistViewValueButtonClicked(object sender, System.EventArgs EventArgs) {
            // Declared outside the try so both catch blocks can dispose a dialog that was created
            // before the failure.
            TpsCtrlRapidDataEditValue tpsCtrlRapidDataEditValue = null;
            try {
                // Nothing happens when no object is selected.
                if (_tpsCtrlRapidEditor.SelectedObject != null) {
                    // The selection's start and end rows and columns plus its module form the
                    // TextPos used to find the symbol under the selection.
                    int sr = _tpsCtrlRapidEditor.SelectedText.StartRow;
                    int sc = _tpsCtrlRapidEditor.SelectedText.StartColumn;
                    int er = _tpsCtrlRapidEditor.SelectedText.EndRow;
                    int ec = _tpsCtrlRapidEditor.SelectedText.EndColumn;

                    ModuleInfo mi = _tpsCtrlRapidEditor.SelectedText.ModuleInfo;
                    TextPos tp = new TextPos(mi, sr, sc, er, ec);

                    // A null symbol ends the handler without showing anything.
                    SymbolInfo si = CtrlServer.Module.GetSymbol(tp);
                    if (si != null) {
                        // The current statement-list extension is stored on CtrlServer before any
                        // editor is opened.
                        CtrlServer.PrevSmtListExtension = _commandInterface.GetStatementListExtension();

                        // Symbols with a type are read as live data through their URL; typeless
                        // symbols fall to the robtarget/jointtarget text branch below.
                        if (si.Type != SymbolType.None) {
                            RobSymbolDynamic symbol = CtrlServer.Rapid.GetRobSymbolDynamic(si.Url);
                            RapidDataInfo rdi = new RapidDataInfo(symbol);
                            // Arrays go to the element list; two-dimensional arrays pass through
                            // this branch without any dialog.
                            if (rdi.IsArray) {
                               // Array but not two-dim array...
                                if(rdi.SymbolType != SymbolType.RDTwoDimensionalArray) {
                                    // An earlier element list is disposed and replaced, so only
                                    // one list is open and subscribed at a time.
                                    if (rdArrElements != null) {
                                        rdArrElements.Dispose();
                                        rdArrElements = null;
                                    }
                                    rdArrElements = new TpsCtrlRapidDataArrayElements();
                                    // Both events are wired before Init and ShowMe; picking an
                                    // item opens a value editor in
                                    // rdArrElements_SelectedArrayItemChanged.
                                    rdArrElements.Closed += new System.EventHandler(rdArrElements_Closed);
                                    rdArrElements.SelectedArrayItemChanged += new System.EventHandler(rdArrElements_SelectedArrayItemChanged);
                                    rdArrElements.Init(rdi);
                                    rdArrElements.ShowMe(this);
                                }
                            } else {
                                // Scalar data open a value editor whose Closed handler,
                                // RapidDataEdit_Closed, reloads the program on OK and disposes the
                                // dialog.
                                tpsCtrlRapidDataEditValue = new TpsCtrlRapidDataEditValue();
                                tpsCtrlRapidDataEditValue.Init(rdi, false);
                                tpsCtrlRapidDataEditValue.Closed += new System.EventHandler(this.RapidDataEdit_Closed);
                                tpsCtrlRapidDataEditValue.ShowMe(this);
                            }
                        }
                        // Check if selected object is a robtarget or jointtarget
                        else if (_tpsCtrlRapidEditor.SelectedObject.DataType.IndexOf("robtarget") != -1 || _tpsCtrlRapidEditor.SelectedObject.DataType.IndexOf("jointtarget") != -1) {
                            // retrieve value string
                            string str = CtrlServer.Module.GetText(_tpsCtrlRapidEditor.SelectedObject.Position);
                            // The type check above is a substring test, so any DataType containing
                            // "robtarget" or "jointtarget" qualifies; the raw text at the selected
                            // position is handed to the editor together with that type.
                            try {
                                tpsCtrlRapidDataEditValue = new TpsCtrlRapidDataEditValue();
                                tpsCtrlRapidDataEditValue.Initialize(str, _tpsCtrlRapidEditor.SelectedObject.DataType, "*");
                                // This path closes into ChangeInstructionDialog_Closed, not
                                // RapidDataEdit_Closed.
                                tpsCtrlRapidDataEditValue.Closed += new System.EventHandler(this.ChangeInstructionDialog_Closed);

                                tpsCtrlRapidDataEditValue.ShowMe(this);
                            }
                            catch (Exception x) {
                                // If the editor cannot take the text, the failure is only traced,
                                // the half-built dialog is disposed and
                                // EditPicklistABCButtonClicked is called with null arguments
                                // instead.
                                string[] logText = new string[1];
                                logText[0] = string.Format(" Failed to open TpsCtrlRapidDataEditValue with string '{0}'. Open AlphaPad.", str);
                                ExceptionHelp.TraceHandledSystemExceptions(this, "EditPicklistViewValueButtonClicked", x, logText);
                                if (tpsCtrlRapidDataEditValue != null) {
                                    tpsCtrlRapidDataEditValue.Dispose();
                                    tpsCtrlRapidDataEditValue = null;
                                }
                                EditPicklistABCButtonClicked(null, null);
                            }
                        }
                    }
                }
            }
            catch (GeneralException ge) {
                // A controller GeneralException disposes any dialog, shows the view-value error
                // box and is then reported.
                if (tpsCtrlRapidDataEditValue != null) {
                    tpsCtrlRapidDataEditValue.Dispose();
                    tpsCtrlRapidDataEditValue = null;
                }
                GTPUMessageBox.Show(this,
                                    new MessageBoxEventHandler(MessageBox_Closed),
                                    Resources.Manager.GetString("VIEWRCO_TXT_VIEWVALERROR"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDVIEW"),
                                    MessageBoxIcon.Hand,
                                    MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "EditPicklistViewValueButtonClicked", ge);
            }
            catch (System.Exception exc) {
                // Any other exception disposes the dialog and is reported without a message box.
                if (tpsCtrlRapidDataEditValue != null) {
                    tpsCtrlRapidDataEditValue.Dispose();
                    tpsCtrlRapidDataEditValue = null;
                }
                ExceptionHelp.HandleException(this, "EditPicklistViewValueButtonClicked", exc);
            }
        }
        private void rdArrElements_SelectedArrayItemChanged(object sender, System.EventArgs e) {
            // Declared outside the try so the catch can dispose a dialog whose setup failed.
            TpsCtrlRapidDataEditValue tpsCtrlRapidDataEditValue = null;
            try {
                // Open editor for content
                if (rdArrElements != null) {
                    // Opens a value editor for the element chosen in the list; Indexes is assigned
                    // from SelectedArrayItem.Element before Init is called, and that order is kept
                    // here.
                    tpsCtrlRapidDataEditValue = new TpsCtrlRapidDataEditValue();
                    tpsCtrlRapidDataEditValue.Indexes = rdArrElements.SelectedArrayItem.Element;
                    tpsCtrlRapidDataEditValue.Init(rdArrElements.SelectedArrayItem.RapidDataInfo);
                    // On close, RapidDataEditArrElem_Closed writes an accepted value back into the
                    // element list.
                    tpsCtrlRapidDataEditValue.Closed += new System.EventHandler(this.RapidDataEditArrElem_Closed);
                    tpsCtrlRapidDataEditValue.ShowMe(this);
                }
            }
            catch (System.Exception exc) {
                // A failed setup disposes the partly built editor before the error is reported.
                if (tpsCtrlRapidDataEditValue != null) {
                    tpsCtrlRapidDataEditValue.Dispose();
                }
                tpsCtrlRapidDataEditValue = null;
                ExceptionHelp.HandleException(this, "rdArrElements_SelectedArrayItemChanged", exc);
            }
        }
        private void RapidDataEditArrElem_Closed(object sender, System.EventArgs e) {
            // The sender is the closing value editor; on OK its NewValueAsString updates the
            // selected element in rdArrElements, and the finally disposes the dialog whatever the
            // result.
            try {
                TpsCtrlRapidDataEditValue tpsCtrlRapidDataEditValue = null;
                try {
                    // If sender is not a TpsCtrlRapidDataEditValue the cast throws, the finally
                    // skips disposal because the local is still null, and the outer catch reports
                    // it.
                    tpsCtrlRapidDataEditValue = (TpsCtrlRapidDataEditValue)sender;
                    if (tpsCtrlRapidDataEditValue.DialogResult == DialogResult.OK) {
                        // Update the array element with new value...
                        rdArrElements.UpdateSelectedElement(tpsCtrlRapidDataEditValue.NewValueAsString);
                    }
                }
                finally {
                    if (tpsCtrlRapidDataEditValue != null) {
                        tpsCtrlRapidDataEditValue.Dispose();
                    }
                    tpsCtrlRapidDataEditValue = null;
                }
            }
            catch (System.Exception exc) {
                // Errors from the update or the disposal end up here and are reported instead of
                // leaving the event.
                ExceptionHelp.HandleException(this, "RapidDataEdit_Closed", exc);
            }
        }
        private void RapidDataEdit_Closed(object sender, System.EventArgs e) {
            // Same dispose-in-finally pattern as the array element handler; on OK the program is
            // reloaded through OnProgramChanged.
            try {
                TpsCtrlRapidDataEditValue tpsCtrlRapidDataEditValue = null;
                try {
                    tpsCtrlRapidDataEditValue = (TpsCtrlRapidDataEditValue)sender;
                    if (tpsCtrlRapidDataEditValue.DialogResult == DialogResult.OK) {
                        // Force reload of module which will cause a text change
                        // that we want in our update process...
                        this.OnProgramChanged(null, null);
                        // The flag is reset only after OnProgramChanged returns; an exception from
                        // the reload skips this line.
                        CtrlServer.UpdatedNeeded = false;
                    }
                }
                finally {
                    if (tpsCtrlRapidDataEditValue != null) {
                        tpsCtrlRapidDataEditValue.Dispose();
                    }
                    tpsCtrlRapidDataEditValue = null;
                }
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "RapidDataEdit_Closed", exc);
            }
        }

        private void _closeWarnAtStartDialog() {
            // Closes the open warn-at-start box with Cancel as its result and forgets the handle;
            // with no box open it does nothing.
            try {
                if (_msgBoxWarnAtStart != null) {
                    GTPUMessageBox.CloseMessageBox(_msgBoxWarnAtStart, DialogResult.Cancel);
                    _msgBoxWarnAtStart = null;
                }
            }
            catch (System.Exception exc) {
                // Failures here are only traced, not shown to the user.
                ExceptionHelp.TraceUnhandledSystemExceptions(this, "_closeWarnAtStartDialog", exc);
            }
        }

        private void MsgBox_WarnAtStartClosed(object sender, MessageBoxEventArgs e) {
            // The pressed button is found by comparing its text with the same resource strings
            // used to build the buttons, so both places must use the same keys; Cancel matches
            // neither branch and does nothing.
            try {
                if (e.ButtonText == Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART_PP")) {
                    MoveCursorToPP();
                }
                else if (e.ButtonText == Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART_CURSOR")) {
                    // After moving the PP to the cursor, commands are refreshed and the motion
                    // pointer is redrawn so the editor shows the new state.
                    MovePPToCursor();
                    UpdateCommands(null, null);
                    _tpsCtrlRapidEditor.UpdateMotionPointer(false);
                }
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "MsgBox_WarnAtStartClosed", exc);
            }
            finally {
                // The handle is cleared in finally so _showWarnAtStartMessage, which only shows a
                // box while it is null, can show the next warning.
                _msgBoxWarnAtStart = null;
            }
        }

        private void _showWarnAtStartMessage(object bBtnCursorVisible, System.EventArgs e) {
            // The bool arrives boxed in the sender slot because this method is posted through
            // BeginInvoke as an EventHandler.
            try {
                // At most one warning box is open at a time; a call while one is open does
                // nothing.
                if (_msgBoxWarnAtStart == null) {
                    if (bBtnCursorVisible == null) {
                        throw new System.ArgumentNullException(" Argument bBtnCursorVisible is null! ");
                    }
                    else if (!(bBtnCursorVisible is System.Boolean)) {
                        throw new System.ArgumentException(" Argument bBtnCursorVisible is not of type bool! ");
                    }

                    // The first button is always the PP one and the last always Cancel; the cursor
                    // button sits between them only when the test below passes.
                    System.Collections.ArrayList al = new System.Collections.ArrayList(3);
                    al.Add(Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART_PP"));
                    // The cursor button needs the caller's flag, a non-null DEBUG grant, a
                    // selection, a program pointer and the selection lying in the PP's routine;
                    // for example, cursor in routine A and PP in routine B gives only two buttons.
                    if ((bool)bBtnCursorVisible && _grantDEBUG != null &&
                        _tpsCtrlRapidEditor.SelectedObject != null &&
                        CtrlServer.ProgramPointer != null) {
                        SymbolInfo si = CtrlServer.Module.GetRoutine(_tpsCtrlRapidEditor.SelectedObject.Position);
                        if (si.SymbolUrl == CtrlServer.ProgramPointer.Routine.SymbolUrl) {
                            al.Add(Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART_CURSOR"));
                        }
                    }
                    al.Add(Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART_CANCEL"));

                    // The out parameter stores the box in _msgBoxWarnAtStart, which blocks
                    // duplicates and lets _closeWarnAtStartDialog close it.
                    GTPUMessageBox.Show(this,
                                        new MessageBoxEventHandler(this.MsgBox_WarnAtStartClosed),
                                        Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART_CAPT"),
                                        Resources.Manager.GetImage("tpu-waringSign32.png"),
                                        (string[])al.ToArray(typeof(string)),
                                        out _msgBoxWarnAtStart);
                }
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "_showWarnAtStartMessage", exc);
            }
        }
        private void _showTaskNotActiveMessage(object sender, System.EventArgs e) {
            // An OK-only warning with no close handler, so nothing runs when it is dismissed.
            try {
                GTPUMessageBox.Show(this,
                                    null,
                                    Resources.Manager.GetString("VIEWRCO_TXT_START_TNOTACTIVATED"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_WARNATSTART_CAPT"),
                                    MessageBoxIcon.Warning,
                                    MessageBoxButtons.OK);
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "_showTaskNotActiveMessage", exc);
            }
        }
        private bool _readyToExecute(bool bBtnCursorVisible) {
            // Returns false at once when the task is not active in the task panel, and true when
            // there is no program pointer; otherwise the PP and MP are checked against the cursor.
            bool ready = true; // Fail forward!

            try {
                if(CtrlServer.TaskActiveInTaskPanel) {
#region Other decision making
                    if (CtrlServer.ProgramPointer != null) {
                        // Ready if PP's at very start; this only works for prog lacking variables...
                        using (Routine r1 = new Routine(CtrlServer.RoutineInfo, CtrlServer.Module)) {
                            // The Routine is disposed by using even on the early return; the PP's
                            // start row is compared with the end row of the current routine's
                            // text.
                            if (CtrlServer.ProgramPointer.Position.StartRow == r1.TextPos.EndRow) {
                                return true;
                            }
                        }
                        // Ready if PP and cursor are on the same location...
                        if (_tpsCtrlRapidEditor.SelectedObject != null) {
                            TextPos tp = _tpsCtrlRapidEditor.SelectedObject.Position;
                            TextPos pp = CtrlServer.ProgramPointer.Position;
                            // Only module URL and start row are compared, so a cursor on the PP's
                            // line counts as the same spot whatever its column.
                            if (pp.ModuleInfo.Url != tp.ModuleInfo.Url ||
                                pp.StartRow != tp.StartRow) {
                                // Not the same position!
                                // Ready if MP and cursor are on the same location...
                                if (CtrlServer.MotionPointer != null) {
                                    TextPos mp = CtrlServer.MotionPointer.Position;
                                    // Example: PP on row 12 and cursor on row 20 in module M is
                                    // not a match, but an MP on row 20 in M still makes the answer
                                    // ready.
                                    if (mp.ModuleInfo.Url != tp.ModuleInfo.Url ||
                                        mp.StartRow != tp.StartRow) {
                                        // Not the same position!
                                        ready = false;
                                    }
                                }
                                else {
                                    ready = false; // No MP!
                                }
                            }
                        }
                        else {
                            ready = false; // No selected object!
                        }
                    }
#endregion
#region Taskpanel
                }
                else {
                    // BeginInvoke queues the dialog on the UI thread so this method returns its
                    // answer without waiting for the user.
                    this.BeginInvoke(new EventHandler(this._showTaskNotActiveMessage), new object[] {this, System.EventArgs.Empty});
                    return false;
                }
#endregion
                // When not ready, the warning is posted with bBtnCursorVisible boxed as sender;
                // the method still returns false right away.
                if (!ready) {
                    this.BeginInvoke(new EventHandler(this._showWarnAtStartMessage), new object[] {bBtnCursorVisible, System.EventArgs.Empty});
                }
            }
            catch (GeneralException ge) {
                // Failures go to ExceptionHelp.ReThrowException or GenerateException instead of
                // being handled here; ready is returned only if those calls return.
                ExceptionHelp.ReThrowException(this, "_readyToExecute", ge);
            }
            catch (System.Exception exc) {
                ExceptionHelp.GenerateException(this, "_readyToExecute", exc);
            }

            return ready;
        }
        private void TafReflector_WarnAtStart(object sender, TafReflectionMessage e) {
            // The reply is made by writing ReadyToExecute into the StartMessage carried in e.Data;
            // messages with other categories or names are ignored.
            try {
                if (e.Category == "WARN_AT_START") {
                    if (e.Message == "EDITOR_READY_TO_EXECUTE") {
                        StartMessage msg = e.Data as StartMessage;
                        if (msg != null) {
                            msg.ReadyToExecute = _readyToExecute(msg.ButtonCursorVisible);
                        }
                        else {
                            // ArgumentException is not a GeneralException, so the catch below does
                            // not handle it.
                            throw new System.ArgumentException(" TafReflectionMessage.Data is not of type StartMessage. Can not reply to this call! ");
                        }
                    }
                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.HandleException(this, "TafReflector_WarnAtStart", ge);
            }
        }

        private void TafReflector_TafReflectorMessage(object sender, TafReflectionMessage e) {
            // On RESET_PP the task's entry routine is fetched here and shown through BeginInvoke,
            // with the RoutineInfo passed in the sender slot.
            try {
                if (e.Category == "PRG_KEYS") {
                    if (e.Message == "RESET_PP") {
                        RoutineInfo ri = CtrlServer.GetTaskEntry();
                        BeginInvoke(new EventHandler(this.ShowPPAtRoutineUI), new object[] {ri, null});
                    }
                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.HandleException(this, "TafReflector_TafReflectorMessage", ge);
            }
        }

        private void ShowPPAtRoutineUI(object sender, System.EventArgs e) {
            try {
                // The as cast yields null for any other sender, and ShowPPAtRoutine then does
                // nothing.
                RoutineInfo ri = sender as RoutineInfo;
                ShowPPAtRoutine(ri);
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "ShowPPAtRoutineUI", exc);
            }
        }

        private void ShowPPAtRoutine(RoutineInfo ri) {
            // A null routine does nothing; a routine other than the current one, or no current
            // routine, switches CtrlServer to it and reloads the editor.
            try {
                if (ri != null) {
                    TextPos tp;
                    if (CtrlServer.RoutineInfo == null ||
                        ri.Url != CtrlServer.RoutineInfo.Url) {
                        CtrlServer.SetRoutine(ri);
                        // GetObjectListExt is called for its out TextPos; the returned list is not
                        // used.
                        CtrlServer.Module.GetObjectListExt(ri.SymbolUrl, RobObjectListType.All, out tp);
                        _tpsCtrlRapidEditor.LoadModule(tp);
                    }
                    else {
                        CtrlServer.Module.GetObjectListExt(ri.SymbolUrl, RobObjectListType.All, out tp);
                    }
                    // After either branch the selection is cleared, commands are refreshed and the
                    // PP is drawn at the routine's start row, with -1 passed to SetMotionPointer
                    // instead of a row.
                    _tpsCtrlRapidEditor.ClearSelection();
                    UpdateCommands(null, null);
                    _tpsCtrlRapidEditor.ShowProgramPointer(tp.StartRow);
                    _tpsCtrlRapidEditor.SetMotionPointer(-1);
                }
            }
            catch (GeneralException ge) {
                ExceptionHelp.ReThrowException(this, "ReactOnMovePPToMain", ge);
            }
        }
        private void MovePPToMain() {
            // The PCP is reset under edit mastership first, then the entry routine is fetched and
            // shown; no entry routine gives the no-main information box.
            try {
#region RAPID prg params
                // Reset PCP for optimal exe-conditions ...
                TpsRapidCommandInterface.ResetPCP(CtrlServer.Controller, CtrlServer.Task, MastershipResource.Edit);
#endregion
                RoutineInfo ri = CtrlServer.GetTaskEntry();
                if (ri != null) {
                    ShowPPAtRoutine(ri);
                }
                else {
                    GTPUMessageBox.Show(this,
                                    new MessageBoxEventHandler(this.MessageBox_Closed),
                                    Resources.Manager.GetString("VIEWRCO_TXT_ERRPPNOMAIN"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_ERRPPCAPTION"),
                                    MessageBoxIcon.Information,
                                    MessageBoxButtons.OK);
                }
            }
            catch (GeneralException ge) {
                // Controller errors are mapped by HResult: three listed codes and
                // MastershipRejected share the mastership-failed box, a semantic error and one
                // more code get their own texts, and anything else the generic move-PP error.
                switch (ge.HResult) {
                    case unchecked((int)0xC0040413):
                    case unchecked((int)0xC004840F):
                    case unchecked((int)0xC004841A):
                    case (int)ReturnCodeRobAPI.MastershipRejected:
                        // This box is shown on Parent, while the other cases use this control.
                        GTPUMessageBox.Show(this.Parent,
                                        new MessageBoxEventHandler(this.MessageBox_Closed),
                                        Resources.Manager.GetString("VIEWRCO_TXT_REQMASTERFAILED"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRPPCAPTION"),
                                        MessageBoxIcon.Error,
                                        MessageBoxButtons.OK);
                        break;
                    case (int)ReturnCodeRobAPI.TBasicSemanticError:
                        GTPUMessageBox.Show(this,
                                        new MessageBoxEventHandler(this.MessageBox_Closed),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRPPSEMANTIC"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRPPCAPTION"),
                                        MessageBoxIcon.Information,
                                        MessageBoxButtons.OK);
                        break;
                    case unchecked((int)0xC0049000):
                        GTPUMessageBox.Show(this,
                                        new MessageBoxEventHandler(this.MessageBox_Closed),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRPPNOMAIN"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRPPCAPTION"),
                                        MessageBoxIcon.Information,
                                        MessageBoxButtons.OK);
                        break;
                    default:
                        GTPUMessageBox.Show(this,
                                        new MessageBoxEventHandler(this.MessageBox_Closed),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRPP"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRPPCAPTION"),
                                        MessageBoxIcon.Information,
                                        MessageBoxButtons.OK);
                        break;
                }
                // The module list is refreshed after every GeneralException, whichever message was
                // shown, and the error is reported afterwards.
                ForceUpdateModuleList();
                // Report error
                ExceptionHelp.HandleException(this, "MovePPtoMainClicked", ge);
            }
            catch (System.Exception exc) {
                // Exceptions other than GeneralException get no message box and are passed on
                // through GenerateException.
                ExceptionHelp.GenerateException(this, "MovePPToMain", exc);
            }
        }
        private void onSyncMovePPMainDlgClosed(object sender, MessageBoxEventArgs me) {
            // Only Yes moves the PP; No or closing the box leaves it where it is.
            try {
                if (me.DialogResult == DialogResult.Yes) {
                    MovePPToMain();
                }
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "onSyncMovePPDlgClosed", exc);
            }
        }
        private void MovePPtoMainClicked(object sender, System.EventArgs EventArgs) {
            // With the task's motion InSync the move is confirmed first in a Yes/No box whose
            // handler calls MovePPToMain; otherwise the move happens at once.
            try {
                if (CtrlServer.Task.MotionState == TaskMotionState.InSync) {
                    GTPUMessageBox.Show(this,
                                new DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventHandler(this.onSyncMovePPMainDlgClosed),
                                Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPMAININSYNC"),
                                Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPCAP"),
                                MessageBoxIcon.Information,
                                MessageBoxButtons.YesNo);
                }
                else {
                    MovePPToMain();
                }
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "MovePPtoMainClicked", exc);
            }
        }
        private void MovePPToCursor() {
            bool editMasterHeld = false;
            try {
                // Without a selection there is no target, so an information box is shown and
                // mastership is never requested.
                if (_tpsCtrlRapidEditor.SelectedObject != null) {
                    try {
                        // Edit mastership is requested only in manual mode. editMasterHeld records
                        // that it was taken, so finally releases it exactly once, even when
                        // setting the pointer fails.
                        if(CtrlServer.Mode == OperatingModeType.Manual) {
                            CtrlServer.Controller.RequestMaster(MastershipResource.Edit);
                            editMasterHeld = true;
                        }
                        // The editor redraws the PP at the selection's row only after the
                        // controller accepted the new pointer position.
                        CtrlServer.Task.SetPCPToPosition(_tpsCtrlRapidEditor.SelectedObject.Position);
                        _tpsCtrlRapidEditor.ShowProgramPointer(
                            _tpsCtrlRapidEditor.SelectedObject.Position.StartRow);
                    }
                    catch (GeneralException ge) {
                        // The listed codes and MastershipRejected become a message; when the task
                        // runs forward in a trap with no PP, a Yes/No/Cancel box handled by
                        // MessageBox_ClosedMovePPToCursor is shown instead of the plain error.
                        switch (ge.HResult) {
                            case unchecked((int)0xC0048407):
                            case unchecked((int)0xC0048418):
                            case unchecked((int)0xC004841C):
                            case unchecked((int)0xC004841D):
                            case unchecked((int)0xC0049007):
                            case unchecked((int)0xC0049008):
                            case unchecked((int)0xC0049010):
                            case (int)ReturnCodeRobAPI.MastershipRejected:
                                if(CtrlServer.Task.ExecutionType == RobExecutionType.ForwardInTrap && CtrlServer.ProgramPointer == null) {
                                    GTPUMessageBox.Show( this,
                                        new MessageBoxEventHandler(this.MessageBox_ClosedMovePPToCursor),
                                        Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPCURSINTRAP"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_PPINTRAPCAP"),
                                        MessageBoxIcon.Error,
                                        MessageBoxButtons.YesNoCancel);
                                }
                                else {
                                    GTPUMessageBox.Show(this,
                                        new MessageBoxEventHandler(this.MessageBox_Closed),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRMOVEPP3"),
                                        Resources.Manager.GetString("VIEWRCO_TXT_ERRMOVEPPCAPTION"),
                                        MessageBoxIcon.Error,
                                        MessageBoxButtons.OK);
                                }
                                break;
                            default:
                                // Any other code is passed to GenerateException, and the finally
                                // still releases mastership.
                                ExceptionHelp.GenerateException(this, "MovePPtoCursorClicked", ge);
                                break;
                        }
                    }
                }
                else {
                    GTPUMessageBox.Show(this,
                                    new MessageBoxEventHandler(this.MessageBox_Closed),
                                    Resources.Manager.GetString("VIEWRCO_TXT_ERRMOVEPP"),
                                    Resources.Manager.GetString("VIEWRCO_TXT_ERRMOVEPPCAPTION"),
                                    MessageBoxIcon.Information,
                                    MessageBoxButtons.OK);
                }
            }
            catch (System.Exception exc) {
                ExceptionHelp.GenerateException(this, "MovePPToCursor", exc);
            }
            finally {
                if (editMasterHeld) {
                    CtrlServer.Controller.ReleaseMaster(MastershipResource.Edit);
                }
            }
        }
        private void onSyncMovePPCursDlgClosed(object sender, MessageBoxEventArgs me) {
            // Only Yes moves the PP to the cursor; other answers leave it unchanged.
            try {
                if (me.DialogResult == DialogResult.Yes) {
                    MovePPToCursor();
                }
            }
            catch (System.Exception exc) {
                ExceptionHelp.HandleException(this, "onSyncMovePPCursDlgClosed", exc);
            }
        }
        #endregion event handlers
    }
}
