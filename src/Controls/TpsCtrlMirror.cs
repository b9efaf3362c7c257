/*
 * A dialog that mirrors a task's whole program, one program module or one routine into a copy
 * whose name the user enters. OnLoad opens the task, derives the base frame from the task's
 * mechanical units, fills the module list and creates a MirrorHelper whose Error event marks the
 * attempt as failed. Selection changes in the two combo boxes go through UpdateUI, which keeps the
 * open module and routine in step with the selection and sets the mode. The action item only asks
 * for confirmation. Action_Ack then initialises the helper, and StartMirror checks work objects
 * before calling the matching MirrorHelper method.
 */
using System;
using System.Text;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Dcl.Taf;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers;

using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using Motion = DRAVEVIO.Robotics.Dcl.Motion;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	#region TpsCtrlVerges

	internal class TpsCtrlMirror : GTPUMasterDialog_Input1 
	{
		/// <summary>
		/// Index 0 is a fixed entry for the whole task program; program modules of the task follow
		/// from index 1, each carrying its ModuleInfo.
		/// </summary>
		ComboBox  _cbModules;
		/// <summary>
		/// Index 0 is a text-only entry (RInfo null) meaning the whole selected module; that
		/// module's routines follow from index 1.
		/// </summary>
		ComboBox  _cbRoutines;
		
		Button    _btABC;
		
		TextBox   _txtNewName;

		Label     _lbNewName;
		Label     _lbModule ;
		Label     _lbRoutine;
		
		MenuItem  _miAdv;
	
		/// <summary>
		/// Set by UpdateUI; decides which MirrorHelper method StartMirror calls and which name rule
		/// IsNewNameValid applies.
		/// </summary>
		Mode _actMode;
		
		string     _taskUrl;
		/// <summary>
		/// Opened in OnLoad from _taskUrl and released in Dispose.
		/// </summary>
		Task       _task;
		/// <summary>
		/// Open objects for the current selection; UpdateUI disposes the previous ones before
		/// replacing them, and they are null while the task entry is selected.
		/// </summary>
		Module     _module;
		Routine    _routine;
		RapidDataBrowser _rdBrowser;

		/// <summary>
		/// URL of the last system module seen by Update_Modules; handed to the advanced dialog.
		/// </summary>
		string    _sysModuleUrl;
		ModuleInfo _moduleInfo;
		RoutineInfo _routineInfo;

		/// <summary>
		/// Settings for the custom method; they change only when the advanced dialog closes with
		/// OK.
		/// </summary>
		RapidDataInfo _wObjInfo;
		RapidDataInfo _mirrorFrameInfo;
		/// <summary>
		/// Starts as 0 in the constructor and is handed to the advanced dialog, InitForCustom and
		/// the custom confirmation text.
		/// </summary>
		RobTarget.MirrorAxis _mirrorAxis;
		/// <summary>
		/// True selects the base-frame method: the work-object check then compares against "wobj0",
		/// and InitForBaseFrame ignores the three fields above.
		/// </summary>
		bool  _baseFrameMethod;
		/// <summary>
		/// Filled in OnLoad from the base frame of the task's mechanical unit.
		/// </summary>
		Pose _baseFrame;

		MirrorHelper _mHelper;

		DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _tpsRM;  
		
		/// <summary>
		/// Set by OnMirrorError; StartMirror skips the base action while it is true.
		/// </summary>
		bool _error;

		/// <summary>
		/// Set only when a single module is mirrored; stays empty for program and routine
		/// mirroring.
		/// </summary>
		private string _newModuleName;
		public string NewModuleName
		{
			get { return _newModuleName; }
		}

		#region ContructorAndInitialization

		/// <summary>
		/// Only stores the task URL and defaults; controller objects are opened later in OnLoad.
		/// Exceptions are passed to ExceptionHelp.
		/// </summary>
		public TpsCtrlMirror(string taskUrl)
		{
			try
			{
				// Must exist before InitializeComponent, which reads the first combo entries'
				// texts from it.
				_tpsRM = new DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager();
				InitializeComponent();
				
				ABBinit();

				_taskUrl = taskUrl;
			
				_task          = null;
				_module        = null;
				_moduleInfo    = null;
				_routineInfo   = null;
				_baseFrameMethod = true;

				_wObjInfo          = new RapidDataInfo();
				_mirrorFrameInfo   = new RapidDataInfo();
				_mirrorAxis        = 0;
				
				_lbNewName       .Font = _lbModule   .Font = _lbRoutine.Font = TpsFont.Font11;
				_txtNewName.Font                         = TpsFont.Font14;
				_txtNewName.ForeColor                    = System.Drawing.Color.Green;

				this.Name = "PrgEdMir";

                this._newModuleName = String.Empty;
			}
			catch( Exception ex)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlMirror", ex);
			}
		}

		/// <summary>
		/// Lays out the controls. The new-name text box, its label and the "..." button start on
		/// the module row; UpdateUI moves them to whichever row was selected last.
		/// </summary>
		private void InitializeComponent()
		{
			this._cbModules    = new ComboBox();
			this._cbRoutines   = new ComboBox();
			this._btABC        = new Button();
			this._txtNewName   = new TextBox();
			this._lbNewName    = new Label();
			this._lbModule     = new Label();
			this._lbRoutine    = new Label();
			this._miAdv        = new MenuItem();

			_cbModules.Location = new System.Drawing.Point(10, 64);
			_cbModules.Size     = new System.Drawing.Size(278, 30);
			_cbModules.Font     = TpsFont.Font11;
			_cbModules.Items.Add( new MyComboItem( _tpsRM.GetString("VIEWRCO_TXT_MIR_TASK") ) );

			_cbRoutines.Location    = new System.Drawing.Point(10, 148);
			_cbRoutines.Size        = new System.Drawing.Size(278, 30);
			_cbRoutines.Font       =  TpsFont.Font11;
			_cbRoutines.Items.Add( new MyComboItem( _tpsRM.GetString("VIEWRCO_TXT_MIR_ROUT_MOD") ) );

			_btABC         .Location = new System.Drawing.Point(319, 64);
			_btABC         .Size     = new System.Drawing.Size(56, 24);
			_btABC         .Text     = "...";
			_btABC         .Click   += new EventHandler(_btABC_Click);
		
			_txtNewName    .Location = new System.Drawing.Point(400, 64);
			_txtNewName    .Size     = new System.Drawing.Size(210, 22);

			_lbNewName     .Location = new System.Drawing.Point(400, 64);			
			_lbNewName     .Size     = new System.Drawing.Size(96, 16);

			_lbModule      .Location = new System.Drawing.Point(10, 30);
			_lbModule      .Size     = new System.Drawing.Size( 88, 16);

			_lbRoutine     .Location = new System.Drawing.Point(10, 114);
			_lbRoutine     .Size     = new System.Drawing.Size( 88, 16);
		
			_miAdv         .Click   += new System.EventHandler(_miAdv_Click);

			_miAdv         .Width   += _miAdv.Width / 2;

			this.MainPanel.Controls.Add( _lbNewName    );			
			this.MainPanel.Controls.Add( _txtNewName   );
			this.MainPanel.Controls.Add( _btABC        );
			this.MainPanel.Controls.Add( _cbModules    );
			this.MainPanel.Controls.Add( _cbRoutines   );			
			this.MainPanel.Controls.Add( _lbModule     );
			this.MainPanel.Controls.Add( _lbRoutine    );

			this.Menu = new MainMenu();
			this.Menu.MenuItems.Add(_miAdv);

			this.ActionItemEnabled = true;
			this.CancelItemEnabled = true;
		}

		private void ABBinit()
		{
			_cbModules   .Name  = "PrgEdMirModCbox";
			_cbRoutines  .Name  = "PrgEdMirRtnCbox";
			_btABC       .Name  = "PrgEdMirAbcBtn";
		}

		/// <summary>
		/// Called from OnLoad after Update_Modules, not from the constructor.
		/// </summary>
		private void InitializeText()
		{
            this.Text                     = _tpsRM.GetString("VIEWRCO_TXT_MIRROR");

            this._lbNewName.Text          = _tpsRM.GetString("VIEWRCO_TXT_MIR_NEWNAME:");
            this._lbModule.Text           = _tpsRM.GetString("VIEWRCO_TXT_MIR_MODULE:");
            this._lbRoutine.Text          = _tpsRM.GetString("VIEWRCO_TXT_MIR_ROUTINE:");

            this._miAdv.Text              = _tpsRM.GetString("VIEWRCO_TXT_MIR_ADVOPTIONS");
			
            this.LabelItemType.Text       = _tpsRM.GetString("VIEWRCO_TXT_MIR_TASK:");
            this.LabelDescription.Text    = _tpsRM.GetString("VIEWRCO_TXT_MIR_DESC");
            this.LabelAction.Text         = _tpsRM.GetString("VIEWRCO_TXT_MIR_ACTION");
		}

		#endregion

		/// <summary>
		/// checkWobjs is true on the first pass from Action_Ack and false when the user has already
		/// accepted the work-object warning in Warning_Closed, so the check is not repeated. The
		/// base action runs afterwards only if no mirror error was reported.
		/// </summary>
		private void StartMirror(bool checkWobjs)
		{
			try
			{				
				Cursor.Current = Cursors.WaitCursor;

				// Cleared so that an error from an earlier attempt does not block this one.
				_error = false;

				if( checkWobjs )
				{
					String wname = _wObjInfo.Name;

					// With the base-frame method, targets are compared against wobj0 instead of
					// the chosen work object.
					if( _baseFrameMethod )
					{
                        wname = "wobj0";
					}

					bool proceed;

					if( _actMode == Mode.Module )
					{
						// Index 0 is the whole-program entry.
						if( _cbModules.SelectedIndex == 0 )
						{
							proceed = CheckWorkObjects_Program( wname );
						}
						else
						{
							proceed = CheckWorkObjects_Module( _module, wname );
						}
					}
					else
					{
						proceed = CheckWorkObjects_Routine( _module, _routine, wname );
					}

					// The warning box answers asynchronously; returning here leaves the
					// continuation to Warning_Closed.
					if( !proceed )
						return;
				}

				if( _actMode == Mode.Module )
				{
					if( _cbModules.SelectedIndex == 0 )
					{
						// One slot fewer than the item count because index 0 is the task entry:
						// with 4 items, modules at indices 1 to 3 go to selModules[0] to [2].
						ModuleInfo[] selModules = new ModuleInfo[ _cbModules.Items.Count - 1];

						for( int i=1; i < _cbModules.Items.Count; i++ )
						{
							selModules[i-1] = ((MyComboItem)_cbModules.Items[i]).MInfo;
						}
						_mHelper.MirrorProgram( selModules, _txtNewName.Text );
					}
					else
					{
						_mHelper.MirrorModule( _module, _txtNewName.Text );
                        _newModuleName = _txtNewName.Text;
                    }
				}
				else // Routine
				{
		      		_mHelper.MirrorRoutine( _module, _routine, _txtNewName.Text );
				}
			}
			catch( DRAVEVIO.Robotics.GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "StartMirror", ge );
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( this, "StartMirror", ex );
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}

			// OnMirrorError sets _error when the helper raises Error; only an attempt without that
			// flag reaches the base action.
			if( !_error )
			{
				base.ActionItem_Click( this, EventArgs.Empty );
			}
		}
		
		/// <summary>
		/// The sender carries the message text rather than the helper. It is shown to the user, and
		/// the attempt is marked as failed.
		/// </summary>
		private void OnMirrorError(object sender, EventArgs e)
		{	
			GTPUMessageBox.Show( this, null, sender as string);
			_error = true;
		}
		#region Update_UI

		/// <summary>
		/// Module mode covers both the whole program and a single module; _cbModules.SelectedIndex
		/// tells them apart.
		/// </summary>
		private enum Mode { Module, Routine };

		/// <summary>
		/// Both SelectedIndexChanged handlers are detached first, so setting
		/// _cbRoutines.SelectedIndex inside does not call back into UpdateUI. In module mode, the
		/// routine list is rebuilt only for the task entry or a different module. In routine mode,
		/// the index 0 entry switches back to mirroring the whole module.
		/// </summary>
		private void UpdateUI( Mode mode )
		{
			try
			{
				_cbModules.SelectedIndexChanged   -= new System.EventHandler(this._cbModules_SelectedIndexChanged);
				_cbRoutines.SelectedIndexChanged  -= new System.EventHandler(this._cbRoutines_SelectedIndexChanged);

				_txtNewName.Text = string.Empty;

                Label labelToHide = null;
                ComboBox selectedCombo = null;

				if( mode == Mode.Module )
				{
					MyComboItem mcboItem = (MyComboItem)_cbModules.SelectedItem;
					
					// Reselecting the module that is already loaded skips the rebuild and keeps
					// the open Module and its routine list.
					if( _cbModules.SelectedIndex == 0
						|| _moduleInfo == null
						|| _moduleInfo.Name != mcboItem.MInfo.Name )
					{
						// Runs down to 1 so the header entry at index 0 stays; removing from the
						// end keeps the remaining indices valid.
						for( int i=_cbRoutines.Items.Count - 1; i > 0; i-- )
						{
							_cbRoutines.Items.RemoveAt(i);
						}

						if( _module != null )
							_module.Dispose();

						if( _routine != null )
							_routine.Dispose();
					
						_routine     = null;
						_routineInfo = null;
						_module      = null;
						_moduleInfo  = null;

						if( _cbModules.SelectedIndex == 0 ) // TaskIndex
						{
							_cbRoutines.Enabled = false;

							((MyComboItem)_cbRoutines.Items[0])._txt = _tpsRM.GetString("VIEWRCO_TXT_MIR_ROUT_PRG");

							// Suggested name: program "Prog" gives "Prog_m".
							_txtNewName.Text = _task.ProgramName + "_m";

							_actMode = Mode.Module;

							// Moves the name controls back to the module row, since routine mode
							// may have moved them.
							_txtNewName.Location = new System.Drawing.Point(400,64);
							_btABC     .Location = new System.Drawing.Point(319, 64);
							_lbNewName .Location = new System.Drawing.Point(400,30);
						}
						else // Module Selected
						{
							_cbRoutines.Enabled = true;

							_actMode = Mode.Module;
						
							_moduleInfo       = mcboItem.MInfo;
							_module           = new Module(_moduleInfo);
							_txtNewName.Text = _moduleInfo.Name + "_m";

							foreach( RoutineInfo ri in _module.Routines )
							{
								_cbRoutines.Items.Add( new MyComboItem(ri) );
							}
						
							// More than one item means at least one routine was added; otherwise
							// the header says the module has none.
							if( _cbRoutines.Items.Count > 1 )
							{
								((MyComboItem)_cbRoutines.Items[0])._txt = _tpsRM.GetString("VIEWRCO_TXT_MIR_ROUT_MOD");
							}
							else
							{
								((MyComboItem)_cbRoutines.Items[0])._txt = _tpsRM.GetString("VIEWRCO_TXT_MIR_NOROUT");
							}
						}
						// Handlers are detached here, so this does not trigger routine mode.
						_cbRoutines.SelectedIndex = 0;
					}

					labelToHide = _lbModule;
					selectedCombo = _cbModules;
				}
				else // Routinemode
				{
					MyComboItem mcboItem = (MyComboItem)_cbRoutines.SelectedItem;

					_routineInfo = mcboItem.RInfo;

					// A null RInfo is the header entry: the whole current module is mirrored
					// again, and the name suggestion comes from it.
					if( _routineInfo == null )
					{
						if( _routine != null )
							_routine.Dispose();
						_routine = null;
						_txtNewName.Text = _moduleInfo.Name + "_m";
						_actMode = Mode.Module;
						return;
					}

					if( _routine != null && _routineInfo != null )
						_routine.Dispose();

					_routine = new Routine( _routineInfo, _module );

					_txtNewName.Text = _routineInfo.Name + "_m";

					_cbModules.Enabled = true;

					labelToHide = _lbRoutine;
					selectedCombo = _cbRoutines;
				
					// Puts the label on the routine label's row and the button and text box on the
					// routine combo's row.
					_lbNewName.Top    = labelToHide.Top;
					_btABC    .Top    = selectedCombo.Top;
					_txtNewName.Top   = selectedCombo.Top;

					_actMode = mode;
				}
			}
			catch( DRAVEVIO.Robotics.GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "UpdateUI", ge );
			}
			catch( Exception exception )
			{
				ExceptionHelp.GenerateException( this, "UpdateUI", exception );
			}
			finally
			{
				// Reattached in finally so that an exception cannot leave either combo without its
				// handler.
				_cbModules.SelectedIndexChanged   += new System.EventHandler(this._cbModules_SelectedIndexChanged);
				_cbRoutines.SelectedIndexChanged  += new System.EventHandler(this._cbRoutines_SelectedIndexChanged);
			}
		}
		#endregion

		#region El Click Handlers

		/// <summary>
		/// Opens the AlphaPad with the current name. aPad_Closing validates the result, and
		/// aPad_Closed applies it.
		/// </summary>
		private void _btABC_Click(object sender, EventArgs e)
		{
			try
			{
				AlphaPad aPad = new AlphaPad();
				aPad.Closing += new System.ComponentModel.CancelEventHandler(aPad_Closing);
				aPad.Closed  += new System.EventHandler(aPad_Closed);
				
				aPad.SelectedText = _txtNewName.Text;

				aPad.ShowMe( this );
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( this, "_btABC_Click", ex );
			}
		}
		
		private void aPad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				AlphaPad aPad = (AlphaPad)sender;

				if( aPad.DialogResult == DialogResult.OK )
				{
					// Cancelling Closing keeps the pad open on an invalid name so it can be
					// corrected; only OK results are validated.
					e.Cancel = !IsNewNameValid( aPad, aPad.SelectedText );
				}
			}
			catch( GeneralException ge )
			{
				ExceptionHelp.HandleException( this, "aPad_Closing", ge );
			}
		}

		private void aPad_Closed(object sender, System.EventArgs e)
		{
			try
			{
				AlphaPad aPad = (AlphaPad)sender;
	
				if( aPad.DialogResult == DialogResult.OK )
				{
					// The text is taken only on OK, but OK enablement is recomputed either way;
					// the pad is created per click, so it is disposed here.
					_txtNewName.Text = aPad.SelectedText;
				}

				EnableOK();

				aPad.Dispose();
			}
			catch( Exception ex )
			{
				ExceptionHelp.ReThrowException( this, "aPad_Closed", ex );
			}
		}

		/// <summary>
		/// Module names go through TpsCtrlAddModule.IsValidName against _task; routine names go
		/// through TpsCtrlRoutineDeclaration.IsValidName with null as the last argument.
		/// </summary>
		private bool IsNewNameValid( System.Windows.Forms.Control parent, string newName )
		{
			switch( _actMode )
			{
				case Mode.Module   :
					return TpsCtrlAddModule.IsValidName( parent, newName, _task );

				case Mode.Routine  :
					return TpsCtrlRoutineDeclaration.IsValidName( parent, _task, newName, null );
				
				default:
					return true;
			}
		}

		/// <summary>
		/// Enabled when either combo has a selection and the name is not empty; an empty name
		/// disables the action.
		/// </summary>
		private void EnableOK()
		{
			this.ActionItem.Enabled = 
				( _cbModules .SelectedIndex != -1
					|| _cbRoutines.SelectedIndex != -1 )
					&& _txtNewName.Text != string.Empty;

		}
		#endregion

		/// <summary>
		/// Lists only program modules that are not encoded, no-view or view-only, after the fixed
		/// task entry. Handlers are reattached before SelectedIndex is set to 0, so that selection
		/// can run UpdateUI.
		/// </summary>
		private void Update_Modules()
		{
			try
			{
				_cbModules.SelectedIndexChanged   -= new System.EventHandler(this._cbModules_SelectedIndexChanged);
				_cbRoutines.SelectedIndexChanged  -= new System.EventHandler(this._cbRoutines_SelectedIndexChanged);

				for( int i=_cbModules.Items.Count - 1; i > 0; i++ )
				{
					_cbModules.Items.RemoveAt(i);
				}

                foreach( ModuleInfo mi in _task.Modules )
				{
					if( mi.Type == ModuleType.SystemModule )
					{
						_sysModuleUrl = mi.Url;
					}
					else if( mi.Type == ModuleType.ProgramModule
						&& !mi.IsEncoded
						&& !mi.IsNoView
						&& !mi.IsViewOnly)
					{
						_cbModules.Items.Add( new MyComboItem( mi ) );
					}
				}
				
				_cbModules.SelectedIndexChanged   += new System.EventHandler(this._cbModules_SelectedIndexChanged);
				_cbRoutines.SelectedIndexChanged  += new System.EventHandler(this._cbRoutines_SelectedIndexChanged);

				_cbModules.SelectedIndex = 0;				
			}
			catch( GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "Update_Modules", ge );
			}
			catch( Exception e )
			{
				ExceptionHelp.GenerateException( this, "Update_Modules", e );
			}
		}


		#region Combo EventHandlers

		/// <summary>
		/// Routes a module selection to UpdateUI; exceptions are handled here and do not leave the
		/// event.
		/// </summary>
		private void _cbModules_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				UpdateUI( Mode.Module );
			}
			catch( Exception ex )
			{
				ExceptionHelp.HandleException( this, "_cbModules_SelectedIndexChanged", ex );
			}
		}

		/// <summary>
		/// Routes a routine selection to UpdateUI in routine mode.
		/// </summary>
		private void _cbRoutines_SelectedIndexChanged(object sender, EventArgs e)
		{
			try
			{
				UpdateUI( Mode.Routine );
			}
			catch( Exception ex )
			{
				ExceptionHelp.HandleException( this, "_cbRoutines_SelectedIndexChanged", ex );
			}
		}
		#endregion
		
		#region Advanced UI Setup
		/// <summary>
		/// The advanced dialog receives the current settings; advUI_Closed reads them back only on
		/// OK.
		/// </summary>
		private void _miAdv_Click(object sender, EventArgs e)
		{
			try
			{
				TpsCtrlMirrorAdv advUI = new TpsCtrlMirrorAdv(
					_rdBrowser,
					_sysModuleUrl);

				advUI.WObj = _wObjInfo;
				advUI.MirrorFrame  = _mirrorFrameInfo;
				advUI.MirrorAxis   = _mirrorAxis;
				advUI.BaseFrameMethod = _baseFrameMethod;
				

				advUI.Closed += new EventHandler(advUI_Closed);

				// Title is this dialog's title and the menu text joined by " - ".
				advUI.Text = Text + " - " + _miAdv.Text;
			
				advUI.ShowMe( this );
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( this, "_miAdv_Click", ex );
			}
		}

		private void advUI_Closed(object sender, EventArgs e)
		{
			try
			{
				TpsCtrlMirrorAdv advUI = (TpsCtrlMirrorAdv)sender;
			
				if( advUI.DialogResult == DialogResult.OK )
				{
					_wObjInfo          = advUI.WObj;
					_mirrorFrameInfo   = advUI.MirrorFrame;
					_mirrorAxis        = advUI.MirrorAxis;
					_baseFrameMethod   = advUI.BaseFrameMethod;
				}

				EnableOK();

				advUI.Dispose();
			}
			catch( Exception ex )
			{
				ExceptionHelp.HandleException( this, "advUI_Closed", ex );
			}
		}
		#endregion


		#region MessageBox Support

		/// <summary>
		/// Continues a mirror that stopped at the work-object warning. Yes restarts it without a
		/// second check; No shows a cancel message, and nothing is mirrored.
		/// </summary>
		private void Warning_Closed(object sender, MessageBoxEventArgs e)
		{
			try
			{
				if( e.DialogResult == DialogResult.Yes )
				{
					StartMirror( false );
				}
				else
				{
					GTPUMessageBox.Show( this, null, _tpsRM.GetString("VIEWRCO_TXT_MIR_CANCEL") );
				}
			}
			catch( Exception ex )
			{
				ExceptionHelp.HandleException( this, "Warning_Closed", ex );
			}
		}
		#endregion

		#region Checks for WorkObjects
		
		/// <summary>
		/// Walks the targets that ModPossible returns for the routine's text position and reads the
		/// work object of each work-object statement. The first mismatch shows a Yes/No warning and
		/// returns false. An empty name passes against wobj0 but fails against any other work
		/// object: with the custom method and "wobj1", a statement without a work object gives ""
		/// != "wobj1", so the warning appears.
		/// </summary>
		private bool CheckWorkObjects_Routine( Module module, Routine routine, String wObjName)
		{
			try
			{
				TargetCollection targets = module.ModPossible( routine.TextPos );
				
				foreach( TargetInfo ti in targets )
				{
					ObjectInfo objInfo = module.GetObject( ti.TextRange, ObjectDestination.Target );

					if( objInfo.Type == ObjectType.WobjStat )
					{
						String name; TextPos textPos; String tool;

						MirrorHelper.GetWobjToolFromStatement( module, objInfo, true,
							out name, out textPos, out tool, out textPos );

						if( ( _baseFrameMethod && name != String.Empty && name != wObjName)
							|| ( !_baseFrameMethod 
							     && wObjName == "wobj0" && name != wObjName && name != string.Empty )
							|| ( !_baseFrameMethod 
							     && wObjName != "wobj0" && name != wObjName ) )
						{
							GTPUMessageBox.Show(
								this,
								new MessageBoxEventHandler(Warning_Closed),
								_tpsRM.GetString("VIEWRCO_TXT_WOBJ_DIFF"),
								_tpsRM.GetString("VIEWRDA_TXT_WARNING"),
								MessageBoxIcon.Question,
								MessageBoxButtons.YesNo
								);
							return false;
						}
					}
				}
			}
			catch( GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "CheckWorkObjects_Routine", ge );
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( this, "CheckWorkObjects_Routine", ex );
			}
			return true;
		}


		/// <summary>
		/// Opens each routine in turn and disposes it in finally, also when the first mismatch
		/// returns early.
		/// </summary>
		private bool CheckWorkObjects_Module( Module module, String wObjName)
		{
			try
			{
				Routine r;
				foreach( RoutineInfo ri in module.Routines )
				{
					r = new Routine( ri, module );
					try 
					{
						if( !CheckWorkObjects_Routine( module, r, wObjName) )
							return false;
					}
					finally
					{
						if( r != null )
							r.Dispose();
					}
				}
			}
			catch( GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "CheckWorkObjects_Module", ge );

			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( this, "CheckWorkObjects_Module", ex );
			}

			return true;
		}


		/// <summary>
		/// Starts at index 1 to skip the task entry; each Module is disposed by the using block,
		/// also on an early return.
		/// </summary>
		private bool CheckWorkObjects_Program( String wObjName)
		{
			try
			{
				for( int i=1; i < _cbModules.Items.Count; i++
					)
				{
					ModuleInfo mi = ((MyComboItem)_cbModules.Items[i]).MInfo;

					using( Module module = new Module( mi ) )
					{
						if( !CheckWorkObjects_Module( module, wObjName) )
							return false;
					}
				}

			}
			catch( GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "CheckWorkObjects_Program", ge );
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( this, "CheckWorkObjects_Program", ex );
			}
			return true;
		}
		
		#endregion


        #region Callback

		/// <summary>
		/// On Yes, the helper is set up for the chosen method with _baseFrame, and mirroring starts
		/// with the work-object check only if that setup returns true. No does nothing.
		/// </summary>
		private void Action_Ack( object sender, MessageBoxEventArgs e)
		{
			try
			{
				if( e.DialogResult == DialogResult.Yes )
				{
					bool ok;

					if( _baseFrameMethod )
					{
						ok = _mHelper.InitForBaseFrame( _baseFrame );
					}
					else
					{
						ok = _mHelper.InitForCustom( _baseFrame, _wObjInfo,
							_mirrorFrameInfo, _mirrorAxis );
					}

					if( ok )
					{
						StartMirror( true );
					}
				}
			}
			catch( Exception ex )
			{
				ExceptionHelp.HandleException( this, "Action_Ack", ex );
			}
		}

        #endregion

		#region Standard Class implementation

		/// <summary>
		/// Each control field is copied, set to null and then disposed, so a second call finds
		/// nothing to release. The controller objects opened by this dialog are released too.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(!this.IsDisposed)
				{
					if( disposing )
					{
						// Note that this is not thread safe.
						// Another thread could start disposing the object after the IsDisposed
						// property is true. (But the same situation for the generated TAF
						// procedures).
						// The reason is that composed components are not known to this
						// base class.

						ComboBox p_cbModules    = _cbModules;
						_cbModules = null;
						if( p_cbModules != null )
							p_cbModules.Dispose();

						ComboBox p_cbRoutines   = _cbRoutines;
						_cbRoutines = null;
						if( p_cbRoutines != null )
							p_cbRoutines.Dispose();

						TextBox  p_txtNewName   = _txtNewName;
						_txtNewName = null;
						if( p_txtNewName != null ) 
							p_txtNewName.Dispose();

						Label p_labNew    = _lbNewName;
						_lbNewName = null;
						if( p_labNew != null ) 
							p_labNew.Dispose();

						Label p_labMod    = _lbModule;
						_lbModule = null;	
						if( p_labMod != null ) 
							p_labMod.Dispose();

						Label p_labRtn    = _lbRoutine;
						_lbRoutine = null;
						if( p_labRtn != null )
							p_labRtn.Dispose();

						if( _module != null )
							_module.Dispose();

						if( _routine != null )
							_routine.Dispose();

						if( _task != null )
							_task.Dispose();

						if( _rdBrowser != null )
							_rdBrowser.Dispose();
					}

					// Call the base type implementation of dispose.
					base.Dispose(disposing);
				}
			}
			catch( GeneralException ge )
			{
				ExceptionHelp.ReThrowException( this, "Dispose", ge );
			}
			catch( Exception ex )
			{
				ExceptionHelp.GenerateException( this, "Dispose", ex );
			}
		}

		/// <summary>
		/// Order matters: the task must exist before the base-frame search (which compares against
		/// _task.Name) and before Update_Modules. _rdBrowser must exist before MirrorHelper gets
		/// it.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			try
			{
				_task = new Task( TaskInfo.CreateFromUrl( _taskUrl ) );

				LabelItem.Text = _task.Info.Name;

				bool selectedOk = false;
				_baseFrame = new Pose();
				using( Motion.Motion motion = new Motion.Motion() )
				{
					foreach( Motion.MechUnitInfo mui in motion.MechUnits )
					{
						using( Motion.MechUnit mu = new Motion.MechUnit( mui ) )
						{
							if( mu.Task == _task.Name )
							{
								// The robot of the task supplies the base frame; without one, the
								// first mechanical unit that belongs to the task does. If none
								// belongs to the task, the default Pose is kept.
								if( mui.Type == MechanicalUnitType.Robot || !selectedOk )
								{
									selectedOk = true;
									// The base frame is copied into _baseFrame through its string
									// form.
									_baseFrame.FillFromString( mu.BaseFrame.ToString() );
									// A robot ends the search; a non-robot unit is kept only until
									// a robot turns up.
									if( mui.Type == MechanicalUnitType.Robot )
										break;
								}
							}
						}
					}
				}

				_rdBrowser = new RapidDataBrowser();

				Update_Modules();
				InitializeText();

				_mHelper = new MirrorHelper( _task, _rdBrowser );
				_mHelper.Error += new EventHandler( OnMirrorError );

				base.OnLoad (e);               
			}
			catch( Exception ex )
			{
				ExceptionHelp.HandleException( this, "OnLoad", ex );
			}
		}
		#endregion

		/// <summary>
		/// Does not mirror directly. It validates the name and shows a Yes/No confirmation built
		/// from the item kind, the method text and the item name; Action_Ack continues on the
		/// answer. Routine mode is checked first, then the task entry at index 0, then a single
		/// module.
		/// </summary>
		protected override void ActionItem_Click(object sender, EventArgs e)
		{	
			try
			{
				if( !IsNewNameValid( this, _txtNewName.Text ) )
					return;

				string masterMsg;
				string itemName;

				if( _actMode == Mode.Routine )
				{
					masterMsg = _tpsRM.GetString("VIEWRCO_TXT_MIRROR_ACK_ROUT");
					itemName = _routineInfo.Name;
				}
				else if( _cbModules.SelectedIndex == 0 )
				{
					masterMsg = _tpsRM.GetString("VIEWRCO_TXT_MIRROR_ACK_PRG");
					itemName = _task.ProgramName;
				}
				else
				{
					masterMsg = _tpsRM.GetString("VIEWRCO_TXT_MIRROR_ACK_MOD");
					itemName = _moduleInfo.Name;
				}

				string wMsg;
				if( _baseFrameMethod )
				{
					wMsg = _tpsRM.GetString("VIEWRCO_TXT_MIRROR_ACK_M_BASE");
				}
				else
				{
					// Fills the custom text's placeholders in order: work object name, mirror
					// frame name and axis.
					wMsg = string.Format( _tpsRM.GetString("VIEWRCO_TXT_MIRROR_ACK_M_CUSTOM"), 
						_wObjInfo.Name, _mirrorFrameInfo.Name, _mirrorAxis );
				}

                GTPUMessageBox.Show(
                    this,
                    new MessageBoxEventHandler(Action_Ack),
                    string.Format( masterMsg, wMsg, itemName ),
                    this.Text,
                    MessageBoxIcon.Question,
                    MessageBoxButtons.YesNo
                    );
			}
			catch( Exception ex )
			{
				ExceptionHelp.HandleException( this, "ActionItem_Click", ex );
			}
		}

		#region MyCombo
		/// <summary>
		/// ToString returns the text the combo shows. Header entries have both infos null, and _txt
		/// stays writable so UpdateUI can relabel index 0 of the routine combo.
		/// </summary>
		private class MyComboItem 
		{
			internal string _txt;

			internal ModuleInfo MInfo;
			internal RoutineInfo RInfo; 

			internal MyComboItem( string txt )
			{
				_txt = txt;
			}

			internal MyComboItem( ModuleInfo info ) : this( info.Name )
			{
				MInfo = info;
				RInfo = null;
			}

			internal MyComboItem( RoutineInfo info ) : this( info.Name )
			{
				MInfo = null;
				RInfo = info;
			}

			public override string ToString()
			{
				return _txt;
			}
		}
		#endregion
	}
	#endregion
}
