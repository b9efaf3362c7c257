/*
 * Shows a task's modules in a list with type and changed columns, and builds a File menu whose
 * items depend on three UAS grants and the UASViewLevel setting. Granted commands are only
 * forwarded as events (AddModuleClick and the others) for subscribers to act on. Commands the user
 * may not run either raise UasDeniedEvent or are left out of the menu. FillList rebuilds the rows
 * and selects the current module, and item activation on an already selected row runs the action
 * button. When the File menu opens, its items are enabled from the execution status, the operating
 * mode and the selected module's flags.
 */
#region Imports
using System;
using System.Collections;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.Settings;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
#endregion

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Summary description for TpsCtrlModuleSelector.
	/// </summary>
	internal class TpsCtrlModuleSelector : TpsCtrlRapidListDialog
	{
		#region Fields
		// Administration
		private Grant _grantEDIT;
		/// <summary>
		/// A null grant is treated as a missing right; the matching menu items are then either
		/// hidden or wired to OnUasDeniedEvent instead of their real handler.
		/// </summary>
		private Grant _grantLOAD;
		private Grant _grantBACKUP;
		private TpsFPSystemSettings fpSystemSetting;
		/// <summary>
		/// Compared with UASViewLevelTypes.Active.ToString(); only when equal are items for denied
		/// rights still shown, and clicking them raises UasDeniedEvent.
		/// </summary>
		private string _uasViewLevel = string.Empty;

		/// <summary>
		/// Last selected row index, used so that activating the same row a second time runs the
		/// action; FillList resets it to the new selection.
		/// </summary>
		private int _prevSelectedItemIndex = -1;

		private MenuItem _miFile;
		private MenuItem _miAddNewModule;
		private MenuItem _miAddExistingModule;
		private MenuItem _miSaveAs;
		private MenuItem _miChangeDeclaration;
		private MenuItem _miRemove;
		private MenuItem _miRefresh;
		#endregion

		#region Event handlers
		/// <summary>
		/// These events carry no data; subscribers are expected to read SelectedModuleInfo.
		/// </summary>
		public event EventHandler AddModuleClick;
		public event EventHandler LoadModuleClick;
		public event EventHandler SaveAsModuleClick;
		public event EventHandler ChangeDeclarationClick;
		public event EventHandler RemoveModuleClick;
		public event EventHandler UasDeniedEvent;
		#endregion

		#region FPSelectModule
		#region Constructors
		public TpsCtrlModuleSelector(ControllerServer cServer)
			: base(cServer)
		{
			try
			{
				//UAS
				_grantBACKUP = cServer.Controller.CheckUASRights("UAS_BACKUP");  // 'UAS_BACKUP' / 'BACKUP'
				// The grants and the view level must be read before InitializeComponent, because
				// menu construction branches on them; read afterwards, every grant would still be
				// null.
				_grantLOAD = cServer.Controller.CheckUASRights("UAS_RAPID_LOADPROGRAM");   // 'UAS_RAPID_LOADPROGRAM'
				_grantEDIT = cServer.Controller.CheckUASRights("UAS_RAPID_EDIT");  // 'UAS_RAPID_EDIT'/ 'RAPID_EDIT'
				fpSystemSetting = new TpsFPSystemSettings(string.Empty);
				_uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");
				InitializeComponent();
				base.Name = "PrgEdModSel";
				this.Text = cServer.Task.Name;
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "TpsCtrlModuleSelector", e);
			}
		}
		#endregion

		#region Destructor
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (! IsDisposed)
				{
					base.Dispose(disposing);				
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "Dispose", e);				
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);	
			}
		}
		#endregion

		#region Public instance methods
		/// <summary>
		/// Returns the ModuleInfo stored in the selected row's Tag, or null when nothing is
		/// selected; the "no modules" placeholder has no Tag and also yields null.
		/// </summary>
		public ModuleInfo SelectedModuleInfo()
		{
			ModuleInfo result = null;
			try
			{
				ListViewItem listViewItem = _listView.SelectedItem;
				if (listViewItem != null)
				{
					result = (ModuleInfo) listViewItem.Tag;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "SelectedModuleInfo", e);
			}

			return result;		
		}

		public void ShowMe(System.Windows.Forms.Control parent)
		{
			try
			{
				// Refreshes the title from the current task before showing, skipping this when the
				// server or task is null.
				if (_cServer != null && _cServer.Task != null)
				{
					this.Text = _cServer.Task.Name;
				}

				base.ShowMe(parent);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ShowMe", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this,"ShowMe" , e);
			}
		}
		#endregion

		#region Protected instance methods
		internal override void FillList()
		{
			try
			{
				// An empty name means the list scrolls to the current module.
				FillList(string.Empty);
			}
			catch (GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "FillList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "FillList", e);
			}
		}

		internal void FillList(string ensureVisible)
		{
			try
			{
				// Detached during the rebuild so that clearing and refilling cannot run
				// _listView_ItemActivate; it is reattached once layout resumes.
				_listView.ItemActivate -= new EventHandler(_listView_ItemActivate);
				_listView.SuspendLayout();

				_listView.Items.Clear();

				if (_cServer.Modules.Length > 0)
				{
					foreach (RobSymbolDynamic module in _cServer.Modules)
					{
						ModuleInfo moduleInfo = new ModuleInfo(module);
						ListViewItem listViewItem = new ListViewItem(moduleInfo.Name);
						// Only system modules can get the "X" in the changed column, when
						// IsChanged is set; rows of other types leave that column empty.
						if (moduleInfo.Type == ModuleType.SYSTEM)
						{
							listViewItem.SubItems.Add(Resources.Manager.GetString("VIEWRCO_TXT_MODTYPESYSTEM"));
							//check moduleinfo changed
							if (moduleInfo.IsChanged)
							{
								listViewItem.SubItems.Add("X");
							}
						}
						else if (moduleInfo.Type == ModuleType.PROGRAM)
						{
							listViewItem.SubItems.Add(Resources.Manager.GetString("VIEWRCO_TXT_MODTYPEPROGRAM"));
						}
						else if (moduleInfo.Type == ModuleType.DYNAMIC)
						{
							listViewItem.SubItems.Add(Resources.Manager.GetString("VIEWRCO_TXT_MODTYPEDYNAMIC"));
						}
						else
						{
							listViewItem.SubItems.Add(Resources.Manager.GetString("VIEWRCO_TXT_MODTYPEUNKNOWN"));
						}
						// The ModuleInfo in Tag is what SelectedModuleInfo, IndexOfInListview and
						// the File popup read back.
						listViewItem.Tag = moduleInfo;
						_listView.Items.Add(listViewItem);
					}
					// Sorting comes before the index lookups, because the indexes refer to sorted
					// positions.
					_listView.Sort();
					// Also sets the selected index and makes visisble
					if (_cServer.Module != null)
					{
						// The selection always goes to the current module; ensureVisible only
						// changes the scroll target. Example: with current module A and
						// FillList("B"), A's row is selected and B's row is scrolled into view. An
						// unknown name gives index -1.
						string tmp = ensureVisible;
						if (tmp == string.Empty)
						{
							tmp = _cServer.Module.Name;
						}
						_listView.SelectedIndex = IndexOfInListview(_cServer.Module.Name);
						_listView.EnsureVisible(IndexOfInListview(tmp));
					}
					else
					{
						// With no current module the first row is selected.
						_listView.SelectedIndex = 0;
					}

					ActionItem.Enabled = _listView.SelectedIndex >= 0;
				}
				else
				{
					// A disabled placeholder row without a Tag stands in for an empty module list,
					// and the action button is disabled.
					ListViewItem listViewItem = new ListViewItem();
					listViewItem.Enabled = false;
					listViewItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_NOMODULES");
					_listView.Items.Add(listViewItem);
					ActionItem.Enabled = false;
				}


				_listView.ResumeLayout();
				_listView.ItemActivate += new EventHandler(_listView_ItemActivate);

				// Baseline for _listView_ItemActivate, so the first activation after a refill only
				// runs the action if it hits the row selected here.
				_prevSelectedItemIndex = _listView.SelectedIndex;
			}
			catch (DRAVEVIO.Robotics.GeneralException e){
				ExceptionHelp.ReThrowException(this, "FillList", e);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "FillList", e);
			}
		}
		#endregion

		#region Event handlers
		protected override void OnLoad(EventArgs e)
		{
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				base.ActionItem_Click(sender, e);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "ActionItem_Click",ex);
			}
		}

		protected override void CancelItem_Click(object sender, EventArgs e)
		{
			try
			{
				base.CancelItem_Click(sender, e);
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "CancelItem_Click",ex);
			}	
		}
		#endregion
		#endregion
		#region Design code
		/// <summary>
		/// Each File item is added with its real handler when its grant is non-null; otherwise it
		/// is added with OnUasDeniedEvent only when the view level is Active, and omitted if not.
		/// Remove is gated by the load grant. A separator follows the load, save-as and
		/// change-declaration slots when that item was shown. If no item was added, the File text
		/// is cleared and no popup handler is attached. Refresh is always present.
		/// </summary>
		private void InitializeComponent()
		{
			_miFile = new MenuItem();
			_miAddNewModule = new MenuItem();
			_miAddExistingModule = new MenuItem();
			_miSaveAs = new MenuItem();
			_miChangeDeclaration = new MenuItem();
			_miRemove = new MenuItem();

			MenuItem miSeparator = new MenuItem("-");

			//////////////////////////////////////////////////		
			// File Menu
			//////////////////////////////////////////////////
			_miFile.Text = Resources.Manager.GetString("VIEWRCO_CMDITEMTEXT_FILE");
			_miAddNewModule.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDADDNEWMODULE");
			_miAddExistingModule.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDADDEXISTINGMODULE");
			_miSaveAs.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDSAVEASMOD");
			_miChangeDeclaration.Text = Resources.Manager.GetString("VIEWRCO_TXT_CHANGEDECL");
			_miRemove.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDDELETEMODULE");
            
            bool addSep = false;

            if (_grantEDIT == null)
            {
                if (_uasViewLevel.Equals(UASViewLevelTypes.Active.ToString()))
                {
                    _miFile.MenuItems.Add(_miAddNewModule);
                    _miAddNewModule.Click += new EventHandler(OnUasDeniedEvent);
                }
            }
            else
            {
                _miFile.MenuItems.Add(_miAddNewModule);
                _miAddNewModule.Click += new EventHandler(AddNewModule_CmdBarItemPressed);
                addSep = true;
            }

            addSep = true;
            if (_grantLOAD == null)
            {
                if (_uasViewLevel.Equals(UASViewLevelTypes.Active.ToString()))
                {
                    _miFile.MenuItems.Add(_miAddExistingModule);
                    _miAddExistingModule.Click += new EventHandler(OnUasDeniedEvent);
                }
                addSep = _uasViewLevel.Equals(UASViewLevelTypes.Active.ToString());
            }
			else
			{
				_miFile.MenuItems.Add(_miAddExistingModule);
				_miAddExistingModule.Click += new EventHandler(AddExistingModule_CmdBarItemPressed);
			}

            if (addSep)
                _miFile.MenuItems.Add(miSeparator);

			addSep = true;
            if (_grantBACKUP == null)
            {
                if (_uasViewLevel.Equals(UASViewLevelTypes.Active.ToString()))
                {
                    _miFile.MenuItems.Add(_miSaveAs);
                    _miSaveAs.Click += new EventHandler(OnUasDeniedEvent);
                }
                addSep = _uasViewLevel.Equals(UASViewLevelTypes.Active.ToString());
            }
            else
            {
                _miFile.MenuItems.Add(_miSaveAs);
                _miSaveAs.Click += new EventHandler(SaveAs_Click);
            }

            if (addSep)
                _miFile.MenuItems.Add(miSeparator);

			addSep = true;
            if (_grantEDIT == null)
            {
                if (_uasViewLevel.Equals(UASViewLevelTypes.Active.ToString()))
                {
                    _miFile.MenuItems.Add(_miChangeDeclaration);
                    _miChangeDeclaration.Click += new EventHandler(OnUasDeniedEvent);
                }
                addSep = _uasViewLevel.Equals(UASViewLevelTypes.Active.ToString());
            }
            else
            {
                _miFile.MenuItems.Add(_miChangeDeclaration);
                _miChangeDeclaration.Click += new EventHandler(ChangeDeclaration_Click);
            }

            if (addSep)
                _miFile.MenuItems.Add(miSeparator);

            if (_grantLOAD == null)
            {
                if (_uasViewLevel.Equals(UASViewLevelTypes.Active.ToString()))
                {
                    _miFile.MenuItems.Add(_miRemove);
                    _miRemove.Click += new EventHandler(OnUasDeniedEvent);
                }
            }
            else
            {
                _miFile.MenuItems.Add(_miRemove);
                _miRemove.Click += new EventHandler(Remove_Click);
            }

			// Only enable the Files menu if at least one item is enabled
			if (_miFile.MenuItems.Count > 0)
			{
				_miFile.PopUp += new EventHandler(_miFile_PopUp);
			}
			else
			{
				_miFile.Text = string.Empty;
			}

			_miRefresh = new MenuItem(string.Empty);
			_miRefresh.Text = Resources.Manager.GetString("COMMON_TXT_REFRESH");
			_miRefresh.Enabled = true;
			_miRefresh.Click += new EventHandler(_onRefreshClick);

			Menu.MenuItems.Add(_miFile);
			Menu.MenuItems.Add(_miRefresh);
			ActionItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDSHOWMODULE");
			CancelItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDBACKTOCODE");

			_columnHeader1.Text = Resources.Manager.GetString("VIEWRCO_TXT_MODNAMECH");
			_columnHeader1.Width = 225;
			_columnHeader1.HeaderSorter = new CaseInsensitiveComparer();

			_columnHeader2.Text = Resources.Manager.GetString("VIEWRCO_TXT_MODTYPECH");
			_columnHeader2.Width = 225;
			_columnHeader2.HeaderSorter = new CaseInsensitiveComparer();

			_columnHeader3.Width = 168;
			_columnHeader3.Text = Resources.Manager.GetString("VIEWRCO_TXT_CHANGED");
			
			HelpText = Resources.Manager.GetString("VIEWRCO_TXT_SELMOD");
		}
        #region Menu handling
		/// <summary>
		/// Rebuilds the list and scrolls back to the current module.
		/// </summary>
		private void _onRefreshClick(object sender, EventArgs ce)
		{
			try
			{
				FillList();
			}
			catch (Exception e)
			{
				ExceptionHelp.HandleException(this, "_onRefreshClick", e);
			}
		}

		private void Save_Click(object sender, EventArgs e)
		{
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// A first activation on a row only records its index; activating the same index again runs
		/// ActionItem_Click. Example: previous index 2, activating row 2 runs the action;
		/// activating row 4 only stores 4.
		/// </summary>
		private void _listView_ItemActivate(object sender, EventArgs e)
		{
			try
			{
				ActionItem.Enabled = _listView.SelectedIndex >= 0;

				if (_prevSelectedItemIndex == _listView.SelectedIndex)
				{
					ActionItem_Click(null, null);
				}
				else
				{
					_prevSelectedItemIndex = _listView.SelectedIndex;
				}
			}
			catch (Exception ex)
			{
				ExceptionHelp.HandleException(this, "_listView_ItemActivate", ex);
			}
		}
		#endregion

		#region Count occurrance
		/// <summary>
		/// Linear search by exact, case-sensitive module name over the row Tags; returns -1 when no
		/// row matches.
		/// </summary>
		private int IndexOfInListview(string name)
		{
			int result = -1;
			try
			{

				int i = 0;
				foreach (ListViewItem lvi in _listView.Items)
				{
					if ((((ModuleInfo) lvi.Tag).Name == name))
					{
						result = i;
						break;
					}
					i++;
				}
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "IndexOfInListview", e);
			}

			return result;
		}
		#endregion

		#region ToolBar handling
		/// <summary>
		///This method is called when one of the ToolBar items is pressed and we have no grant to the command
		/// </summary>
		public void OnUasDeniedEvent(Object sender, EventArgs e)
		{
			try
			{
				// Wired in place of the real handler for items whose grant is null.
				if (UasDeniedEvent != null)
				{
					UasDeniedEvent(this, new EventArgs());
				}
			}

			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "UasDeniedEvent", exception);
			}
		}
		#region Add, load
		/// <summary>
		/// Event Handler for Command button AddNewModuleClick or New Module. passes it to program editor
		/// </summary>
		private void AddNewModule_CmdBarItemPressed(Object Sender, EventArgs EventArgs)
		{
			try
			{
				// Skips raising when there are no subscribers; the same pattern forwards every
				// granted command below.
				if (AddModuleClick != null)
				{
					AddModuleClick(this, new EventArgs());
				}
			}
			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "AddNewModule_CmdBarItemPressed", exception);
			}
		}

		/// <summary>
		/// Event Handler for Command button LoadModuleClick or Load Module. passes it to program editor
		/// </summary>
		private void AddExistingModule_CmdBarItemPressed(Object Sender, EventArgs EventArgs)
		{
			try
			{
				if (LoadModuleClick != null)
				{
					LoadModuleClick(this, new EventArgs());
				}
			}

			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "AddExistingModule_CmdBarItemPressed", exception);
			}
		}
        #endregion

        #region Save as
		/// <summary>
		/// Event Handler for Menu button  Save As. passes it to program editor
		/// </summary>
		private void SaveAs_Click(Object Sender, EventArgs e)
		{
			try
			{
				if (SaveAsModuleClick != null)
				{
					SaveAsModuleClick(this, new EventArgs());
				}
			}
			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "SaveAs_Click", exception);
			}
		}
        #endregion

		/// <summary>
		/// Event handler for menu item Change Declaration. Passes it to the program editor
		/// </summary>
		private void ChangeDeclaration_Click(object sender, EventArgs e)
		{
			try
			{
				if (ChangeDeclarationClick != null)
				{
					ChangeDeclarationClick(this, new EventArgs());
				}
			}
			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "ChangeDeclaration_Click", exception);
			}
		}

		/// <summary>
		/// Event Handler for Command button Remove.
		/// </summary>
		private void Remove_Click(Object Sender, EventArgs e)
		{
			try
			{
				if (RemoveModuleClick != null)
				{
					RemoveModuleClick(this, new EventArgs());
				}
			}

			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "Remove_Click", exception);
			}
		}
		
		/// <summary>
		/// Event Handler for menu File:PopUp, handles enabled state of menu For exemple if the controller is executing
		/// the menu can not select anything
		/// </summary>
		private void _miFile_PopUp(object sender, EventArgs e)
		{
			try
			{
				// While RAPID is running, every File entry is disabled, separators included.
				if (_cServer.RapidExecutionStatus == ExecutionStatus.RUNNING)
				{
					foreach (MenuItem menuItem in _miFile.MenuItems)
					{
						menuItem.Enabled = false;
					}
				}
				else
				{

					_miAddExistingModule.Enabled = true;
					_miAddNewModule.Enabled = true;

					bool changeDeclarationEnabled = true;
					bool removeEnabled = true;

					// Without a selection, Change Declaration and Remove stay disabled.
					if (_listView.SelectedIndex != -1)
					{
						ModuleInfo moduleInfo = (ModuleInfo) _listView.Items[_listView.SelectedIndex].Tag;
						// Changing the declaration needs a module that is not encoded, no-view,
						// read-only, view-only or dynamic; Remove only excludes dynamic modules.
						changeDeclarationEnabled = !moduleInfo.IsEncoded && !moduleInfo.IsNoView &&
						                           !moduleInfo.IsReadOnly && !moduleInfo.IsViewOnly &&
						                           moduleInfo.Type != ModuleType.DYNAMIC;
						removeEnabled = moduleInfo.Type != ModuleType.DYNAMIC;
					}
					else
					{
						changeDeclarationEnabled = false;
						removeEnabled = false;
					}

					_miSaveAs.Enabled = true;

					_miChangeDeclaration.Enabled = changeDeclarationEnabled;
					_miRemove.Enabled = removeEnabled;
                    // Motors_Off mode disables all five commands, and the lines below override the
                    // earlier assignments. Example: a selected program module gives all items
                    // enabled in any other mode, but none in Motors_Off.
                    _miAddExistingModule.Enabled = _cServer.Mode != OperatingModeType.Motors_Off;
					_miChangeDeclaration.Enabled = changeDeclarationEnabled && _cServer.Mode != OperatingModeType.Motors_Off;
					_miRemove.Enabled = removeEnabled && _cServer.Mode != OperatingModeType.Motors_Off;
					_miAddNewModule.Enabled = _cServer.Mode != OperatingModeType.Motors_Off;
					_miSaveAs.Enabled = _cServer.Mode != OperatingModeType.Motors_Off;

				}
			}
			catch (Exception exception)
			{
				ExceptionHelp.HandleException(this, "_miFile_PopUp", exception);
			}
		}
		#endregion
		#endregion Design code
	}
}
