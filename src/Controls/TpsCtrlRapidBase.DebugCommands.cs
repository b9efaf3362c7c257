/*
 * Handles the Rapid editor's debug commands. These move the program pointer to the cursor or to a
 * routine, move the cursor to the program or motion pointer, open the system data, routine search,
 * service routine call and go-to-position views, and open the change-instruction dialog for the
 * selected statement. Most members are click or dialog-closed callbacks that wrap their work in
 * try/catch and report failures with ExceptionHelp.HandleException. The private helpers they call
 * pass errors on through ReThrowException or GenerateException instead. State is shared through
 * CtrlServer, which holds the current module, routine, task and pointers, and through dialog
 * fields that are created on first use and then either kept for reuse or disposed and cleared in
 * their Closed handlers. After a step changes the pointer, the selection or the loaded module,
 * UpdateCommands(null, null) is called so the command buttons match the new state.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Security;
using System.Resources;
using System.Reflection;
using DRAVEVIO.Robotics.Tps.Resources;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Factory;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Data;
using DRAVEVIO.Robotics.Dcl.Diagnostics;
using static DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Dcl.PosAndOri;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Runtime;
using DRAVEVIO.Robotics.Dcl.Expression;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using DRAVEVIO.Robotics.Common;
using DRAVEVIO.Robotics.Common.Diagnostics;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Base.Windows.Forms;
using Tps.SystemSettings;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    //========================================================================
    // CLASS		: TpsCtrlRapidBase
    // DESCRIPTION	: Base class for Rapid Editor. Provides all functions with
    //                no direct references to the underlaying SW architecture.
    //========================================================================
    public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
    {
        //************************************************
        // HANDLINGEN AV KLICK PA FORVALDA KOMMANDON
        //************************************************
        private void MovePPtoCursorClicked(Object sender, EventArgs EventArgs)
        {
            try
            {
                // When the task's motion runs in sync, the user must confirm before the program
                // pointer moves. The move then happens in onSyncMovePPCursDlgClosed, not here.
                if (CtrlServer.Task.MotionState == TaskMotionState.InSync)
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(onSyncMovePPCursDlgClosed), Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPCURSINSYNC"), Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPCAP"), MessageBoxIcon.Asterisk, MessageBoxButtons.YesNo);
                }
                else
                {
                    // Out of sync the move is done at once, and the commands and the editor's
                    // motion pointer display are updated afterward so the view follows the new
                    // pointer position.
                    MovePPToCursor();
                    UpdateCommands(null, null);
                    this._tpsCtrlRapidEditor.UpdateMotionPointer(false);
                }

            }
            catch (System.Exception Ex)
            {
                // Errors end here as a handled exception instead of reaching the event source.
                ExceptionHelp.HandleException(this, "MovePPtoCursorClicked", Ex);
            }
        }

        // Flytta Cursor till PP position
        private void MoveCursorToPP()
        {
            // Shows the statement the program pointer is on, loading another routine first when
            // needed. With no program pointer, only a task running a trap gets a prompt, and every
            // other case does nothing.
            try
            {
                if (CtrlServer.ProgramPointer != null)
                {
                    try
                    {
                        // Watching for PP changes is paused while the editor is moved. The finally
                        // block resumes it with WatchPPChange, so each SleepPPChange is matched
                        // even when loading or selecting throws.
                        CtrlServer.SleepPPChange();
                        // The pointer is read again after the pause and checked for null a second
                        // time, since the first check read the property before the pause.
                        ProgramPointer pp = CtrlServer.ProgramPointer;

                        if (CtrlServer.Module != null && pp != null)
                        {
                            // The module is reloaded only when no routine is current or the
                            // pointer is in a routine whose Url differs from the current one.
                            // InitFromTextPos moves CtrlServer's context to that position before
                            // LoadModule shows it.
                            if (CtrlServer.RoutineInfo == null || pp.Routine.Url != CtrlServer.RoutineInfo.Url)
                            {
                                CtrlServer.InitFromTextPos(pp.Position);
                                this._tpsCtrlRapidEditor.LoadModule(pp.Position);
                            }

                            // Selecting at the pointer's start row and column puts the cursor on
                            // the statement the pointer is at.
                            this._tpsCtrlRapidEditor.SelectRapidObject(pp.Position.StartRow, pp.Position.StartColumn, true);

                            UpdateCommands(null, null);
                        }
                    }
                    finally
                    {
                        CtrlServer.WatchPPChange();
                    }
                }
                else
                {
                    if (CtrlServer.Task.ExecutionType == RobExecutionType.Trap)
                    {	// ProgramPointer is null because we are in a Trap. Ask user if he
                        // wants to move the Programpointer otherwise not
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(MessageBox_ClosedMoveCursorToPP), Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPCURSINTRAP"), Resources.Manager.GetString("VIEWRCO_TXT_PPINTRAPCAP"), MessageBoxIcon.Stop, MessageBoxButtons.YesNoCancel);
                    }
                }
            }
            catch (GeneralException Ex)
            {
                // A GeneralException is passed on through ReThrowException and any other exception
                // through GenerateException. MoveCursorToPPClicked is the handler that catches and
                // reports them.
                ExceptionHelp.ReThrowException(this, "MoveCursorToPP", Ex);
            }
            catch (System.Exception ex)
            {
                // Catch all others 
                ExceptionHelp.GenerateException(this, "MoveCursorToPP", ex);
            }
        }

        private void MoveCursorToPPClicked(Object sender, EventArgs EventArgs)
        {
            try
            {
                // The click handler only adds exception handling; the work, including the pause
                // and resume of PP watching, is in MoveCursorToPP.
                MoveCursorToPP();
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "MoveCursorToPPClicked", Ex);
            }
        }

        private void MoveCursorToMPClicked(Object sender, EventArgs EventArgs)
        {
            try
            {
                // Follows the same steps as MoveCursorToPP, but for the motion pointer and without
                // the trap prompt, so the click does nothing when there is no motion pointer.
                if (CtrlServer.MotionPointer != null)
                {
                    try
                    {
                        // Paused here and resumed in the finally block, as in MoveCursorToPP, so
                        // watching comes back even when loading the module fails.
                        CtrlServer.SleepPPChange();
                        MotionPointer mp = CtrlServer.MotionPointer;
                        if (CtrlServer.Module != null && mp != null)
                        {
                            // The module is reloaded only when the motion pointer is in a routine
                            // other than the current one, or no routine is current.
                            if (CtrlServer.RoutineInfo == null || mp.Routine.Url != CtrlServer.RoutineInfo.Url)
                            {
                                CtrlServer.InitFromTextPos(mp.Position);
                                this._tpsCtrlRapidEditor.LoadModule(mp.Position);
                            }

                            this._tpsCtrlRapidEditor.SelectRapidObject(mp.Position.StartRow, mp.Position.StartColumn, true);
                            UpdateCommands(null, null);
                        }
                    }
                    finally
                    {
                        CtrlServer.WatchPPChange();
                    }

                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "MoveCursorToMPClicked", Ex);
            }
        }

        //**********************
        // MEDOD MOVE PP COMMANDS
        //**********************
        // Metod som används för att move PP
        private void MovePPToRoutine()
        {
            // Opens the dialog that picks a routine for the program pointer. The move itself
            // follows in movePPtoRoutineDialog_Closed when the dialog ends with OK.
            try
            {
                // The dialog is built and its Closed handler attached only once. Later calls reuse
                // it, since its Closed handler does not dispose it or clear the field.
                if (_movePPtoRoutineDialog == null)
                {
                    _movePPtoRoutineDialog = new TpsRapidDebugMovePPToRoutine(CtrlServer.Controller, CtrlServer.Rapid);
                    _movePPtoRoutineDialog.Closed += new System.EventHandler(movePPtoRoutineDialog_Closed);
                }

                // Init is given the current task before every showing, so a reused dialog starts
                // from the present task.
                _movePPtoRoutineDialog.Init(CtrlServer.Task);

                // The routine being edited is preselected, unless none is set or its name is
                // empty.
                if (CtrlServer.RoutineInfo != null && CtrlServer.RoutineInfo.Name != String.Empty)
                {
                    _movePPtoRoutineDialog.SelectedRoutine = CtrlServer.RoutineInfo;
                }

                _movePPtoRoutineDialog.ShowMe(this);
            }
            catch (System.Exception Ex)
            {
                // Failures go to GenerateException, as in the other helpers, while both callers of
                // this method use HandleException.
                ExceptionHelp.GenerateException(this, "MovePPToRoutine", Ex);
            }
        }

        //---------------------------------------------
        // METOD FÖR MOVE PP TO ROUTINE ON CLICK COMMAND
        // Just to make sure that we ask for appropriate
        // actions in if Task is in sync.
        //---------------------------------------------
        private void onSyncMovePPRoutDlgClosed(Object sender, MessageBoxEventArgs me)
        {
            try
            {
                // Any answer other than Yes leaves the program pointer where it is.
                if (me.DialogResult == DialogResult.Yes)
                {
                    MovePPToRoutine();
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "onSyncMovePPRoutDlgClosed", Ex);
            }
        }

        private void MovePPtoRoutineClicked(Object sender, EventArgs EventArgs)
        {
            try
            {
                // In sync the move goes through a Yes/No confirmation whose callback is
                // onSyncMovePPRoutDlgClosed; otherwise the routine dialog opens directly.
                if (CtrlServer.Task.MotionState == TaskMotionState.InSync)
                {
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(onSyncMovePPRoutDlgClosed), Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPROUTINSYNC"), Resources.Manager.GetString("VIEWRCO_TXT_MOVEPPCAP"), MessageBoxIcon.Asterisk, MessageBoxButtons.YesNo);
                }
                else
                {
                    MovePPToRoutine();
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "MovePPtoRoutineClicked", Ex);
            }
        }

        private void movePPtoRoutineDialog_Closed(object sender, EventArgs e)
        {
            try
            {
                // sender is cast to the dialog type, because MovePPToRoutine attaches this handler
                // to _movePPtoRoutineDialog.
                TpsRapidDebugMovePPToRoutine moveTo = (TpsRapidDebugMovePPToRoutine)sender;
                // Only OK passes the chosen routine to ShowPPAtRoutine; Cancel or any other result
                // changes nothing.
                if (moveTo.DialogResult == DialogResult.OK)
                {
                    RoutineInfo Routine = moveTo.SelectedRoutine;

                    ShowPPAtRoutine(Routine);
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "movePPtoRoutineDialog_Closed", Ex);
            }
        }

        private void RapidSystemDataClicked(Object sender, EventArgs e)
        {
            try
            {
                // The system data dialog is created on the first click. Its Closed handler
                // disposes it and clears the field, so the next click builds a new one.
                if (this._rapidSystemDataDialog == null)
                {
                    this._rapidSystemDataDialog = new TpsRapidDebugRapidSystemData(CtrlServer.Controller, CtrlServer.Rapid);
                    this._rapidSystemDataDialog.Closed += new System.EventHandler(rapidSystemDataDialog_Closed);                    
                }
                // Init is still called on every click, including right after the dialog is built.
                this._rapidSystemDataDialog.Init(CtrlServer.Controller);
                this._rapidSystemDataDialog.ShowMe(this);
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "RapidSystemDataClicked", Ex);
            }
        }

        private void rapidSystemDataDialog_Closed(object sender, EventArgs e)
        {
            try
            {
                // If the field is already null, the close does nothing.
                if (this._rapidSystemDataDialog != null)
                {
                    this._rapidSystemDataDialog.Dispose();
                    this._rapidSystemDataDialog = null;
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "rapidSystemDataDialog_Closed", Ex);
            }
        }

        private void SearchRoutineClicked(Object sender, EventArgs e)
        {
            try
            {
                // Like the system data dialog, the search dialog exists only from the click to its
                // close, where _searchRoutineDialog_Closed disposes it and clears the field.
                if (this._searchRoutineDialog == null)
                {
                    this._searchRoutineDialog = new TpsRapidSearchRoutine(this.CtrlServer);
                    this._searchRoutineDialog.Closed += new System.EventHandler(_searchRoutineDialog_Closed);
                }
                // FillList runs before showing, so the list is built again at each opening.
                this._searchRoutineDialog.FillList();
                this._searchRoutineDialog.ShowMe(this);
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "SearchRoutineClicked", Ex);
            }
        }

        private void _searchRoutineDialog_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this._searchRoutineDialog != null)
                {
                    // The chosen routine is shown, as one chosen in the routine list is.
                    if (this._searchRoutineDialog.DialogResult == DialogResult.OK)
                    {
                        TextPos tp;
                        // The chosen routine becomes CtrlServer's current routine first, because
                        // the next call reads CtrlServer.RoutineInfo.SymbolUrl to find the
                        // routine's declaration.
                        CtrlServer.SetRoutine(this._searchRoutineDialog.SelectedRoutine);
                        // GetObjectListExt with Decl returns the text position of the declaration
                        // through tp.
                        CtrlServer.Module.GetObjectListExt(CtrlServer.RoutineInfo.SymbolUrl, RobObjectListType.Decl, out tp);
                        // LoadModule and SelectRapidObject both use tp, so the editor shows and
                        // selects the routine declaration.
                        _tpsCtrlRapidEditor.LoadModule(tp);
                        _tpsCtrlRapidEditor.SelectRapidObject(tp.StartRow, tp.StartColumn, false, true);
                        UpdateCommands(null, null);
                    }
                    // The dialog is disposed whatever its result was.
                    this._searchRoutineDialog.Dispose();
                    this._searchRoutineDialog = null;
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "_searchRoutineDialog_Closed", Ex);
            }
        }


        private void callRoutineDialog_Closed(object sender, EventArgs e)
        {
            try
            {
                // Unlike the search and system data dialogs, the call routine dialog is kept after
                // closing and reused. Only an OK result updates the settings.
                if (this._tpsRapidDebugCallRoutine.DialogResult == DialogResult.OK)
                {
                    // The settings object is created on demand, the same way as in
                    // CallServiceRoutineClicked.
                    if (this._fpSysSettings == null)
                    {
                        this._fpSysSettings = new FPEditorSysSettings();
                    }

                    // The dialog's ShowOnlyServiceRoutines choice is stored here and passed back
                    // to Init by CallServiceRoutineClicked, so the filter carries over to the next
                    // opening.
                    this._fpSysSettings.ShowOnlyServiceRoutinies = this._tpsRapidDebugCallRoutine.ShowOnlyServiceRoutines;

                    this._tpsCtrlRapidEditor.ClearSelection();
                }

                // Commands are refreshed on every close, whether the result was OK or not.
                UpdateCommands(null, null);
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "callRoutineDialog_Closed", Ex);
            }
        }

        private void CallServiceRoutineClicked(Object sender, EventArgs EventArgs)
        {
            try
            {
                // The dialog is created once and kept, since callRoutineDialog_Closed does not
                // dispose it.
                if (this._tpsRapidDebugCallRoutine == null)
                {
                    this._tpsRapidDebugCallRoutine = new TpsRapidDebugCallRoutine(this.CtrlServer);
                    this._tpsRapidDebugCallRoutine.Closed += new System.EventHandler(callRoutineDialog_Closed);
                }

                if (this._fpSysSettings == null)
                {
                    this._fpSysSettings = new FPEditorSysSettings();
                }

                // The last stored ShowOnlyServiceRoutinies value sets the dialog's starting
                // filter.
                this._tpsRapidDebugCallRoutine.Init(this._fpSysSettings.ShowOnlyServiceRoutinies);
                this._tpsRapidDebugCallRoutine.ShowMe(this);
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "CallServiceRoutineClicked", Ex);
            }
        }

        private void CancelCallRoutineClicked(Object sender, EventArgs e)
        {
            try
            {
                try
                {
                    // The execution level is aborted through the dialog class's static method, so
                    // no dialog instance is needed.
                    TpsRapidDebugCallRoutine.AbortExecutionLevel(CtrlServer);
                }
                catch (GeneralException Ex)
                {
                    // For this one HResult, only a specific message is shown and the exception is
                    // not passed to HandleException. Any other GeneralException gets a general
                    // message and is also handled.
                    if ((uint)0xC0049007 == (uint)Ex.HResult)	// Not in service routine - this
                    {											// should not be allowed to happen
                        GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_ABORTEXELEVELERROR2"), Resources.Manager.GetString("VIEWRCO_TXT_RAPIDEDCAP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    }
                    else
                    {
                        GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_ABORTEXELEVELERROR"), Resources.Manager.GetString("VIEWRCO_TXT_RAPIDEDCAP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                        ExceptionHelp.HandleException(this, "CancelCallRoutineClicked", Ex);
                    }
                }
                finally
                {
                    // Commands are refreshed in finally whether the abort succeeded, failed with a
                    // GeneralException, or threw something else that then reaches the outer catch.
                    UpdateCommands(null, null);
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "CancelCallRoutineClicked", Ex);
            }
        }

        //----------------------------
        // GO TO POSITION (ON CLICK)
        //----------------------------

        private void GoToPositionClicked(Object sender, EventArgs e)
        {
            try
            {
                // A panel left from an earlier click is disposed before a new one is built, and
                // _goToPosPanel is then overwritten.
                if (_goToPosPanel != null)
                {
                    _goToPosPanel.Dispose();
                }
                string Value = string.Empty;
                string Name = string.Empty;

                // EnableGoToPosButton decides whether the selection can be used as a position. If
                // it cannot, the button is disabled and a warning is shown.
                if (EnableGoToPosButton() == true)
                {
                    // For a selected robtarget expression, its source text is the value and the
                    // name is set to "*". For any other selection, the current value of the
                    // selected symbol is read and the symbol's name is used.
                    if (_tpsCtrlRapidEditor.SelectedObject.ExpressionType == ObjectExpType.Robtarget)
                    {
                        Value = CtrlServer.Module.GetText(_tpsCtrlRapidEditor.SelectedObject.Position);
                        Name = "*";
                    }
                    else
                    {
                        // The using block disposes the RapidDataBrowser once the value has been
                        // read.
                        using (RapidDataBrowser rdb = new RapidDataBrowser())
                        {
                            SymbolInfo symInfo = CtrlServer.Module.GetSymbol(_tpsCtrlRapidEditor.SelectedObject.Position);
                            // The symbol's Url is prefixed with the controller Url and a slash
                            // before its current value is read.
                            Value = rdb.ReadCurrentValue(DclBase.ControllerUrl + "/" + symInfo.Url);
                            Name = symInfo.Name;
                        }
                    }

                    _goToPosPanel = new TpsCtrlGoToPosPanel(this.CtrlServer.Controller, Name, Value, this.CtrlServer.Task.MechUnits[0]);

                    // The panel's own close button leads to CloseGoToPositionPanel, which disposes
                    // the panel and clears the field.
                    _goToPosPanel.CloseButtonClicked += new System.EventHandler(GoToPosition_CloseClicked);
                    // The panel is added to this control's Controls and brought to the front so it
                    // lies over the editor.
                    Controls.Add(_goToPosPanel);
                    _goToPosPanel.Show();
                    _goToPosPanel.BringToFront();

                }
                else
                {
                    _pbGoToPosition.Enabled = false;
                    GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_SELTARGETWARN"), Resources.Manager.GetString("VIEWRCO_TXT_NOTARGETCAPTION"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
                }
            }
            catch (System.Exception ex)
            {
                // Force disabled
                _pbGoToPosition.Enabled = false;
                // trace unexpected error and continue
                ExceptionHelp.HandleException(this, "GoToPositionClicked", ex);
            }
        }

        private void GoToPosition_CloseClicked(object sender, EventArgs e)
        {
            try
            {
                CloseGoToPositionPanel();
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "GoToPosition_CloseClicked", Ex);
            }
        }

        private void CloseGoToPositionPanel()
        {
            // Disposes the panel if one is open and clears the field in either case, so
            // GoToPositionClicked later finds no panel to dispose.
            try
            {
                if (_goToPosPanel != null)
                {
                    _goToPosPanel.Dispose();
                }
                _goToPosPanel = null;
            }
            catch (GeneralException gex)
            {
                // As in MoveCursorToPP, errors leave through ReThrowException or
                // GenerateException, and GoToPosition_CloseClicked handles them.
                ExceptionHelp.ReThrowException(this, "CloseGoToPositionPanel", gex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CloseGoToPositionPanel", ex);
            }
        }

        //***********************
        // Docked Message Box
        //***********************

        private void CloseDockedMessageBox(Object Sender, EventArgs e)
        {
            try
            {
                // The box is removed from Controls before it is disposed, and the field is cleared
                // so a later call finds nothing to close.
                if (this._tpsCtrlDockedMessageBox != null)
                {
                    Controls.Remove(this._tpsCtrlDockedMessageBox);

                    if (this._tpsCtrlDockedMessageBox != null)
                    {
                        this._tpsCtrlDockedMessageBox.Dispose();
                    }

                    this._tpsCtrlDockedMessageBox = null;
                }
            }
            catch (System.Exception Ex)
            {
                ExceptionHelp.HandleException(this, "CloseDockedMessageBox", Ex);
            }
        }

        //*************************
        // CHANGE INSTRUCTION
        //*************************

        // Check to see if text can be an expression or not.
        private bool IsExpAnExp(string text)
        {
            // isExp starts false, so empty text, or text where no rule below fires, is not treated
            // as an expression.
            bool isExp = false;

            try
            {

                // inString tracks whether the scan is inside a double-quoted string, idLevel
                // counts a word that began after whitespace, and idLevel2 is the square bracket
                // nesting depth.
                bool inString = false;
                int idLevel = 0;
                int idLevel2 = 0;
                foreach (char ch in text)
                {

                    // At depth 0, quotes, operators and words are examined. At any greater depth
                    // only brackets are counted, so everything inside [] is ignored, quotes
                    // included.
                    switch (idLevel2)
                    {
                        case 0:
                            // everything between "" should not be processed
                            if (ch == '"')
                            {
                                // char inside "" string so we use a bool flag to switch
                                // all other sings out.
                                // set the bool negation	
                                inString = !inString;
                            }
                            else if (ch == '[')
                            {
                                // Opening a bracket at depth 0 leaves idLevel unchanged.
                                idLevel2++;
                            }
                            else
                            {
                                // check for expression chars out side ""
                                switch (ch)
                                {
                                    // Any of these operator characters outside a string marks the
                                    // text as an expression at once.
                                    case '+':
                                    case '-':
                                    case '*':
                                    case '/':
                                    case '>':
                                    case '<':
                                    case '=':
                                        {
                                            if (!inString)
                                            {
                                                isExp = true;
                                            }
                                            // else ignore the exp sign since we are inside a string.
                                        }
                                        break;
                                    case '\t':
                                    case ' ':
                                        {
                                            if (idLevel != 0)
                                            {
                                                if (inString)
                                                {
                                                    // continue goes on to the next character of the
                                                    // foreach, not just out of the switch, so the isExp
                                                    // check below is skipped for this character.
                                                    continue;
                                                }
                                                isExp = true;
                                            }
                                            else
                                            {
                                                idLevel++;
                                            }
                                        }
                                        break;
                                    // Only these letters, in either case, keep a word open after
                                    // whitespace. A word made only of them, such as DIV or MOD,
                                    // standing between whitespace counts as an operator, and so do
                                    // two whitespace characters in a row.
                                    case 'V':
                                    case 'I':
                                    case 'D':
                                    case 'v':
                                    case 'i':
                                    case 'd':
                                    case 'M':
                                    case 'O':
                                    case 'm':
                                    case 'o':
                                        {
                                            if (idLevel != 0)
                                            {
                                                idLevel++;
                                            }
                                        }
                                        break;

                                    // Any other character, such as a digit, a letter outside the
                                    // set or a ']' at depth 0, resets idLevel, so the next
                                    // whitespace starts a new count.
                                    default:
                                        // Reset 
                                        idLevel = 0;
                                        break;
                                }
                            }
                            break;
                        // For "[ "fas" ] + "sda"", '[' raises the depth to 1 and the quotes and
                        // spaces inside are skipped. ']' returns the depth to 0, the following
                        // space sets idLevel to 1, and '+' then sets isExp.
                        default:
                            {
                                // [ "fas" ] + "sda"
                                switch (ch)
                                {
                                    case '[':
                                        idLevel2++;
                                        break;
                                    case ']':
                                        idLevel2--;

                                        break;
                                    default:
                                        break;
                                }
                            }
                            break;
                    }
                    // The scan stops at the first character that makes the text an expression.
                    if (isExp)
                    {
                        break;
                    }

                }
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "IsExpAnExp", e);
            }
            return isExp;
        }

        private void ChangeInstruction(ObjectType objectType)
        {
            try
            {
                // -1 means no argument of the instruction is chosen. It stays -1 unless the
                // selection is a single argument that matches one of a routine call's arguments.
                int selected_argument_nr = -1;
                // With no module loaded, nothing happens.
                if (CtrlServer.Module != null)
                {
                    /* Get the selected instruction */
                    ObjectInfo str = this._commandInterface.GetSelectedObjectStatement(this._tpsCtrlRapidEditor.SelectedObject);
                    ArgumentInfo[] args;
                    // For a selected routine call, the arguments are fetched first to find calls
                    // with at most one argument, which are handled apart from the change dialog.
                    if (this._tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.RoutineCall)
                    {
                        try
                        {
                            args = CtrlServer.Module.GetRoutineArguments(this._tpsCtrlRapidEditor.SelectedObject.Position);
                        }
                        catch (GeneralException linkEx)
                        {
                            // An instruction that cannot be linked is offered the ABC pick list
                            // by the guarded call below.
                            if (linkEx.HResult != (int)ReturnCodeRobAPI.TBasicSemanticError)
                                throw;
                            // A null args skips the branch below, and control falls through to the
                            // second GetRoutineArguments call.
                            args = null;
                        }
                        // With zero or one argument, the change dialog is not opened. The routine
                        // name, taken from the statement text without its trailing ';', and its
                        // parameters are stored in _addParamRoutine and _instrInfo, and the method
                        // returns.
                        if (args != null && args.Length <= 1)
                        {
                            string routineName = CtrlServer.Module.GetText(this._tpsCtrlRapidEditor.SelectedObject.Position).TrimEnd(new char[] { ';' });
                            this._addParamRoutine = new RoutineInfo(routineName, this._tpsCtrlRapidEditor.SelectedText.ModuleInfo);
                            Instruction ins = new Instruction(this.CtrlServer.Module.Info.Url, str.Position, this.CtrlServer.Module);
                            this._instrInfo = new InstructionInfo();
                            this._instrInfo.Name = routineName;
                            this._instrInfo.Parameters = ins.Info.Parameters;

                            // The user is asked about adding parameters, with
                            // onAddParametersToRoutine handling the answer, only when the routine
                            // has optional ones. Otherwise the method returns without any message.
                            if (TpsCtrlChangeInstruction.HasOptional(this._instrInfo.Parameters))
                            {
                                GTPUMessageBox.Show(this, new MessageBoxEventHandler(onAddParametersToRoutine),
                                    string.Format(Resources.Manager.GetString("VIEWRCO_TXT_WARN_NOPARAM"),
                                    routineName),
                                    Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"),
                                    MessageBoxIcon.Asterisk,
                                    MessageBoxButtons.YesNo);
                            }
                            return;
                        }
                    }

                    // args defaults to an empty array, so the argument search below runs no loop
                    // when the selection is not part of a routine call.
                    args = new ArgumentInfo[0];
                    try
                    {
                        // Arguments are read when the selection or the statement containing it is
                        // a routine call, in both cases at the selected object's position.
                        if (this._tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.RoutineCall ||
                            (str != null && str.Type == ObjectType.RoutineCall))
                        {
                            args = CtrlServer.Module.GetRoutineArguments(this._tpsCtrlRapidEditor.SelectedObject.Position);
                        }
                    }
                    catch (GeneralException e3)
                    {
                        // A semantic error means the instruction cannot be linked. The user is
                        // asked whether to open the ABC pick list through
                        // OnUnknownIntructionDlg_Click, and the change dialog is not opened.
                        if (e3.HResult == (int)ReturnCodeRobAPI.TBasicSemanticError)
                        {
                            GTPUMessageBox.Show(this, new MessageBoxEventHandler(OnUnknownIntructionDlg_Click),
                                Resources.Manager.GetString("VIEWRCO_TXT_ERRLINKINSTR"),
                                Resources.Manager.GetString("VIEWRCO_TXT_ERRLINKINSTRCAPT"),
                                MessageBoxIcon.Hand,
                                MessageBoxButtons.YesNo);
                            return;
                        }
                        else
                        {
                            // Other errors are passed on with the selected row and the module name
                            // added to the message.
                            ExceptionHelp.ReThrowException(this, "ChangeInstruction", e3,
                                string.Format("Could not get Routine arguments for instruction on row {0} in module {1}\n",
                                                    this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow.ToString(), CtrlServer.Module.Name));
                        }


                    }

                    // The statement list extension is stored in CtrlServer before the selection
                    // can be widened to the whole instruction below.
                    CtrlServer.PrevSmtListExtension = this._commandInterface.GetStatementListExtension();

                    string txt = CtrlServer.Module.GetText(this._tpsCtrlRapidEditor.SelectedObject.Position);

                    // When only part of an argument is selected and its text is not an expression,
                    // the edit is widened to the whole routine call statement, and the number of
                    // the selected argument is kept.
                    if (this._tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.StructureOrColumnOrDimPart)
                    {
                        bool isExpAnExp = IsExpAnExp(txt);
                        if (isExpAnExp == false && str != null && str.Type == ObjectType.RoutineCall)
                        {
                            for (int i = 0; i < args.Length; i++)
                            {
                                // An argument matches when its start row, end row and end column
                                // equal the selection's; the start column is not compared. For
                                // example, a selection ending at row 5, column 12 matches the
                                // argument that also ends there.
                                if (args[i].Position.StartRow == this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow
                                    && args[i].Position.EndRow == this._tpsCtrlRapidEditor.SelectedObject.Position.EndRow
                                    && args[i].Position.EndColumn == this._tpsCtrlRapidEditor.SelectedObject.Position.EndColumn)
                                {
                                    selected_argument_nr = args[i].ArgumentNumber;
                                    break;
                                }
                            }
                            // re Select the instruction block in the editor
                            this._tpsCtrlRapidEditor.SelectRapidObject(str.Position.StartRow, str.Position.StartColumn, false, true);
                            // txt is read again because the selection now covers the whole
                            // statement.
                            txt = CtrlServer.Module.GetText(this._tpsCtrlRapidEditor.SelectedObject.Position);
                        }
                    }

                    // The argument number is kept in a field so it outlives this call.
                    this._reSelectArgNumber = selected_argument_nr;
                    try
                    {
                        // The dialog gets the selected object, the module info, the statement text
                        // and the argument number. A failure here is split into the two cases
                        // below.
                        this._changeInstructionDialog = new TpsCtrlChangeInstruction(this._tpsCtrlRapidEditor.SelectedObject, CtrlServer.Module.Info, txt, selected_argument_nr);
                    }
                    catch (Exception e2)
                    {
                        // Any partly built dialog is disposed and the field cleared, so no earlier
                        // dialog is left behind.
                        if (this._changeInstructionDialog != null)
                        {
                            this._changeInstructionDialog.Dispose();
                        }
                        this._changeInstructionDialog = null;
                        // A function call spanning several rows gets its own message, is traced as
                        // handled, and ends the method. Every other failure shows a general
                        // message and is passed on.
                        if (this._tpsCtrlRapidEditor.SelectedObject.ExpressionType == ObjectExpType.FunctionCall &&
                            this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow != this._tpsCtrlRapidEditor.SelectedObject.Position.EndRow)
                        {
                            GTPUMessageBox.Show(this, null,
                                Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRFUNCOVERLINES"),
                                Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"),
                                MessageBoxIcon.Error,
                                MessageBoxButtons.OK);
                            ExceptionHelp.TraceHandledSystemExceptions(this, "ChangeInstruction", e2, " Could not open ChangeInstruction dialog! Functioncall stretch over more than one line. ");
                            return;
                        }
                        else
                        {
                            GTPUMessageBox.Show(this, null,
                                Resources.Manager.GetString("VIEWRCO_TXT_NOCHANGE"),
                                Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRCAPTION"),
                                MessageBoxIcon.Error,
                                MessageBoxButtons.OK);
                            ExceptionHelp.ReThrowException(this, "ChangeInstruction", e2, " Could not open ChangeInstruction dialog! ");
                        }
                    }
                    // The Closed handler is attached before showing, so
                    // ChangeInstructionDialog_Closed runs when the dialog ends.
                    this._changeInstructionDialog.Closed += new System.EventHandler(this.ChangeInstructionDialog_Closed);
                    this._changeInstructionDialog.ShowMe(this);
                    // After showing, CtrlServer records the dialog as the active control and
                    // UpdatedNeeded is cleared.
                    CtrlServer.ActiveControl = this._changeInstructionDialog;
                    CtrlServer.UpdatedNeeded = false;
                }
            }
            catch (GeneralException gex)
            {
                // As in MoveCursorToPP, errors leave through ReThrowException or GenerateException
                // for the calling handler to report.
                ExceptionHelp.ReThrowException(this, "ChangeInstruction", gex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ChangeInstruction", ex);
            }
        }

        private void OnUnknownIntructionDlg_Click(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Yes opens the ABC pick list as if its button had been pressed; any other answer
                // does nothing.
                if (e.DialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    EditPicklistABCButtonClicked(this, EventArgs.Empty);
                }
            }
            catch (Exception Ex)
            {
                ExceptionHelp.HandleException(this, "OnUnknownIntructionDlg_Click", Ex);
            }
        }

    }//END CLASS

}
