/*
 * Builds and runs the program editor view. InitializeComponent lays out the title bar, navigation
 * bar, editor and command bar, and wires each menu item to its handler. When the edit or
 * modify-position grant is null, those items instead go to uas_click or get a blank label, as
 * _uasShowMsg() decides. Install runs first to choose what to show. DeactivateBase and
 * ActivateBase then bracket each loss and regain of focus, detaching and reattaching server events
 * and saving pointers so later changes can be detected. Both take bTaf, which must match so the
 * mastership subscription balances.
 */
using System;
using System.Text;
using System.Reflection;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.EventLog;
using DRAVEVIO.Robotics.Dcl.Motion;
using static DRAVEVIO.Robotics.Dcl.Jogging;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using DRAVEVIO.Robotics.Tps.Rapid.Dialogs;
using DRAVEVIO.Robotics.Tps.Windows.Forms.Dialogs;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Dcl.Cfg;
using System.Reflection.Emit;
using MessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using DialogResult = System.Windows.Forms.DialogResult;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
    {
        #region codemembers

        #region InitializeComponent
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            // init members
            this._tpsCtrlRapidTitlebar = new TpsCtrlTitlePanel();
            this._tpsRapidNavigationbar = new TpsCtrlRapidNavigationbar();

            this._tpsRapidNavigationbar.ShowTaskClick += this.OnShowTasks;
            this._tpsRapidNavigationbar.ShowModuleClick += this.OnShowModules;
            this._tpsRapidNavigationbar.ShowRoutineClick += this.OnShowRoutines;
            
            this._fpSysSettings = new FPEditorSysSettings();
            this._rapidTextBoxSettings = new RapidTextBoxSettings(_fpSysSettings);
            this._tpsCtrlRapidEditor = new TpsCtrlRapidEditor(this._ctrlServer, this._rapidTextBoxSettings);
            this._cmdBar = new CommandBar();
            this._miAddInstruction = new MenuItem();
            this._miEdit = new MenuItem();
            this._miDebug = new MenuItem();
            this._miModPos = new MenuItem();
            this._miDecl = new MenuItem();	//hot edit
            // 
            // _tpsCtrlRapidTitlebar
            // 
            this._tpsCtrlRapidTitlebar.FormAppearance = false;
            this._tpsCtrlRapidTitlebar.Icon = Resources.RapidIcon;
            this._tpsCtrlRapidTitlebar.Size = new System.Drawing.Size(640, 24);
            //
            // _tpsRapidNavigationbar
            //
            this._tpsRapidNavigationbar.BackColor = System.Drawing.SystemColors.Control;
            this._tpsRapidNavigationbar.Location = new System.Drawing.Point(2, 24);
            this._tpsRapidNavigationbar.Size = new System.Drawing.Size(636, 30);
            // 
            // _tpsCtrlRapidEditor
            // 
            this._tpsCtrlRapidEditor.BackColor = System.Drawing.SystemColors.Window;
            this._tpsCtrlRapidEditor.Location = new System.Drawing.Point(0, 54);
            this._tpsCtrlRapidEditor.Size = new System.Drawing.Size(640, 293);
            
            // 
            // _cmdBar
            // 
            this._cmdBar.Menu = new MainMenu();
            this._cmdBar.Menu.MenuItems.Add(this._miAddInstruction);
            this._cmdBar.Menu.MenuItems.Add(this._miEdit);
            this._cmdBar.Menu.MenuItems.Add(this._miDebug);
            this._cmdBar.Menu.MenuItems.Add(this._miModPos);
            this._cmdBar.Menu.MenuItems.Add(this._miDecl);	//hot edit
            this._cmdBar.Location = new System.Drawing.Point(2, 347);
            this._cmdBar.Size = new System.Drawing.Size(636, 43);
            // 
            // _miAddInstruction
            // 
            this._miAddInstruction.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDADDINSTR");
            // 
            // _miEdit
            // 
            this._miEdit.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDEDIT");
            // 
            // _miDebug
            // 
            this._miDebug.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDDEBUG");
            // 
            // _miModPos
            // 
            this._miModPos.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDMODPOS");
            
              
            if (this._grantEDIT == null) //PP wants to hide the commandbutton entirely (Functionality in RCO is denied)
            {
                if (_uasShowMsg())
                {
                    this._miAddInstruction.Click += new System.EventHandler(this.uas_click);
                    this._miEdit.Click += new System.EventHandler(this.uas_click);                    
                }
                else
                {
                     this._miAddInstruction.Text = "";   
                     this._miEdit.Text = "";
                }
            }
            else //Enable FB enhancement
            {
                this._miAddInstruction.Toggle = true;
                this._miAddInstruction.Click += new System.EventHandler(this.CmdBarItemAddInstruction_Click);
                this._miEdit.Toggle = true;
                this._miEdit.Click += new System.EventHandler(this.CmdBarItemEdit_Click);
            }

            if (this._grantMOD == null) //PP wants to hide the commandbutton entirely (functionality in RCO is denied)
            {
                if (_uasShowMsg())
                {
                    this._miModPos.Click += new System.EventHandler(this.uas_click);
                }
                else
                {
                     this._miModPos.Text = "";   
                }
            }
            else    // Enable FB enhancement
            {
                this._miModPos.Click += new System.EventHandler(this.CmdBarItemModPos_Click);
                this._miModPos.Enabled = false;
            }
            this._miDebug.Toggle = true;
            // 
            // _miDecl
            // 
            // hot edit
            this._miDecl.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDHIDEDECL");
            this._miDecl.Enabled = true;

            // hot edit
            this._miDebug.Click += new System.EventHandler(this.CmdBarItemDebug_Click);

            // hot edit
            this._miDecl.Click += new System.EventHandler(this.CmdBarItemHotEdit_Click);

            // 
            // TpsCtrlRapidBase
            // 
            this.Controls.Add(this._cmdBar);
            this.Controls.Add(this._tpsCtrlRapidEditor);
            this.Controls.Add(this._tpsRapidNavigationbar);
            this.Controls.Add(this._tpsCtrlRapidTitlebar);
            this.Size = new System.Drawing.Size(640, 390);
            
        }
        #endregion InitializeComponent

        /// <summary>
        /// Gives the command bar, editor, navigation bar and title bar fixed control names. It only
        /// sets Name, so it must run after InitializeComponent has created these four controls, or
        /// the null fields throw.
        /// </summary>
        private void ABBinit()
        {
            this._cmdBar.Name = "PrgEdCmdMainBar"; 
            this._tpsCtrlRapidEditor.Name = "PrgEditor";
            this._tpsRapidNavigationbar.Name = "PrgEdNavBarPanel";
            this._tpsCtrlRapidTitlebar.Name = "PrgEdTitleBar";
        }

        #region subscribes/unsubscribes
        /// <summary>
        /// Attaches this view's handlers to the editor, the control server, the command interface
        /// and the reflector categories PRG_KEYS and WARN_AT_START. RemoveSubscriptions mirrors it
        /// step by step, so any subscription added here needs a matching removal there, or the view
        /// keeps receiving events while inactive.
        /// </summary>
        protected void AddSubscriptions(bool bTaf)
        {
            // subscribe to the events
            try
            {
                // The editor and command interface may be null, so their handlers are attached
                // only when the object exists. The control server is used unchecked and must
                // already be set.
                if (this._tpsCtrlRapidEditor != null)
                    this._tpsCtrlRapidEditor.TextSelectionChanged += new TextSelectionEventHandler(this.TpsCtrlRapidText_TextSelectionChanged);
                this._ctrlServer.ScopeChanged += new EventHandler(this.OnScopeChanged);
                this._ctrlServer.TitleTextChanged += new EventHandler(OnTitleTextChanged);
                this._ctrlServer.ActiveModuleChanged += new EventHandler(OnActiveModuleChanged);
                this._ctrlServer.ActiveTaskChanged += new EventHandler(this._ctrlServer_ActiveTaskChanged);
                this._ctrlServer.TaskExecutionStateChanged += new Dcl.Rapid.Task.ExecutionStateChangeHandler(OnTaskExecutionStateChanged);
                this._ctrlServer.TaskProgramChanged += new Dcl.Rapid.Task.ProgramChangeHandler(OnProgramChanged);
                this._ctrlServer.TaskProgramPointerChanged += new Dcl.Rapid.Task.PCPChangeHandler(OnTaskProgramPointerChanged);
                this._ctrlServer.TaskMotionPointerChanged += new Dcl.Rapid.Task.MotionPointerChangeHandler(this.OnTaskMotionPointerChanged);
                // Mastership changes are followed only when bTaf is true. The same flag must reach
                // RemoveSubscriptions so that this handler is removed exactly when it was added.
                if (bTaf) // controller subscriptions, true if prg ed is taf free floating
                {
                    this._ctrlServer.MastershipPrevilegesChanged += new MastershipPrivilegesHandler(OnMastershipPrivilegesChanged);
                }
                this._ctrlServer.ControllerOperatingModeChanged += new OperatingModeChangeHandler(OnCtrlOpModeChanged);
                this._ctrlServer.ControllerStateChanged += new StateChangeHandler(OnCtrlStateChanged);
                this._ctrlServer.RapidExecutionStatusChanged += new Dcl.Rapid.Rapid.ExecutionStatusChangeHandler(OnRapidExecutionStatusChanged);
                if (this._commandInterface != null)
                    this._commandInterface.TextWritten += new EventHandler(this._commandInterface_TextWritten);
                // subscribe to tafreflector event
                TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(TafReflector_TafReflectorMessage), new string[] { "PRG_KEYS" });
                TafReflector.SubscribeCategory(this, new TafReflectorEventHandler(TafReflector_WarnAtStart), new string[] { "WARN_AT_START" });
            }
            catch (GeneralException e)
            {
                // A GeneralException goes through ReThrowException and any other exception through
                // GenerateException, each tagged with the method name. Install and the activation
                // methods use the same split.
                ExceptionHelp.ReThrowException(this, "AddSubscriptions", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "AddSubscriptions", e);
            }
        }

        /// <summary>
        /// Detaches each handler that AddSubscriptions attaches, in the same order. Each removal
        /// builds a new delegate, but C# removes a handler whose target and method match, so these
        /// new instances still detach the earlier ones.
        /// </summary>
        protected void RemoveSubscriptions(bool bTaf)
        {
            // unsubscribe from the events
            try
            {
                if (this._tpsCtrlRapidEditor != null)
                    this._tpsCtrlRapidEditor.TextSelectionChanged -= new TextSelectionEventHandler(this.TpsCtrlRapidText_TextSelectionChanged);
                this._ctrlServer.ScopeChanged -= new EventHandler(this.OnScopeChanged);
                this._ctrlServer.TitleTextChanged -= new EventHandler(OnTitleTextChanged);
                this._ctrlServer.ActiveModuleChanged -= new EventHandler(OnActiveModuleChanged);
                this._ctrlServer.ActiveTaskChanged -= new EventHandler(this._ctrlServer_ActiveTaskChanged);
                this._ctrlServer.TaskExecutionStateChanged -= new Dcl.Rapid.Task.ExecutionStateChangeHandler(OnTaskExecutionStateChanged);
                this._ctrlServer.TaskProgramChanged -= new Dcl.Rapid.Task.ProgramChangeHandler(OnProgramChanged);
                this._ctrlServer.TaskProgramPointerChanged -= new Dcl.Rapid.Task.PCPChangeHandler(OnTaskProgramPointerChanged);
                this._ctrlServer.TaskMotionPointerChanged -= new Dcl.Rapid.Task.MotionPointerChangeHandler(this.OnTaskMotionPointerChanged);
                if (bTaf) // Controller subscriptions, true if prg ed is taf free floating
                {
                    this._ctrlServer.MastershipPrevilegesChanged -= new MastershipPrivilegesHandler(OnMastershipPrivilegesChanged);
                }
                this._ctrlServer.ControllerOperatingModeChanged -= new OperatingModeChangeHandler(OnCtrlOpModeChanged);
                this._ctrlServer.ControllerStateChanged -= new StateChangeHandler(OnCtrlStateChanged);
                this._ctrlServer.RapidExecutionStatusChanged -= new Dcl.Rapid.Rapid.ExecutionStatusChangeHandler(OnRapidExecutionStatusChanged);
                if (this._commandInterface != null)
                    this._commandInterface.TextWritten -= new EventHandler(this._commandInterface_TextWritten);
                // unsubscribe from tafreflector event
                TafReflector.UnsubscribeCategory(this, new TafReflectorEventHandler(TafReflector_TafReflectorMessage), new string[] { "PRG_KEYS" });
                TafReflector.UnsubscribeCategory(this, new TafReflectorEventHandler(TafReflector_WarnAtStart), new string[] { "WARN_AT_START" });                
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "RemoveSubscriptions", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "RemoveSubscriptions", e);
            }
        }


        #endregion subscribes/unsubscribes

        /// <summary>
        /// Prepares the view when it is first opened and returns true only after reaching
        /// InitCommandInterface. It returns false early when the controller is in Fail state, when
        /// there are no tasks (setting noTask), when init data cannot be applied, or when task
        /// setup fails. When several Normal tasks exist, the choice is left to the task dialog,
        /// whose Closed event goes to TaskOpenDialogClosed.
        /// </summary>
        internal bool Install(object initData, ref bool noTask)
        {
            try
            {
                // The view becomes the server's active control first. On the multi-task path
                // below, the task dialog takes that role instead.
                this.CtrlServer.ActiveControl = this;
				
                // A controller state of Fail cannot be handled here; powering off is the only solution.
                if (this.CtrlServer.State == StateType.Fail)
                {
                    // Dismissal of this box is routed to OnCloseViewForce, and nothing is loaded.
                    GTPUMessageBox.Show(this.Parent, new MessageBoxEventHandler(this.OnCloseViewForce), Resources.Manager.GetString("COMMON_TXT_INSYSTEMFAILURE"), Resources.Manager.GetString("COMMON_TXT_INSYSTEMFAILURETITLE"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
                    return false;
                }
				
				// if no tasks..
                if (this.CtrlServer.Tasks.Length < 1)
                {
                    // With no task there is nothing to navigate or edit, so the navigation
                    // handlers and the Edit and Debug handlers are detached. Removing a handler
                    // that was never attached, as with Edit when the edit grant was null, does
                    // nothing.
                    this._tpsRapidNavigationbar.ShowTaskClick -= new System.EventHandler(this.OnShowTasks);
                    this._tpsRapidNavigationbar.ShowModuleClick -= new System.EventHandler(this.OnShowModules);
                    this._tpsRapidNavigationbar.ShowRoutineClick -= new System.EventHandler(this.OnShowRoutines);
                    this._miEdit.Click -= new System.EventHandler(this.CmdBarItemEdit_Click);
                    this._miDebug.Click -= new System.EventHandler(this.CmdBarItemDebug_Click);
                    noTask = true;
                    return false;
                }

                // Init data names a task, a module and a row, and the editor opens at the routine
                // that contains that row.
                if (initData != null)
                {
                    ModuleInfo moduleInfo = null;
                    TextPos textPos = TextPos.Empty;
                    try
                    {
                        // If initData is not a RapidEditorInitData, reid is null. The next line
                        // then throws into the catch below with moduleInfo still null, which ends
                        // in the error box.
                        RapidEditorInitData reid = initData as RapidEditorInitData;
                        // The module is addressed by a URL made of the controller URL, /RAPID/,
                        // the task name and the module name.
                        moduleInfo = new ModuleInfo(ModuleInfo.CreateFromUrl(DclBase.ControllerUrl + "/RAPID/" + reid.TaskName + "/" + reid.ModuleName));

                        // The using block disposes the module object once the routine at the row
                        // has been found.
                        Dcl.Rapid.Module strModule = new Dcl.Rapid.Module(moduleInfo);
                        int startPositionProcedure;
                        using (strModule)
                        {
                            // The start column is the indent length of the row plus one, pointing
                            // just past the indent. For example, a row indented by four characters
                            // gives column 5.
                            startPositionProcedure = StringOperations.GetIndent(strModule.GetText(reid.Row, reid.Row)).Length + 1;
                            textPos = new TextPos(moduleInfo, reid.Row, startPositionProcedure, -1, -1);
                            // The routine enclosing that position becomes the server's current
                            // routine, with its module taken from the symbol's own module URL.
                            SymbolInfo symbolInfo = strModule.GetRoutine(textPos);
                            RoutineInfo ri = new RoutineInfo(symbolInfo.Name, ModuleInfo.CreateFromUrl(symbolInfo.ModuleUrl), symbolInfo.Type);
                            this.CtrlServer.SetRoutine(ri);
                        }
                        this._tpsCtrlRapidEditor.LoadModule(textPos);
                    }
                    catch (System.Exception e)
                    {
                        // Recovery path. If both the module and the position were resolved before
                        // the failure, the module alone is opened at that position and the error
                        // is only traced. Otherwise, or if that fallback also throws,
                        // exceptionTrap is set and the view closes through an error box.
                        bool exceptionTrap = false;                        
                        if (this.CtrlServer != null && moduleInfo != null && textPos != TextPos.Empty)
                        {
                            // we successfully decoded initData and
                            // we found the module in the controller
                            // we will now load it.
                            try
                            {
                                // Falls back to a module-level selection in place of the
                                // routine-level one.
                                this.CtrlServer.SetModule(moduleInfo);
                                this._tpsCtrlRapidEditor.LoadModule(textPos);
                                // module was loaded and placed on display
                                // trap the exception we got above.
                                ExceptionHelp.TraceHandledSystemExceptions(this,
                                                                           "Install",
                                                                           e,
                                                                           " Failed to install from initData. Module opened successfully! ");
                            }
                            catch
                            {
                                // this must be never happen
                                exceptionTrap = true;
                            }
                        }
                        else
                        {
                            exceptionTrap = true;
                        }

                        // The original exception is traced, then an error box whose dismissal goes
                        // to OnCloseViewForce is shown, and Install reports false.
                        if (exceptionTrap)
                        {
                            // just trap the exception we got above.
                            ExceptionHelp.TraceHandledSystemExceptions(this,
                                                                       "Install",
                                                                       e,
                                                                       " Failed to install from initData! ");
                            GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.OnCloseViewForce), Resources.Manager.GetString("VIEWRCO_TXT_ERRORINITDATA"), Resources.Manager.GetString("VIEWRCO_TXT_RAPIDEDCAP"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                            return false;
                        }
                    }
                }
                else
                {

                    // With no init data, the task comes from the controller: a single Normal task
                    // is opened directly, while several bring up the task dialog.
                    TaskInfo t = null;
                    try
                    {
                        //check if there are more than 1 task
                        int count = 0;
                        // lastValidTask ends as the index of the first Normal task, because the
                        // loop breaks on the second before assigning. Example: for tasks [other,
                        // Normal, Normal], count reaches 2 at index 2 and the dialog opens. For
                        // [other, Normal], count is 1 and lastValidTask is 1. With no Normal task,
                        // it stays -1.
                        int lastValidTask = -1;
                        for (int i = 0; i < this.CtrlServer.Tasks.Length; i++)
                        {
                            if (this.CtrlServer.Tasks[i].Type == TaskType.Normal)
                            {
                                count++;
                                if (count > 1)
                                {
                                    break;
                                }
                                lastValidTask = i;
                            }
                        }

                        // An existing dialog is reused and pointed at the current server. Either
                        // way it is initialised again before it is shown.
                        if (count > 1)
                        {
                            // show the task open dialog
                            if (this._tpsCtrlTaskOpenDialog != null)
                                this._tpsCtrlTaskOpenDialog.ChangeCtrlServer(this.CtrlServer);
                            else
                                this._tpsCtrlTaskOpenDialog = new TpsCtrlTaskOpenDialog(this.CtrlServer);
                            this._tpsCtrlTaskOpenDialog.Init();
                            this._tpsCtrlTaskOpenDialog.Closed += new EventHandler(this.TaskOpenDialogClosed);
                            this._tpsCtrlTaskOpenDialog.RefreshRequest += new EventHandler(this.OnRapidListDialog_RefreshRequest);
                            this._tpsCtrlTaskOpenDialog.ShowMe(this);
                            // This flag makes DeactivateBase and ActivateBase skip their work
                            // while the dialog is up, and the dialog becomes the active control.
                            this._bTaskOpenDialogOpen = true;
                            this.CtrlServer.ActiveControl = this._tpsCtrlTaskOpenDialog;
                        }
                        else
                        {
                            //show the module open dialog
                            if (lastValidTask > -1)
                            {
                                t = this.CtrlServer.Tasks[lastValidTask];
                            }
                            else
                            {
                                // No Normal task was found, so the first task is used. Tasks has
                                // at least one entry here, because the empty case returned
                                // earlier.
                                t = this.CtrlServer.Tasks[0];
                            }
                            this.CtrlServer.SetTask(t);
                            this.TryLoadProgram();
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionHelp.TraceHandledSystemExceptions(this, "Install", e);
                        // t is still null if the exception came from the task scan or from the
                        // task open dialog, so the task name is then left out of this message.
                        GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.OnCloseViewForce), Resources.Manager.GetString("VIEWRCO_TXT_ERRORCREATINGTASK") + (t != null ? t.Name : string.Empty), Resources.Manager.GetString("VIEWRCO_TXT_RAPIDEDCAP"), MessageBoxIcon.Warning, MessageBoxButtons.OK);
                        return false;
                    }
                }
                // Reached on every path that did not return false, including the task-dialog path,
                // so the command interface is set up even before a task is picked.
                this.InitCommandInterface();
                return true;
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Install", e);
                return false;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Install", e);
                return false;
            }
        }

        /// <summary>
        /// Saves state and detaches handlers when the view is left. ActivateBase compares the
        /// program pointer and motion pointer position stored here to see whether they moved in the
        /// meantime. Nothing happens while the task dialog is open, and ActivateBase then also
        /// skips resubscribing, so the two stay paired.
        /// </summary>
        internal void DeactivateBase(bool bTaf)
        {

            try
            {
                if (this._bTaskOpenDialogOpen)
                    return;
                this.RemoveSubscriptions(bTaf);
                this.CtrlServer.Sleep();
                // A null pointer is stored too. ActivateBase then passes false to the pointer-sync
                // work item, since that flag needs both pointers.
                if (CtrlServer.ProgramPointer != null)
                    this._ppOnDeactivate = CtrlServer.ProgramPointer;
                else
                    this._ppOnDeactivate = null;

                if (CtrlServer.MotionPointer != null)
                    this._mpPosOnDeactivate = CtrlServer.MotionPointer.Position;
                else
                    this._mpPosOnDeactivate = null;

                // The statement list extension is copied into the server while the view goes
                // inactive.
                this.CtrlServer.PrevSmtListExtension = this._commandInterface.GetStatementListExtension();
                if (this._tpsCtrlModPos != null)
                    this._tpsCtrlModPos.CloseDialog();

                // The warn-at-start and mechanical-unit dialogs, and any open modify-position
                // dialog, are closed so none is left open while the view is inactive.
                this._closeWarnAtStartDialog();
                this._tpsMechUnitManager.CloseMechUnitChangedDialog();
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "IRapidEditor.Deactivate", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "IRapidEditor.Deactivate", e);
            }
        }

        /// <summary>
        /// Brings the view up to date when it regains focus. It restarts watching, re-reads state,
        /// resubscribes, and rebuilds lists if the server flagged an update. It then redraws the
        /// program and motion pointers, the active module and the title. While the task dialog is
        /// open, everything is skipped except clearing _ppWhenChangedText.
        /// </summary>
        internal void ActivateBase(bool bTaf)
        {
            try
            {
                this._ppWhenChangedText = null;
                if (!this._bTaskOpenDialogOpen)
                {
                    // A pending change to the show-message setting is applied once and its flag
                    // cleared.
                    if (_bUASShowMessageChanged)
                    {
                        this._bUASShowMessageChanged = false;
                        this.UpdateUASShowMessage();
                    }
                    // The program pointer is remembered only when the server reports that an
                    // update is needed.
                    if (this.CtrlServer.UpdatedNeeded)
                        this._ppWhenChangedText = this.CtrlServer.ProgramPointer;
                    this.CtrlServer.Watch();
                    this.ReadState();

                    // Outside Automatic mode, SleepProgramChange is called, after Watch and
                    // ReadState.
                    if (this.CtrlServer.Mode != OperatingModeType.Automatic)
                    {
                        this.CtrlServer.SleepProgramChange();
                    }

                    this.AddSubscriptions(bTaf);

                    // ExecuteServiceRoutine starts false and stays false without a task. With a
                    // task, it is true when ExecutionType is Forever. If reading ExecutionType
                    // throws, ExecutionLevel being ServiceRoutine decides instead.
                    this.CtrlServer.ExecuteServiceRoutine = false;
                    if (this.CtrlServer.Task != null)
                    {
                        try 
                        {
                            this.CtrlServer.ExecuteServiceRoutine = (this.CtrlServer.Task.ExecutionType == RobExecutionType.Forever);
                        }
                        catch 
                        {
                            this.CtrlServer.ExecuteServiceRoutine = (this.CtrlServer.Task.ExecutionLevel == RobExecutionLevel.ServiceRoutine);
                        }
                        
                    }                   

                    // A full refresh happens only when an update is needed and _bInit is false.
                    // Otherwise, including when _bInit is set, the update flag is just cleared.
                    if (this.CtrlServer.UpdatedNeeded && !this._bInit)
                    {
                        // Undo history and any open server message box are discarded before the
                        // lists are rebuilt.
                        if (this._commandInterface != null)
                            this._commandInterface.ClearUndoAndRedoStack();
                        if (this.CtrlServer.MsgBox != null)
                        {
                            IGTPUMessageBox msgBox = (IGTPUMessageBox)this.CtrlServer.MsgBox;
                            msgBox.Close(DialogResult.None);
                            this.CtrlServer.MsgBox = null;
                        }
                        // The routine is captured before the module and routine lists are rebuilt
                        // and set again afterwards when it is non-null, so the refresh keeps the
                        // current routine.
                        RoutineInfo routineInfo = this.CtrlServer.RoutineInfo; // preserve routine
                        this.CtrlServer.UpdateModuleList();
                        this.CtrlServer.UpdateRoutineList();
                        if (routineInfo != null)
                        {
                            this.CtrlServer.SetRoutine(routineInfo);
                        }
                        // With no module left, the editor is cleared. An open module selector
                        // refills its list, and a routine selector or change-instruction dialog is
                        // closed, returning control to this view.
                        if (this.CtrlServer.Module == null)
                        {
					        this._tpsCtrlRapidEditor.Relax(null,null);
                           
                            if (this.CtrlServer.ActiveControl is TpsCtrlModuleSelector)
                                ((TpsCtrlModuleSelector)this.CtrlServer.ActiveControl).FillList();
                            else if (this.CtrlServer.ActiveControl is TpsCtrlRoutineSelector)
                            {
                                // Closed is detached while the routine selector is closed from
                                // code, so _ctrlRoutineSelector_Closed does not run for this
                                // close. It is reattached right after.
                                this._ctrlRoutineSelector.Closed -= new EventHandler(this._ctrlRoutineSelector_Closed);
                                ((TpsCtrlRoutineSelector)this.CtrlServer.ActiveControl).CloseMe();
                                this._ctrlRoutineSelector.Closed += new EventHandler(this._ctrlRoutineSelector_Closed);
                                this.CtrlServer.ActiveControl = this;
                            }
                            else if (this.CtrlServer.ActiveControl is TpsCtrlChangeInstruction)
                            {
                                ((TpsCtrlChangeInstruction)this.CtrlServer.ActiveControl).Hide();
                                ((TpsCtrlChangeInstruction)this.CtrlServer.ActiveControl).Dispose();
                                this.CtrlServer.ActiveControl = this;
                            }
                        }
                        else
                        {
                            // With a module still present, an open selector refills its list and a
                            // change-instruction dialog is closed. The editor then redraws through
                            // ProgramChanged.
                            if (this.CtrlServer.ActiveControl is TpsCtrlRoutineSelector)
                            {
                                ((TpsCtrlRoutineSelector)this.CtrlServer.ActiveControl).FillList();
                            }
                            else
                            {
                                if (this.CtrlServer.ActiveControl is TpsCtrlModuleSelector)
                                    ((TpsCtrlModuleSelector)this.CtrlServer.ActiveControl).FillList();
                                else if (this.CtrlServer.ActiveControl is TpsCtrlChangeInstruction)
                                {
                                    ((TpsCtrlChangeInstruction)this.CtrlServer.ActiveControl).Hide();
                                    ((TpsCtrlChangeInstruction)this.CtrlServer.ActiveControl).Dispose();
                                    this.CtrlServer.ActiveControl = this;
                                }
                            }

                            this._tpsCtrlRapidEditor.ProgramChanged(null, null);
                        }
                    }
                    else
                        this.CtrlServer.UpdatedNeeded = false;

                    ProgramPointer pp = this.CtrlServer.ProgramPointer;
                    // if we have a program pointer, but no module in the ModuleSelector (i.e. RapidListDlg), load it..
                    if (pp != null && this.CtrlServer.Module == null)
                        this.LoadFromProgramPointer(pp);

                    // The pointer marker is drawn at the pointer's start row only when the
                    // pointer's module URL equals the loaded module's URL. Otherwise it is hidden.
                    if (pp != null && this.CtrlServer.Module != null)
                    {
                        if (pp.Module.Url != this.CtrlServer.Module.Info.Url)
                            this._tpsCtrlRapidEditor.HideProgramPointer();
                        else
                            this._tpsCtrlRapidEditor.SetProgramPointer(pp.Position.StartRow);
                    }
                    else
                    {
                        this._tpsCtrlRapidEditor.HideProgramPointer();
                    }
                    this.CtrlServer.UpdateMotionPointer();
                    // True is passed only when a motion pointer exists and its position is not
                    // equal to the one saved by DeactivateBase.
                    this._tpsCtrlRapidEditor.UpdateMotionPointer(CtrlServer.MotionPointer != null && !CtrlServer.MotionPointer.Position.Equals((object)this._mpPosOnDeactivate));
                    this.OnExecutionUpdate(null, null);
                    this.OnActiveModuleChangedUpdate(null, null);
                    this.OnTitleTextChangedUpdate(null, null);

                    //This is intended to close the GoToPositionPanel if there 
                    //is no cursor inside the Text Editor (neither location nor range selection).
                    if (this._tpsCtrlRapidEditor.SelectedObject == null && this._goToPosPanel != null)
                        this.CloseGoToPositionPanel();
                    // The hide-declarations item is updated with whether the view itself, not a
                    // dialog, is the active control.
                    this.UpdateHideDeclCmdBarItem(this.CtrlServer.ActiveControl == this);	// update the view menu item)

                    pp = this.CtrlServer.ProgramPointer;
                    // The pointer is read again after the loads above. The work item gets true
                    // only when both the current and saved pointers exist and differ in start row
                    // or module URL. For example, a pointer that moved from row 12 to row 15 of
                    // the same module passes true. It runs on a thread-pool thread.
                    System.Threading.ThreadPool.QueueUserWorkItem(this.DoTaskProgramPointerChangedAndSyncPers,
                        (pp != null && this._ppOnDeactivate != null && (pp.Position.StartRow != this._ppOnDeactivate.Position.StartRow ||
                            pp.Position.ModuleInfo.Url != this._ppOnDeactivate.Position.ModuleInfo.Url)));

                    // Jogging is set up for the task's mechanical unit unless the task selector is
                    // the active control.
                    if (this.CtrlServer.Task != null && this.CtrlServer.ActiveControl != this._ctrlTaskSelector)
                    {
                        this._tpsMechUnitManager.ActivateMechUnitForJogging(_ctrlServer.Task);
                    }

                }
            }
            catch (GeneralException e)
            {
                ExceptionHelp.ReThrowException(this, "Activate", e);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "Activate", e);
            }
        }


        #endregion codemembers

        #region EventHandling

        #region utility

        /// <summary>
        /// Asks the user to create a program, open one or cancel, and
        /// NoProgramMessageBoxEventHandler handles the choice. Only Exception is caught here, so
        /// any failure goes through GenerateException.
        /// </summary>
        protected void NoProgramFound()
        {
            try
            {
                string[] buttons = {
						  Resources.Manager.GetString("VIEWRCO_TXT_NOPROGRAM_CREATEBTN"),
						  Resources.Manager.GetString("VIEWRCO_TXT_NOPROGRAM_OPENBTN"),
						  Resources.Manager.GetString("COMMON_TXT_CANCEL")
					  };
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(this.NoProgramMessageBoxEventHandler), Resources.Manager.GetString("VIEWRCO_TXT_NOPROGRAM_CREATEOROPEN"), Resources.Manager.GetString("VIEWRCO_TXT_NOPROGRAM_CAPTION"), MessageBoxIcon.Question, buttons);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "NoProgramFound", e);
            }
        }


        #endregion utility


        #endregion EventHandling
    }
}
