/*
 * Drives the task (program) and module selector dialogs of a RAPID editor control and runs their
 * program and module operations. Each dialog is created once and reused, and each button handler
 * builds a fresh TpsRapidProgramManager through CreateProgramManager. The handler subscribes to
 * one completion event of that manager and then starts the operation. When the completion event
 * fires, its handler detaches itself, disposes the manager through CloseProgramManager and refills
 * the dialog's list. At most one manager is held in _programManager at a time, and
 * CtrlServer.ActiveControl is moved to whichever dialog is open and back to this control when it
 * closes.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.Windows.Forms;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.TPSecurity.DeclaredAccessRights;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Controller;
using static DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Dcl.Cfg;
using static DRAVEVIO.Robotics.Dcl.Rapid.Instruction;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Controls.DocumentStructure;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Dcl.Analog;
using DRAVEVIO.Robotics.Tps.Settings.Common.FilterSystem.ConfigFile;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using Service = DRAVEVIO.Robotics.Tps.Resources.Service;
using DRAVEVIO.Robotics.Common;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;


namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    ///  TPU Rapid main control
    /// </summary>
    public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
    {
        #region Private fields

        // MC/DAM

        /// <summary>
        /// The MC/DAM grant for edit
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private Grant _grantEDIT;

        /// <summary>
        /// The MC/DAM grant for load
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private Grant _grantLOAD;

        /// <summary>
        /// The MC/DAM grant for modify
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private Grant _grantMOD;

        /// <summary>
        /// The MC/DAM grant for execute
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private Grant _grantEXECUTE;

        /// <summary>
        /// The MC/DAM grant for debug
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private Grant _grantDEBUG;

        /// <summary>
        /// The MC/DAM grant for backup
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private Grant _grantBACKUP;

        /// <summary>
        /// The MC/DAM grant for current value
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private Grant _grantCURRVAL;

        /// <summary>
        /// Flag to make modify position without dialog confirmation
        /// </summary>
        private bool makeModPosWithoutConfirm = false;

        /// <summary>
        /// Saves current TPU settings, including changes made in the connected PC Interface.
        /// </summary>
        private TpsFPSystemSettings fpSystemSetting;

        /// <summary>
        /// Message field for service routine message
        /// </summary>
        private Label _lblServiceRoutineMsg;

            /// <summary>
        /// Program manager instance, used to handle program tasks
        /// </summary>
        private TpsRapidProgramManager _programManager;

        /// <summary>
        /// Controller server instance
        /// </summary>
        private ControllerServer _ctrlServer;

        /// <summary>
        /// Change Instruction Dialog instance
        /// </summary>
        private TpsCtrlChangeInstruction _changeInstructionDialog = null;

        /// <summary>
        /// Control for 'ModPos Strategy'
        /// </summary>
        private TpsCtrlModPos _tpsCtrlModPos = null;

        /// <summary>
        /// Pointer to sent code to modify,
        /// used when changing code to check against RAPID program changes
        /// </summary>
        private ProgramPointer _ppWhenChangedText = null;
        #endregion

        #region Internal fields
        /// <summary>
        /// Internal member, used in design time
        /// </summary>
        internal ITafTPViewSite _tafViewSite;

        /// <summary>
        /// Internal member, used in design time
        /// </summary>
        internal TacContainerContext _viewContext;

        /// <summary>
        /// Internal member, used in design time
        /// </summary>
        internal ITafSite _tafSite;
        #endregion

        #region Private Controls
        private PicklistButton _pbCopy;
        private PicklistButton _pbCut;
        private PicklistButton _pbDelete;
        private PicklistButton _pbGoToTop;
        private PicklistButton _pbPaste;
        private PicklistButton _pbChangeSelected;
        private PicklistButton _pbABC;
        private PicklistButton _pbBuildPrg;
        private PicklistButton _pbMirror;
        private PicklistButton _pbGoToBottom;
        private PicklistButton _pbPasteAbove;
        private PicklistButton _pbViewValue;
        private PicklistButton _pbChangeMoveType;
        private PicklistButton _pbCommentText;
        private PicklistButton _pbUndo;
        private PicklistButton _pbRedo;
        private PicklistButton _pbSelectRange;
        private PicklistButton _pbSelectSingle;
        private PicklistButton _pbMvPpToMain;
        private PicklistButton _pbMvPpToCursor;
        private PicklistButton _pbMvPpToRoutine;
        private PicklistButton _pbMvCursorToPp;
        private PicklistButton _pbMvCursorToMp;
        private PicklistButton _pbRapidSysData;
        private PicklistButton _pbSearchRaoutine;
        private PicklistButton _pbCallServiceRoutine;
        private PicklistButton _pbCancelCallRoutine;
        private PicklistButton _pbGoToPosition;
        private TpsRapidDebugCallRoutine _tpsRapidDebugCallRoutine;
        private TpsRapidDebugMovePPToRoutine _movePPtoRoutineDialog;

        private TpsRapidDebugRapidSystemData _rapidSystemDataDialog;

        private TpsRapidSearchRoutine _searchRoutineDialog;

        private TpsCtrlTitlePanel _tpsCtrlRapidTitlebar;
        /// <summary>
        /// The RAPID editor control; after a task is chosen, LoadModule is called on it with a text
        /// position (the program pointer or the task entry routine).
        /// </summary>
        internal TpsCtrlRapidNavigationbar _tpsRapidNavigationbar;
        internal TpsCtrlRapidEditor _tpsCtrlRapidEditor;
        private CommandBar _cmdBar;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miAddInstruction;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miEdit;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miDebug;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miModPos;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miDecl;

        private TpsCtrlPicklist _tpsCtrlPicklistAddInstruction;
        private TpsCtrlPicklist _tpsCtrlPicklistEdit;
        private TpsCtrlPicklist _tpsCtrlPicklistDebug;

        private TpsCtrlGoToPosPanel _goToPosPanel;
        #endregion
        #region Private Flags
        private bool _showingAddInstrPicklist = false;
        private bool _showingEditPicklist = false;
        private bool _showingDebugPicklist = false;
        private bool bPasteBefore = true;
        private ArrayList _pendingObjects;
        private TpsCtrlDockedMessageBox _tpsCtrlDockedMessageBox;

        #endregion

        #region Internal Definitions
        /// <summary>
        /// Internal member, RAPID command interface object.
        /// Handles program pointer updates and safety faults.
        /// </summary>
        internal TpsRapidCommandInterface _commandInterface;
        /// <summary>
        /// Event handler delegate for TPU updating.
        /// </summary>
        protected EventHandler _executionStateUpdate;
        #endregion

        #region Member variables

        /// <summary>
        /// RAPID text collection, used to get references to uas texts.
        /// </summary>
        TextCollection _textCollection;
        
        private int _argumentSelectIndex = 0;
       
        
        private int _abcColumn = 0;

        /// <summary>
        /// RAPID module selection control
        /// </summary>
        private TpsCtrlModuleSelector _ctrlModSelector;

        /// <summary>
        /// RAPID routine selection control
        /// </summary>
        private TpsCtrlRoutineSelector _ctrlRoutineSelector = null;

        /// <summary>
        /// RAPID task selection control
        /// </summary>
        private TpsCtrlTaskSelector _ctrlTaskSelector = null;

        /// <summary>
        /// RAPID task window
        /// </summary>
        internal TpsCtrlTaskOpenDialog _tpsCtrlTaskOpenDialog;

        /// <summary>
        /// Flag for task open dialog
        /// </summary>
        internal bool _bTaskOpenDialogOpen = false;

        // Rapid Data control for array elements
        TpsCtrlRapidDataArrayElements rdArrElements;

        // Editor Setting
        FPEditorSysSettings _fpSysSettings;

        /// <summary>
        /// Localized string array
        /// </summary>
        private string[] _strArrAboveOrBelow;

        /// <summary>
        /// Localized string array
        /// </summary>
        private string[] _strArrScrollCancel;

        /// <summary>
        /// Motion pointer position when the view was deactivated
        /// </summary>
        private TextPos _mpPosOnDeactivate;

        /// <summary>
        /// Program pointer when the view was deactivated
        /// </summary>
        private ProgramPointer _ppOnDeactivate;

        /// <summary>
        /// Settings of the RAPID text box
        /// </summary>
        private RapidTextBoxSettings _rapidTextBoxSettings;

        /// <summary>
        /// Warning message box shown at start
        /// </summary>
        private Control _msgBoxWarnAtStart;

        /// <summary>
        /// Mechanical unit manager, used for jogging
        /// </summary>
        private TpsMechUnitManager _tpsMechUnitManager;

        /// <summary>
        /// Flag for changed UAS message display
        /// </summary>
        private bool _bUASShowMessageChanged;

        /// <summary>
        /// Flag telling whether the program has been changed
        /// </summary>
        private bool _isProgramChanged;

        /// <summary>
        /// Routine to add parameters to
        /// </summary>
        private RoutineInfo _addParamRoutine;

        /// <summary>
        /// Instruction info
        /// </summary>
        private InstructionInfo _instrInfo;

        /// <summary>
        /// Non motion execution mode
        /// </summary>
        private RobNonMotionExecutionMode _NonMotionExecution;

        /// <summary>
        /// Alpha pad instance
        /// </summary>
        private AlphaPad _alphaPad;

        /// <summary>
        /// Alternative move type data
        /// </summary>
        private DRAVEVIO.Robotics.Dcl.Rapid.Instruction.AltMoveTypeData[] _altMoveTypeDatas;
        #endregion

        #region method OnShowTasks
        /// <summary>
        /// Handles ShowTasks event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void OnShowTasks(object sender, EventArgs e)
        {
            // The task selector is built only on first use, so its Closed and button handlers are
            // attached once and do not pile up when the dialog is reopened.
            if(_ctrlTaskSelector == null)
            {
                _ctrlTaskSelector = new TpsCtrlTaskSelector(CtrlServer);

                _ctrlTaskSelector.Closed += new EventHandler(_ctrlTaskSelector_Closed);
                _ctrlTaskSelector.AddProgramClick += new EventHandler(_ctrlTaskSelector_AddProgramClick);
                _ctrlTaskSelector.LoadProgramClick += new EventHandler(_ctrlTaskSelector_LoadProgramClick);
                _ctrlTaskSelector.SaveAsProgramClick += new EventHandler(_ctrlTaskSelector_SaveAsProgramClick);
                _ctrlTaskSelector.RenameProgramClick += new EventHandler(_ctrlTaskSelector_RenameProgramClick);
                _ctrlTaskSelector.CloseProgramClick += new EventHandler(_ctrlTaskSelector_CloseProgramClick);
                _ctrlTaskSelector.UasDeniedEvent += new EventHandler(_ctrlTaskSelector_UasDeniedEvent);
            }
            // RefreshRequest, unlike the handlers above, is attached on every show and detached in
            // _ctrlTaskSelector_Closed. The two must stay paired, or each reopen would add another
            // refresh handler.
            _ctrlTaskSelector.RefreshRequest += new EventHandler(OnRapidListDialog_RefreshRequest);
            // The list is filled before ShowMe so the dialog opens with the controller's current
            // tasks.
            _ctrlTaskSelector.FillList();
            _ctrlTaskSelector.ShowMe(this);

            // Input focus passes to the selector; _ctrlTaskSelector_Closed hands it back to this
            // control in its finally block, so it is restored even on failure.
            CtrlServer.ActiveControl = _ctrlTaskSelector;
        }

        /// <summary>
        /// Create program clicked on taskSelector control
        /// </summary>
        private void _ctrlTaskSelector_AddProgramClick(object sender, EventArgs e)
        {
            // The manager is created with bReqMaster true for the selected task. ProgramLoaded is
            // subscribed before CreateProgramTry starts, so the completion handler is in place
            // when the manager reports back. _isProgramChanged is passed by ref, so the manager
            // can update the flag.
            try
            {
                CreateProgramManager(_ctrlTaskSelector.SelectedTaskInfo, true);
                _programManager.ProgramLoaded += new EventHandler(OnProgramLoaded);
                _programManager.CreateProgramTry(ref _isProgramChanged);
            }
            catch (MasterRejectException exc)
            {
                // MasterRejectException gets its own message and must stay ahead of the general
                // catch, since C# rejects a catch for a derived type placed after its base type.
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("COMMON_TXT_NOMASTERMSG"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "_ctrlTaskSelector_AddProgramClick", exc);
            }
            catch (Exception exception)
            {
                // Any other failure shows the same generic warning text before the exception is
                // passed to HandleException with this handler's label.
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "_ctrlTaskSelector_AddProgramClick", exception);
            }
        }

        /// <summary>
        /// Load program clicked on Task Selector.
        /// </summary>
        private void _ctrlTaskSelector_LoadProgramClick(object sender, EventArgs e)
        {
            try
            {
                // Same flow as adding a program, but _isProgramChanged is passed by value here, so
                // the manager reads the flag and cannot change it.
                CreateProgramManager(_ctrlTaskSelector.SelectedTaskInfo, true);
                _programManager.ProgramLoaded += new EventHandler(OnProgramLoaded);
                _programManager.LoadProgramTry(_isProgramChanged);
            }
            catch (MasterRejectException exc)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("COMMON_TXT_NOMASTERMSG"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                // The label passed to HandleException is only a name used when reporting the error
                // and does not have to match the method name.
                ExceptionHelp.HandleException(this, "AddExistingProgram_Click", exc);
            }
            catch (Exception exception)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                            Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "AddExistingProgram_Click", exception);
            }

        }

        /// <summary>
        /// Save Program As... clicked on Task Selector
        /// </summary>
        private void _ctrlTaskSelector_SaveAsProgramClick(object sender, EventArgs e)
        {
            try
            {
                // Save As is the only task-selector operation that creates the manager with
                // bReqMaster false. Completion is reported through ProgramSaved and handled by
                // OnProgramSaved.
                CreateProgramManager(_ctrlTaskSelector.SelectedTaskInfo, false);
                _programManager.ProgramSaved += new EventHandler(OnProgramSaved);
                _programManager.SaveProgramAs();
            }
            catch (MasterRejectException exc)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("COMMON_TXT_NOMASTERMSG"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "ProgramSaveAs_Click", exc);
            }
            catch (Exception exception)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "ProgramSaveAs_Click", exception);
            }
        }

        /// <summary>
        /// Handles Rename Program from the task selector. Completion is reported through
        /// ProgramLoaded, so OnProgramLoadedUI decides afterwards whether to close the selector or
        /// just refresh it.
        /// </summary>
        private void _ctrlTaskSelector_RenameProgramClick(object sender, EventArgs e)
        {
            try
            {
                CreateProgramManager(_ctrlTaskSelector.SelectedTaskInfo, true);
                _programManager.ProgramLoaded += new EventHandler(OnProgramLoaded);
                _programManager.RenameProgram();
            }
            catch (MasterRejectException exc)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("COMMON_TXT_NOMASTERMSG"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "ProgramRename_Click", exc);
            }
            catch (Exception exception)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "ProgramRename_Click", exception);
            }
        }

        /// <summary>
        /// Close program clicked on Task Selector
        /// </summary>
        private void _ctrlTaskSelector_CloseProgramClick(object sender, EventArgs e)
        {
            try
            {
                // Completion of the close is reported through ProgramClosed, and OnProgramClosed
                // handles it.
                CreateProgramManager(_ctrlTaskSelector.SelectedTaskInfo, true);
                _programManager.ProgramClosed += new EventHandler(OnProgramClosed);
                _programManager.CloseProgramTry();
            }
            catch (MasterRejectException exc)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("COMMON_TXT_NOMASTERMSG"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "ProgramClose_Click", exc);
            }
            catch (Exception exception)
            {
                GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_CUTERROR"),
                             Resources.Manager.GetString("COMMON_TXT_WARNING"), MessageBoxIcon.Warning,
                             MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "ProgramClose_Click", exception);
            }

        }

        /// <summary>
        /// Handles the ProgramSaved event of the EventHandler control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void OnProgramSaved(object sender, EventArgs e)
        {
            // The handler is removed through the sender, relying on delegate equality: a new
            // delegate for the same target and method removes the existing subscription. If the
            // cast fails, the exception is logged and _isProgramChanged keeps its old value.
            try
            {
                ((TpsRapidProgramManager)sender).ProgramSaved -= new EventHandler(OnProgramSaved);
                // Disposes and clears _programManager, then refreshes the task list. The program
                // counts as unchanged only after a successful save.
                CloseProgramManager();
                _ctrlTaskSelector.FillList();
                _isProgramChanged = false;
            }
            catch(Exception exception)
            {
                ExceptionHelp.HandleException(this, "ProgramManager_ProgramSaved", exception);
            }
        }

        /// <summary>
        /// Handles the ProgramClosed event of the EventHandler control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidBase.CloseProgramManager()", Justification = "Operation is done for side effect(s)")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void OnProgramClosed(object sender, EventArgs e)
        {
            // Detaching through the field has to come before CloseProgramManager, which sets
            // _programManager to null. The module list is reloaded only when the closed task's Url
            // equals the current task's Url. For example, closing the program of another task
            // refreshes just the task list.
            try
            {
                _programManager.ProgramClosed -= new EventHandler(OnProgramClosed);
                CloseProgramManager();
                TaskInfo selectedTaskInfo = _ctrlTaskSelector.SelectedTaskInfo;
                if (selectedTaskInfo != null && selectedTaskInfo.Url == CtrlServer.Task.Info.Url)
                {
                    CtrlServer.UpdateModuleList();
                }
                _ctrlTaskSelector.FillList();
            }
            catch(Exception exception)
            {
                ExceptionHelp.HandleException(this, "OnProgramClosed", exception);
            }
        }

        /// <summary>
        /// Handles the ProgramLoaded event of the EventHandler control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        private void OnProgramLoaded(object sender, EventArgs e)
        {
            // Control.Invoke runs OnProgramLoadedUI on the thread that owns this control's handle
            // and blocks until it returns. Exceptions from the UI part propagate back through
            // Invoke and are reported here.
            try
            {
                this.Invoke(new EventHandler(OnProgramLoadedUI), new object[] { sender, e });
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException( this, "OnProgramLoaded", exception );
            }
        }

        /// <summary>
        /// Handles the ProgramLoaded event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void OnProgramLoadedUI(object sender, EventArgs e)
        {
            // The handler removed is OnProgramLoaded, the one the button handlers attached, not
            // OnProgramLoadedUI.
            try
            {
                ((TpsRapidProgramManager)sender).ProgramLoaded -= new EventHandler(OnProgramLoaded);
                // CloseDialog is read before CloseProgramManager, because that call disposes the
                // manager and sets the field to null.
                if (_programManager.CloseDialog)
                {
                    CloseProgramManager();

                    // Closed is detached while the selector is closed from code, so
                    // _ctrlTaskSelector_Closed does not run its own task and load logic. It is
                    // reattached right after, so a later close by the user is still handled. This
                    // path then sets the task and calls TryLoadProgram itself.
                    _ctrlTaskSelector.Closed -= new EventHandler(_ctrlTaskSelector_Closed);
                    _ctrlTaskSelector.CloseMe();
                    CtrlServer.ActiveControl = this;
                    _ctrlTaskSelector.Closed += new EventHandler(_ctrlTaskSelector_Closed);

                    if (_ctrlTaskSelector.SelectedTaskInfo != null)
                        CtrlServer.SetTask(_ctrlTaskSelector.SelectedTaskInfo);

                    TryLoadProgram();
                }
                else
                {
                    // When the manager does not ask for the dialog to close, the selector stays
                    // open and only its list is refilled to show the new program state.
                    CloseProgramManager();
                    _ctrlTaskSelector.FillList();
                }

                Cursor.Current = Cursors.WaitCursor;

                Cursor.Current = Cursors.Default;
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "OnProgramLoaded", exception);
            }
        }
        /// <summary>
        /// Handles the Closed event of the _ctrlTaskSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void _ctrlTaskSelector_Closed(object sender, EventArgs e)
        {
            // Detaches the RefreshRequest handler that OnShowTasks attached on this show. Whatever
            // the dialog result, the selected task, if any, becomes the current task on the
            // server.
            try
            {
                _ctrlTaskSelector.RefreshRequest -= new EventHandler(OnRapidListDialog_RefreshRequest);
                if (_ctrlTaskSelector.SelectedTaskInfo != null)
                    CtrlServer.SetTask(_ctrlTaskSelector.SelectedTaskInfo);

                // With OK, the editor is positioned and the module selector opens next. With any
                // other result, TryLoadProgram runs for the current task instead.
                if (_ctrlTaskSelector.DialogResult == DialogResult.OK)
                {
                    if (CtrlServer.Task != null)
                    {
                        if (CtrlServer.ProgramPointer != null)
                        {
                            // The editor jumps to the program pointer only when the pointer lies
                            // in a module of the selected task. For example, if the pointer sits
                            // in another task, no module is loaded here, but the module selector
                            // still opens.
                            if (_ctrlTaskSelector.SelectedTaskInfo.Name == CtrlServer.ProgramPointer.Module.TaskInfo.Name)
                            {
                                CtrlServer.SetModule(CtrlServer.ProgramPointer.Module);
                                _tpsCtrlRapidEditor.LoadModule(CtrlServer.ProgramPointer.Position);
                            }
                        }
                        else
                        {
                            // With no program pointer, the module holding the task entry routine
                            // becomes current and the editor opens at that routine's text
                            // position. If there is no entry routine, nothing is loaded.
                            RoutineInfo taskEntryRout = CtrlServer.GetTaskEntry();
                            if (taskEntryRout != null)
                            {
                                CtrlServer.SetModule(taskEntryRout.ModuleInfo);
                                // Module and Routine wrappers are created only to read TextPos and
                                // are disposed by the using blocks once LoadModule has the
                                // position.
                                using (Module taskEntryMod = new Module(taskEntryRout.ModuleInfo))
                                {
                                    using (Routine taskEntry = new Routine(taskEntryRout, taskEntryMod))
                                    {
                                        _tpsCtrlRapidEditor.LoadModule(taskEntry.TextPos);
                                    }
                                }
                            }
                        }

                        OnShowModules(null, null);
                    }
                }
                else
                {
                    TryLoadProgram();
                }

                // SleepProgramChange is called after the selector closes whenever the controller
                // is not in Auto mode.
                if (CtrlServer.Mode != OperatingModeType.Auto)
                    CtrlServer.SleepProgramChange();

            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_ctrlTaskSelector_Closed", exception);
            }
            finally
            {
                // The finally block runs on both success and failure, so focus always returns
                // here. Jogging is set up for the task that is current after the SetTask call
                // above.
                CtrlServer.ActiveControl = this;
                // Activate the first correct generic Mech Unit, if exist, for jogging
                _tpsMechUnitManager.ActivateMechUnitForJogging(CtrlServer.Task);
            }

        }
        #endregion;

        #region method ShowModules
        /// <summary>
        /// Handles ShowModules event for TpsCtrlRapid
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">A <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void OnShowModules(object sender, EventArgs e)
        {
            
            // The module selector follows the same pattern as the task selector: it is created
            // once with its button handlers, while RefreshRequest is attached on every show.
            // Failures here go to GenerateException rather than HandleException.
            try
            {
                if (_ctrlModSelector == null)
                {
                    _ctrlModSelector = new TpsCtrlModuleSelector(CtrlServer);
                    _ctrlModSelector.Closed += new EventHandler(_ctrlModSelector_Closed);
                    _ctrlModSelector.LoadModuleClick += new EventHandler(_ctrlModSelector_LoadModuleClick);
                    _ctrlModSelector.RemoveModuleClick += new EventHandler(_ctrlModSelector_RemoveModuleClick);
                    _ctrlModSelector.AddModuleClick += new EventHandler(_ctrlModSelector_AddModuleClick);
                    _ctrlModSelector.SaveAsModuleClick += new EventHandler(_ctrlModSelector_SaveAsModuleClick);
                    _ctrlModSelector.ChangeDeclarationClick += new EventHandler(_ctrlModSelector_ChangeDeclarationClick);

                    _ctrlModSelector.UasDeniedEvent += new EventHandler(_ctrlModSelector_UasDeniedEvent);

                }
                _ctrlModSelector.RefreshRequest += new EventHandler(OnRapidListDialog_RefreshRequest);
                // The server's module list is updated before FillList, so the selector shows the
                // modules as the controller currently has them.
                CtrlServer.UpdateModuleList();
                _ctrlModSelector.FillList();
                // When a module is open, its change count and name at the moment the selector
                // opens are stored in _storedCC and _modSelInitModule.
                if (CtrlServer != null && CtrlServer.Module != null)
                {
                    _storedCC = CtrlServer.Module.ChangeCount;
                    _modSelInitModule = CtrlServer.Module.Name;
                }

                _ctrlModSelector.ShowMe(this);

                CtrlServer.ActiveControl = _ctrlModSelector;
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "OnshowModules", exception);
            }
        }
        #endregion

        #region private Create and Close Program Manager

        /// <summary>
        /// Closes this instance.
        /// </summary>
        private void CloseProgramManager()
        {
            // Calling this with no manager does nothing apart from leaving the field null.
            // GeneralException goes to ReThrowException and any other exception to
            // GenerateException.
            try
            { 
                if (_programManager != null)
                    _programManager.Dispose();
                _programManager = null;

            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "CloseProgramManager", exc);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "CloseProgramManager", exception);
            }
        }

        /// <summary>
        /// Creates the program manager.
        /// </summary>
        /// <param name="taskInfo">The selected task info.</param>
        /// <param name="bReqMaster">if set to <c>true</c> reqests master.</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void CreateProgramManager(TaskInfo taskInfo, bool bReqMaster)
        {
            try
            {
                // Any existing manager is disposed first, so a new operation always starts with a
                // fresh manager. A manager left over from an operation that never reported
                // completion is released here. Both CtrlServer.Controller and the _ctrlServer
                // field are passed to the new manager.
                CloseProgramManager();
                _programManager = new TpsRapidProgramManager(this, taskInfo, CtrlServer.Controller, bReqMaster, _ctrlServer);
            }
            catch (GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "CreateProgramManager", exc);
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "CreateProgramManager", exception);
            }
        }
        #endregion;

        #region method ModuleChanged
        /// <summary>
        /// Handle callback when module is changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Arguements from the event.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Change and Build Program")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Change and Build Program")]
        private void ProgramManager_ModuleChanged(object sender, MessageBoxEventArgs e)
        {
            // The handler detaches first, so this manager can trigger it at most once. With a
            // result other than OK nothing else happens, and the manager stays in _programManager
            // until the next CreateProgramManager or CloseProgramManager disposes it.
            try
            {
                _programManager.ModuleChanged -= new MessageBoxEventHandler(ProgramManager_ModuleChanged);
                if (e.DialogResult == DialogResult.OK)
                {
                    _ctrlServer.Sleep();

                    if (CtrlServer.Module != null)
                    {
                        // Builds the module's symbol path from its domain path and name. For
                        // example, DomainPath "A/B" and Name "M" give "A/B/M". If no such symbol
                        // exists any more, as after removing the module, the current module is
                        // cleared.
                        string CurrentModpath = string.Format(
                            "{0}/{1}",
                            CtrlServer.Module.Info.DomainPath,
                            CtrlServer.Module.Info.Name);

                        if (!CtrlServer.Rapid.RobSymbolExist(CurrentModpath))
                            CtrlServer.SetModule(null);
                    }

                    // After Watch, the state is read again and SleepProgramChange is called before
                    // the module list is rebuilt.
                    _ctrlServer.Watch();
                    ReadState();
                    _ctrlServer.SleepProgramChange();

                    CtrlServer.UpdateModuleList();
                    // The latest created module name is taken from the manager before
                    // CloseProgramManager disposes it. FillList receives it as an argument.
                    _ctrlModSelector.FillList(_programManager.GetLatestCreatedModuleName());
                    CloseProgramManager();
                }
            }
            catch (Exception exception)
            {
                ExceptionHelp.GenerateException(this, "ProgramManager_ModuleChanged", exception);
            }

        }

        /// <summary>
        /// Handle answer when adding a module may lose the program pointer.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Change and Build Program")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Change and Build Program")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void onAddModPPLostAnswer(object sender, DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs e) 
        {
            // Only a Yes answer adds a module; any other answer leaves everything unchanged. The
            // new manager works on the current task, requests master and reports through
            // ProgramManager_ModuleChanged.
            try
            {
                if (e.DialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    CreateProgramManager(CtrlServer.Task.Info, true);
                    _programManager.ModuleChanged += new MessageBoxEventHandler(ProgramManager_ModuleChanged);
                    _programManager.AddNewModule();
                }

            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "onAddModPPLostAnswer", exception);
            }

        }

        /// <summary>
        /// Handle callback when Load module is performed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Load Module")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Load Module")]
        private void onLoadModPPLostAnswer(object sender, DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventArgs e)
        {
            // Same as onAddModPPLostAnswer, but a Yes answer calls AddExistingModule on the
            // manager for the current task.
            try
            {
                if (e.DialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    CreateProgramManager(CtrlServer.Task.Info, true);
                    _programManager.ModuleChanged += new MessageBoxEventHandler(ProgramManager_ModuleChanged);
                    _programManager.AddExistingModule();
                }

            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "onLoadModPPLostAnswer", exception);
            }

        }

        /// <summary>
        /// Handles the LoadModuleClick event of the _ctrlModSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "2", Justification = "Relates to Load Module")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void _ctrlModSelector_LoadModuleClick(object sender, EventArgs e)
        {
            try
            {
                // Stays false unless the task has no program. In that case the confirmation prompt
                // is skipped and the module is loaded directly below.
                bool loadModuleMenssage = false;
                try
                {
                    // The value is never used. Reading the program pointer works as a probe: if it
                    // succeeds, a program exists and the user is asked to confirm, with the answer
                    // going to onLoadModPPLostAnswer.
                    var dummy = CtrlServer.Task.ProgramPointer;
                    GTPUMessageBox.Show(this, new MessageBoxEventHandler(onLoadModPPLostAnswer),
                             Resources.Manager.GetString("VIEWRCO_TXT_ADDMODLOOSEPP"),
                             Resources.Manager.GetString("VIEWRCO_TXT_SELMOD"), MessageBoxIcon.Question,
                             MessageBoxButtons.YesNo);
                }
                catch (GeneralException exception)
                {
                    // The exception's HResult is read as a ReturnCodeRobAPI code. Only NoProgram
                    // allows a direct load, and any other code is passed to ReThrowException.
                    // Anything thrown from there reaches the outer catch and HandleException.
                    ReturnCodeRobAPI error = (ReturnCodeRobAPI)exception.HResult;
                    if (error == ReturnCodeRobAPI.NoProgram )
                    {
                        loadModuleMenssage = true;
                    }
                    else
                    {
                       ExceptionHelp.ReThrowException(this, "_ctrlModSelector_LoadModuleClick", exception);
                    }
                }

                if (loadModuleMenssage == true)
                {
                    CreateProgramManager(CtrlServer.Task.Info, true);
                    _programManager.ModuleChanged += new MessageBoxEventHandler(ProgramManager_ModuleChanged);
                    _programManager.AddExistingModule();
                }

            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException(this, "_ctrlModSelector_LoadModuleClick", exception);
            }
        }
        #endregion

        #region method ModuleSave
        /// <summary>
        /// Handles the SaveAsModuleClick event of the _ctrlModSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void _ctrlModSelector_SaveAsModuleClick(object sender, EventArgs e)
        {
            try
            {
                // Saves the module picked in the selector through a fresh manager for the current
                // task. Completion comes through ModuleChanged, which refreshes the module list
                // and releases the manager.
                CreateProgramManager(CtrlServer.Task.Info, true);
                _programManager.ModuleChanged += new MessageBoxEventHandler(ProgramManager_ModuleChanged);
                _programManager.SaveModule(_ctrlModSelector.SelectedModuleInfo());
            }
            catch(Exception exception)
            {
                ExceptionHelp.HandleException(this, "_ctrlModSelector_SaveAsModuleClick", exception);
            }
        }
        #endregion

        #region method ModuleDeclaration
        /// <summary>
        /// Handles the ChangeDeclarationClick event of the _ctrlModSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Change Module Declaration")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Change Module Declaration")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        private void _ctrlModSelector_ChangeDeclarationClick(object sender, EventArgs e)
        {
            try
            {
                // Changing a module's declaration uses the same pattern: a fresh manager,
                // ModuleChanged as the completion event, and the module currently selected in the
                // selector.
                CreateProgramManager(CtrlServer.Task.Info, true);
                _programManager.ModuleChanged += new MessageBoxEventHandler(ProgramManager_ModuleChanged);
                _programManager.ChangeModuleDeclaration(_ctrlModSelector.SelectedModuleInfo());
            }
            catch(Exception exception)
            {
                ExceptionHelp.HandleException(this, "_ctrlModSelector_ChangeDeclarationClick", exception);
            }
        }
        #endregion

        #region method ModuleRemoveClick
        /// <summary>
        /// Handles the RemoveModuleClick event of the _ctrlModSelector control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Remove Module")]
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Internal operation")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Relates to Remove Module")]
        private void _ctrlModSelector_RemoveModuleClick(object sender, EventArgs e)
        {
            try
            {
                // Removes the module picked in the selector. ProgramManager_ModuleChanged then
                // checks whether the current module's symbol still exists and clears the current
                // module if it does not.
                CreateProgramManager(CtrlServer.Task.Info, true);
                _programManager.ModuleChanged +=new MessageBoxEventHandler(ProgramManager_ModuleChanged);
                _programManager.RemoveModule(_ctrlModSelector.SelectedModuleInfo());
            }
            catch (Exception exception)
            {
                ExceptionHelp.HandleException( this, "_ctrlModSelector_RemoveModuleClick", exception);

            }
        }
        #endregion;
    }
}
