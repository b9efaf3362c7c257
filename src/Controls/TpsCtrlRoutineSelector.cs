using System;
using System.Collections;
using System.Drawing;
using DRAVEVIO.Robotics.GTPUControls;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Tps.UserCtrl;

using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;


namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Displays a list of the routines in the selected module.
	/// </summary>
	internal class TpsCtrlRoutineSelector : TpsCtrlRapidListDialog
	{

		#region Member variables

		private Grant				_grantEDIT;
		private TpsFPSystemSettings fpSystemSetting;

		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miFile;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miAddNew;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miCreateCopy;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miMoveRout;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miChangeDeclaration;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miRemove;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miRename;
		private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miFilter;
		private TpsCtrlFilterPanel	_filterPnl;
		private System.Windows.Forms.Label _lbRegExp;
		private System.Windows.Forms.Label _lbActFilter;

		private string				_uasViewLevel = String.Empty;
		private int					_prevSelectedItemIndex = -1;

		#endregion

	
		#region Events

		// events invoked from menus
		public event EventHandler AddRoutineClick;
		public event EventHandler CopyRoutineClick;
		public event EventHandler MoveRoutineClick;
		public event EventHandler ChangeRoutineClick;
		public event EventHandler RenameRoutineClick;
		public event EventHandler DeleteRoutineClick;

		/// <summary>
		/// Event which is fired when a menu command is denied by UAS.  
		/// </summary>
		public event EventHandler UasDeniedEvent;



		#endregion

		#region Constructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="cServer">ControllerServer</param>
		public TpsCtrlRoutineSelector(ControllerServer cServer) : base(cServer)
		{			
			try
			{								
				// A null grant means the user lacks RAPID edit rights. InitializeComponent reads
				// this field and _uasViewLevel, so both must be set before it runs.
				_grantEDIT		= cServer.Controller.CheckUASRights("UAS_RAPID_EDIT");
				fpSystemSetting = new TpsFPSystemSettings(String.Empty);
				_uasViewLevel	= fpSystemSetting.GetProperty("UASViewLevel", "level");
				InitializeComponent();

				this.Name	= "PrgEdRtn";
				this.Text	= String.Empty;				
				if (cServer.Task != null && cServer.Module != null)
				{
					this.Text = cServer.Task.Name + "/" + cServer.Module.Name;
				}
			}			
			catch (Exception ex)
			{
				// If construction fails, the partially built dialog is disposed before the error
				// is reported.
				Dispose();				
				ExceptionHelp.GenerateException(this,"TpsCtrlRoutineSelector",ex);
			}
		}
		#endregion
		
		#region Dispose
		/// <summary>
		/// this method releases all resources that are being used by the routine selector.
		/// </summary>
		/// <param name="disposing">specifies whether or not managed resources should be released.</param>
		protected override void Dispose( bool disposing )
		{
			// exceptions in Dispose are not propagated upwards,
			// we have to catch all exceptions and manage them here
			try
			{
				// The IsDisposed guard makes a second Dispose call, such as the one from the
				// constructor's failure path, do nothing.
				if (!IsDisposed)
				{
					if (disposing)
					{
						if(_lbRegExp!=null)
						{
							_lbRegExp.Dispose();
							_lbRegExp=null;
						}
						if(_lbActFilter!=null)
						{
							_lbActFilter.Dispose();
							_lbActFilter=null;
						}
						if(_filterPnl!=null)
						{
							_filterPnl.Dispose();
							_filterPnl=null;
						}
					}
				   
					// Base disposal runs after the owned labels and panel are released, and only
					// on the first call.
					base.Dispose (disposing);
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"Dispose",ex);
			}		
		}
		#endregion	
		#region Methods

		/// <summary>
		/// Returns the RoutineInfo of the selected routine
		/// </summary>
		/// <returns>RoutineInfo</returns>
		public RoutineInfo SelectedRoutineInfo()
		{
			RoutineInfo routineInfo = null;

			try
			{						
				// this control is in list mode and has only one selected item		
				if (_listView.SelectedIndex != -1)
				{
					ListViewItem lvi = _listView.Items[_listView.SelectedIndex];
					if (lvi.Tag != null)
					{
						// Rows that carry a Tag always hold the RobSymbolDynamic set in FillList.
						// The placeholder "no routines" row has a null Tag, so this returns null
						// for it.
						RobSymbolDynamic rsd = (RobSymbolDynamic)lvi.Tag;
						routineInfo = new RoutineInfo(RoutineInfo.CreateFromUrl(rsd.Url));
					}
				}					
			}			
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"SelectedRoutineInfo",ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"SelectedRoutineInfo",ex);
			}
			return routineInfo;
		}
		#endregion
		#region Show

		public new void ShowMe(System.Windows.Forms.Control parent)
		{
			try
			{
				if (_cServer != null && _cServer.Task != null && _cServer.Module != null)
				{
					// The caption is refreshed on every show, because the task or module may have
					// changed since construction.
					this.Text = _cServer.Task.Name + "/" + _cServer.Module.Name;
				}			
				base.ShowMe(parent);
			}			
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"ShowMe",ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"ShowMe",ex);
			}		
		}
		#endregion		
		#region Filter

		/// <summary>
		/// Menu contents depend on rights. With edit rights, the commands raise the routine events.
		/// Without them, but at the MAN view level, the same items are shown and each one only
		/// raises UasDeniedEvent. Otherwise the File menu is left empty and unlabeled.
		/// </summary>
		private void InitializeComponent( )
		{
			this._miFile = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miAddNew = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miCreateCopy = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miMoveRout = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miChangeDeclaration = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miRemove = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miRename = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem sep = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem("-");

			// List header
			this._columnHeader1.Text	= Resources.Manager.GetString("VIEWRCO_TXT_ROUTDECLNAMEH");	// Routine name
			this._columnHeader1.Width	= 225;
			this._columnHeader1.HeaderSorter = new CaseInsensitiveComparer();

			this._columnHeader2.Text	= Resources.Manager.GetString("VIEWRCO_TXT_ROUTDECLINMH");		// Declaration in
			this._columnHeader2.Width	= 225;			

			this._columnHeader3.Text	= Resources.Manager.GetString("VIEWRCO_TXT_ROUTDECLTYPEH");	// Localization
			this._columnHeader3.Width	= 168;
			this._columnHeader3.HeaderSorter = new CaseInsensitiveComparer();			

			bool	VIEWLEVEL_MAN =  this._uasViewLevel.Equals(UASViewLevelTypes.MAN.ToString());

			// Changes for Internationalization
			this._miAddNew.Text				= Resources.Manager.GetString("VIEWRCO_TXT_ADDNEWROUTINE");	// Add new routine...
			this._miCreateCopy.Text			= Resources.Manager.GetString("VIEWRCO_TXT_CREATECOPY");	// Create copy...
			this._miMoveRout.Text			= Resources.Manager.GetString("VIEWRCO_TXT_MOVEROUTINEDOT");		// Move routine..			
			this._miRemove.Text				= Resources.Manager.GetString("VIEWRCO_TXT_CMDREMOVEROUTINE");// Remove
			this._miChangeDeclaration.Text	= Resources.Manager.GetString("VIEWRCO_TXT_CHANGEDECL");	// Change declaration
			this._miFile.Text				= Resources.Manager.GetString("VIEWRCO_CMDITEMTEXT_FILE");	// File
			this._miRename.Text				= Resources.Manager.GetString("VIEWRCO_TXT_CMDRENAMEROUTINE");// Rename			

			if (_grantEDIT == null)
			{
				if (VIEWLEVEL_MAN)
				{
					this._miFile.MenuItems.Add(this._miAddNew);
					this._miFile.MenuItems.Add(this._miCreateCopy);
					this._miFile.MenuItems.Add(this._miMoveRout);
					this._miFile.MenuItems.Add(sep);
					this._miFile.MenuItems.Add(this._miChangeDeclaration);
					this._miFile.MenuItems.Add(this._miRename);
					this._miFile.MenuItems.Add(sep);
					this._miFile.MenuItems.Add(this._miRemove);

					// To Raise the UAS Denied Event
					this._miAddNew.Click			+= new EventHandler(this.OnUasDeniedEvent);
					this._miCreateCopy.Click		+= new EventHandler(this.OnUasDeniedEvent); 
					this._miMoveRout.Click			+= new EventHandler(this.OnUasDeniedEvent);			
					this._miRemove.Click			+= new EventHandler(this.OnUasDeniedEvent);			
					this._miChangeDeclaration.Click	+= new EventHandler(this.OnUasDeniedEvent);			
					this._miRename.Click			+= new EventHandler(this.OnUasDeniedEvent);
					this._miFile.PopUp				+= new EventHandler(this._miFile_PopUp);
				}
				else
				{
					this._miFile.Text = "";
				}
			}
			else
			{
				this._miFile.MenuItems.Add(this._miAddNew);
				this._miFile.MenuItems.Add(this._miCreateCopy);
				this._miFile.MenuItems.Add(this._miMoveRout);
				this._miFile.MenuItems.Add(sep);
				this._miFile.MenuItems.Add(this._miChangeDeclaration);
				this._miFile.MenuItems.Add(this._miRename);
				this._miFile.MenuItems.Add(sep);
				this._miFile.MenuItems.Add(this._miRemove);

				this._miAddNew.Click += new EventHandler(this.CmdBarMenuItem_AddNew_MenuItemPressed);
				this._miCreateCopy.Click += new EventHandler(this.CmdBarMenuItem_CreateCopy_MenuItemPressed);
				this._miMoveRout.Click += new EventHandler(this.CmdBarMenuItem_MoveRout_MenuItemPressed);			
				this._miRemove.Click += new EventHandler(this.CmdBarMenuItem_Remove_MenuItemPressed);			
				this._miChangeDeclaration.Click += new EventHandler(this.CmdBarMenuItem_ChangeDeclaration_MenuItemPressed);			
				this._miRename.Click += new EventHandler(this.CmdBarMenuItem_Rename_MenuItemPressed);			

				this._miFile.PopUp +=new EventHandler(this._miFile_PopUp);
			}

			// filter panel
			_filterPnl					= new TpsCtrlFilterPanel();
			_filterPnl.Location			= new System.Drawing.Point(_filterPnl.Left, this.Height - _filterPnl.Height - 42);
			_filterPnl.SendToBack();
			_filterPnl.Hide();
			_filterPnl.EnableViewTab	= false;
			// register for notification clicks on the Filter button
			_filterPnl.FilterButtonClick	+= new EventHandler(FilterClick);
			Controls.Add(_filterPnl);

			//  regular expression display label
			this._lbRegExp			= new Label();
			this._lbRegExp.Size		= new System.Drawing.Size(130,15);
			this._lbRegExp.Location = new System.Drawing.Point(this.Width - 135,this._helpText.Location.Y);

			this._lbRegExp.Font		= TpsFont.Font10b;
			this._lbRegExp.ForeColor= Color.Blue;
			this._lbRegExp.Visible	= false;
			this.MainPanel.Controls.Add(this._lbRegExp);

			// active filter display label
			this._lbActFilter		= new Label();
			this._lbActFilter.Size	= new System.Drawing.Size(130,15);
			this._lbActFilter.Location=new System.Drawing.Point(this._lbRegExp.Left - 135,this._helpText.Location.Y);
			this._lbActFilter.Font	= TpsFont.Font10b;
			this._lbActFilter.ForeColor= Color.Blue;
			
			// Active filter:
			this._lbActFilter.Text	= Resources.Manager.GetString("CINSTR_ACTIVEFILTER");

			this.MainPanel.Controls.Add(this._lbActFilter);

			// Filter menu item
			this._miFilter				 = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this._miFilter.Image		 = Resources.Manager.GetImage("Filter32.png"		); 
			this._miFilter.ImageSelected = Resources.Manager.GetImage("Filter32.png"		); 
			this._miFilter.Toggle		 = true;
			_miFilter.Click			+= new EventHandler(_miFilter_Click);

			// Adding menu items.
			this.Menu.MenuItems.Add(this._miFile);
			this.Menu.MenuItems.Add(this._miFilter);				

			// We do not provide Enter/Back on this control, since we have OK/Cancel...
			this.ActionItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDSHOWROUTINE");	// Show routine
			this.CancelItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDBACKTOCODE");	// Back to code...

			this.HelpText		= Resources.Manager.GetString("VIEWRCO_TXT_SELROUT");		// Select a routine to view in the Teach Pendant program editor.
			this._lbActFilter.BringToFront();
		}

		#endregion

		#region Methods

		internal override void FillList()
		{
			try
			{
				FillList(String.Empty);
			}			
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"FillList",ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"FillList",ex);
			}
		}

		internal void FillList(string ensureVisible)
		{
			try
			{
				FillList(ensureVisible, String.Empty);
			}			
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"FillList",ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"FillList",ex);
			}
		}

		/// <summary>
		/// fills the routine list, but checks an additional filter.
		/// </summary>
		/// <param name="ensureVisible">Name of the routine that shall be always shown </param>
		/// <param name="filter">filter string used on the routine IDs. </param>
		private void FillList(string ensureVisible, string filter)
		{			
			ListViewItem lvItem;
			try
			{				
				// Detaching ItemActivate while the list is rebuilt keeps Clear and the selection
				// changes below from being taken as a user activation. The handler is attached
				// again only at the end of the try block, so an exception before that leaves the
				// list without activation handling.
				_listView.ItemActivate -= new EventHandler(_listView_ItemActivate );

				_listView.Items.Clear();
				_listView.SuspendLayout();
				if (Module.Exists(_cServer.Rapid, _cServer.Module))
				{
					RobSymbolDynamic[] routines = _cServer.Routines;
					if (routines.Length > 0)
					{
						string name;
						foreach (RobSymbolDynamic rsd in routines)
						{
							lvItem = null;
							if (filter.Length == 0)
							{
								// add the item
								lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(); 
							}
							else
							{
								// check the filter
								if (rsd.Name.ToUpper().StartsWith(filter))
								{									
									lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem();
								}
							}

							if (lvItem != null)
							{
								if (rsd.Type != RobSymbolType.Undefined)
								{
									// A procedure whose Prop2 is above zero, or a function whose
									// Prop3 is above zero, is shown as "Name(..." and the rest as
									// "Name()". For example, a procedure with Prop2 = 2 is listed
									// as "MyProc(...", and one with Prop2 = 0 as "MyProc()".
									if (rsd.Type == RobSymbolType.Proc && rsd.Prop2 > 0)
									{
										name = String.Format("{0}(...",rsd.Name);
									}
									else if (rsd.Type == RobSymbolType.Func && rsd.Prop3 > 0)
									{
										name = String.Format("{0}(...",rsd.Name);
									}
									else
									{
										name = String.Format("{0}()",rsd.Name);
									}
								}
								else
								{
									name = rsd.Name;
								}							
								lvItem.Text = name;
								lvItem.SubItems.Add(TpsRapidDebugCallRoutine.GetModuleName(rsd.Url));					
								lvItem.SubItems.Add(rsd.Type.ToString());
								lvItem.Tag = rsd;
								_listView.Items.Add(lvItem);
							}					
						}						
						
						// The list is sorted before the selection is searched, so the index found
						// matches the sorted order.
						_listView.Sort();						
						if (_cServer.RoutineInfo != null)
						{						
							string selectText = ensureVisible;
							// An empty ensureVisible falls back to the routine the server
							// currently points at. If that name is not in the list (for example,
							// when the filter hid it), the index is -1 and nothing is selected.
							if (selectText == String.Empty)
							{
								selectText = _cServer.RoutineInfo.Name;
							}

							int index = IndexOfInListView(selectText);
							_listView.SelectedIndex = index;
							_listView.EnsureVisible(index);
						}
						else
						{
							_listView.SelectedIndex = 0;
						}
						// The Show routine command is offered only when a row ended up selected.
						this.ActionItem.Enabled	 = !(_listView.SelectedIndex == -1);				
					}
					else
					{
						// The placeholder row has no Tag. The code that reads the Tag as a
						// RobSymbolDynamic cannot run on it, because the row is disabled and is
						// never selected here.
						lvItem = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(); 						
						lvItem.Enabled = false;
						lvItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_NOROUTINES");	// No routines exist	
						_listView.Items.Add(lvItem);
						this.ActionItem.Enabled	= false;								
					}
				}
				else
				{
					// When the module is gone, File is disabled as well as Show. The File menu
					// stays disabled until something enables it again, because nothing else in
					// this dialog turns it back on.
					this.ActionItem.Enabled	= false;
					this._miFile.Enabled	= false;
					GTPUMessageBox.Show(this,(MessageBoxEventHandler)null,
						String.Format(Resources.Manager.GetString("VIEWRCO_TXT_MODULENOTEXIST"), //Module {0} does not exist!
						_cServer.Module.Name),
						Resources.Manager.GetString("VIEWRCO_TXT_NAVROUT"),	//Navigate to routine
						MessageBoxIcon.Hand,MessageBoxButtons.OK);
				}
				_listView.ResumeLayout();
				_listView.ItemActivate += new EventHandler(_listView_ItemActivate );
				// The previous selection is recorded after the rebuild so that
				// _listView_ItemActivate can tell a double click on the already selected item
				// (open it) from a first click on another item (only select it).
				_prevSelectedItemIndex = _listView.SelectedIndex;
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"FillList",ex);
			}		
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"FillList",ex);
			}
		}
		
		private void _miFilter_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The filter item is a toggle, and its pressed state decides whether the panel is
				// shown or hidden.
				if (_miFilter.Pressed)
				{
					_filterPnl.Show();
					_filterPnl.BringToFront();
				}
				else
				{
					_filterPnl.SendToBack();
					_filterPnl.Hide();
				}
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this,"_miFilter_Click",ex);
			}
		}

		private void FilterClick(object sender, EventArgs e)
		{			
			try
			{
				OnFilter();
			}
			catch(Exception ex)
			{
				ExceptionHelp.HandleException(this,"FilterClick",ex);
			}
		}
		
		/// <summary>
		/// executes the filter
		/// </summary>
		private void OnFilter()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;
				string filter = _filterPnl.FilterString;
				_lbRegExp.Text = filter;
				// show the filter info labels if its a valid filter
				if (filter.Length>0)
				{
					_lbActFilter.Visible = _lbRegExp.Visible = true;
					_lbActFilter.BringToFront();
					_lbRegExp.BringToFront();
				}
				else
				{
					_lbRegExp.Visible = false;
				}
				FillList(String.Empty, filter);				
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.ReThrowException(this,"OnFilter",ex);
			}		
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"OnFilter",ex);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}		
		#endregion
		
		/// <summary>
		/// Occurs when the item is selected on the list view
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void _listView_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				// this event is raised on 2 ways:
				// 1. user double clicks on an item
				// 2. user clicks 2 times on an item(that was not selected before).
				// so we need to distinguish between this 2 sequences of events.
				
				if (_prevSelectedItemIndex == _listView.SelectedIndex)
				{
					// user double clicks on an item
						ActionItem_Click(null, null);
				}
				else
				{
					// user clicks 2 times on an item(that was not selected before).
					ActionItem.Enabled = true;
					_prevSelectedItemIndex = _listView.SelectedIndex;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"_listView_ItemActivate",ex);
			}
		}

		/// <summary>
		/// Used to find out the index for a Symbol.
		/// we assume that the RobSymbolDynamic is saved in the item tag
		/// </summary>
		/// <param name="symbolName">Name of the symbol to find</param>
		/// <returns>index >= 0 means found otherwise not found</returns>
		private int IndexOfInListView(string symbolName)
		{
			int retVal = -1;
			try
			{
				int index =0;
				foreach (ListViewItem lvItem in _listView.Items)
				{
					// Every row's Tag is cast to RobSymbolDynamic. This is only called after
					// routines were listed, so the placeholder row without a Tag is not present.
					// The comparison is against the bare name, not the "(...)" display text.
					if (((RobSymbolDynamic)lvItem.Tag).Name == symbolName)
					{
						retVal = index;
						break;
					}
					index++;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.GenerateException(this,"IndexOfInListView",ex);
			}
			return retVal;
		}

		#region Menu event handlers
		
		/// <summary>
		/// Event raised when the UAS Grant is denied. This allows the UasGui 
		/// to propgate the information to the host controls.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnUasDeniedEvent(object sender, EventArgs e)
		{
			try
			{
				if (UasDeniedEvent != null)
				{
					UasDeniedEvent(this, new EventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "UasDeniedEvent", ex);
			}
		}

		/// <summary>
		/// Event fired when AddNewRoutine Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void CmdBarMenuItem_AddNew_MenuItemPressed(object sender, System.EventArgs e)
		{		
			try
			{
				if (AddRoutineClick != null)
				{
					AddRoutineClick(this,new EventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"CmdBarMenuItem_AddNew_MenuItemPressed",ex);
			}
		}

		/// <summary>
		/// Event fired when CopyRoutine Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void CmdBarMenuItem_CreateCopy_MenuItemPressed(object sender, System.EventArgs e)
		{
			try
			{		
				if (CopyRoutineClick != null)
				{
					CopyRoutineClick(this,new EventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"CmdBarMenuItem_CreateCopy_MenuItemPressed",ex);
			}
		}

		/// <summary>
		/// Event fired when MoveRoutine Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void CmdBarMenuItem_MoveRout_MenuItemPressed(object sender, System.EventArgs e)
		{
			try
			{
				if (MoveRoutineClick != null)
				{
					MoveRoutineClick(this,new EventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"CmdBarMenuItem_MoveRout_MenuItemPressed",ex);
			}
		}

		/// <summary>
		/// Event fired when ChangeRoutine Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void CmdBarMenuItem_ChangeDeclaration_MenuItemPressed(object sender, System.EventArgs e)
		{
			try
			{
				if (ChangeRoutineClick != null)
				{
					ChangeRoutineClick(this,new EventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"CmdBarMenuItem_ChangeDeclaration_MenuItemPressed",ex);
			}
		}

		/// <summary>
		/// Event fired when RenameRoutine Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void CmdBarMenuItem_Rename_MenuItemPressed(object sender, System.EventArgs e)
		{
			try
			{
				if (RenameRoutineClick != null)
				{
					RenameRoutineClick(this,new EventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"CmdBarMenuItem_Rename_MenuItemPressed",ex);
			}
		}

		/// <summary>
		/// Event fired when DeleteRoutine Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void CmdBarMenuItem_Remove_MenuItemPressed(object sender, System.EventArgs e)
		{
			try
			{		
				if (DeleteRoutineClick != null)
				{
					DeleteRoutineClick(this,new EventArgs());
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"CmdBarMenuItem_Remove_MenuItemPressed",ex);
			}
		}


		
		/// <summary>
		/// Event fired when routineDelete Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void ContextMenuItem_routineDelete_Click(object sender, System.EventArgs e)
		{
			try			
			{		
				RoutineInfo routineInfo = (RoutineInfo)_listView.SelectedItem.Tag;
				
				using (Routine routine = new Routine(routineInfo,  _cServer.Module))
				{
					//Select text including line breaks
					TextPos textPos = new TextPos(routine.TextPos.StartRow, 1, routine.TextPos.EndRow, -1);

					//Erase text
					_cServer.Module.SetText(routine.TextPos, String.Empty, ReplaceMode.NoReplaceExtraLines);
				}
				
				//Refresh list
				FillList();
			}
			catch (DRAVEVIO.Robotics.GeneralException ex)
			{
				ExceptionHelp.HandleException(this,"ContextMenuItem_routineDelete_Click",ex);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"ContextMenuItem_routineDelete_Click",ex);
			}
		}

		/// <summary>
		/// Event fired when View All or Completely Defined Data Declarations Menu Command is activated
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void ContextMenuItem_ViewDataDeclarations_Click(object sender, System.EventArgs e)
		{
			try
			{
				FillList(); 
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"ContextMenuItem_ViewDataDeclarations_Click",ex);
			}
		}

		/// <summary>
		/// Changing the command bar menu items, depending on the Mode
		/// </summary>
		/// <param name="sender">Object</param>
		/// <param name="e">EventArgs</param>
		private void _miFile_PopUp(object sender, System.EventArgs e)
		{
			try
			{
				//Check operating mode and whether the module is protected
				if (_cServer.Mode != OperatingModeType.Auto && _cServer.Mode != OperatingModeType.SysTest)
				{
					bool modProtected			= _cServer.ProtectedModule;
					bool RoutineSelected		= (_listView.SelectedItem != null && !modProtected);
					
					this._miCreateCopy.Enabled	= RoutineSelected;
					this._miMoveRout.Enabled	= RoutineSelected;
					this._miChangeDeclaration.Enabled	= RoutineSelected;
					this._miRename.Enabled		= RoutineSelected;
					this._miRemove.Enabled		= RoutineSelected;
					
					_miAddNew.Enabled			= !modProtected;

				}
				else
				{
					this._miCreateCopy.Enabled	= false;
					this._miMoveRout.Enabled	= false;
					this._miChangeDeclaration.Enabled	= false;
					this._miRename.Enabled		= false;
					this._miRemove.Enabled		= false;
					_miAddNew.Enabled			= false;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this,"_miFile_PopUp",ex);
			}
		}
		#endregion		
	}
}
