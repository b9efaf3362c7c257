/*
 * Lets the user pick a routine from a list and set it to run at user level in the current task.
 * Init or a View menu choice decides whether only service routines are listed.
 * OnViewRoutines_Click updates the menu checks and calls ShowRoutines, which sets the caption and
 * labels, and AddRoutines then refills the list from the task's routine infos and sorts it.
 * Activating an item shows its name and enables the action button. The action takes edit
 * mastership, sets the routine at user level and turns on the server's ExecuteServiceRoutine flag,
 * mapping controller errors to messages.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Resources;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using SortOrder = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder;

namespace DRAVEVIO.Robotics.Tps.Rapid
{
  /// public class TpsRapidDebugCallRoutine
  /// 
  /// Sets a service routine to user level.
  public class TpsRapidDebugCallRoutine : GTPUMasterDialog_Input1
  {
    private MenuItem                miView;
    /// <summary>
    /// The two View submenu items work as a pair: OnViewRoutines_Click checks exactly one of them
    /// and derives _showOnlyServiceRoutines from that.
    /// </summary>
    private MenuItem                miAllRoutines;
    private MenuItem                miOnlyServRoutines;
    private ListView                _listView;
    private ColumnHeader            _col1;
    private ColumnHeader            _col2;
    /// <summary>
    /// True when only service routines are shown; ListRoutines passes its negation to
    /// GetServiceRoutines.
    /// </summary>
    private bool                    _showOnlyServiceRoutines;
    private ImageList               _imageList;
    /// <summary>
    /// Supplies the task whose routines are listed and set, and holds the ExecuteServiceRoutine
    /// flag that the static helpers change.
    /// </summary>
    private ControllerServer        _cServer;
    private TpsResourceManager      _tpsRM                  = new TpsResourceManager();

    // c'tor -------------------------------------------------------------------
    public TpsRapidDebugCallRoutine(ControllerServer cServer)
    {
      try
      {
        _cServer = cServer;

        InitializeComponent();

        Name = "PrgEdDebugMan";
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException(this, "TpsRapidDebugCallRoutine", exception);
      }
    }

    //-------------------------------------------------------------------------
    protected override void Dispose(bool disposing)
    {
      try
      {
        // The IsDisposed check makes a second Dispose do nothing. The list view is released only
        // on the disposing path, and only then is base.Dispose called.
        if ( !IsDisposed )
        {
          if ( disposing )
          {
            _listView.Dispose();
          }

          base.Dispose(disposing);
        }
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException(this, "Dispose", exception);
      }
    }

    //-------------------------------------------------------------------------
    public void Init(bool bShowServiceRoutines)
    {
      try
      {
        // Each Init clears the label and selection and disables the action button, so a selection
        // left from an earlier showing cannot be started.
        _showOnlyServiceRoutines = bShowServiceRoutines;
        LabelItem.Text = string.Empty;
        _listView.SelectedIndex = -1;
        ActionItem.Enabled = false;

        // Passing the matching menu item as sender runs the same path as a user click. That
        // handler then sets _showOnlyServiceRoutines again from the menu check states.
        if ( _showOnlyServiceRoutines )
          OnViewRoutines_Click(miOnlyServRoutines, EventArgs.Empty);
        else
          OnViewRoutines_Click(miAllRoutines, EventArgs.Empty);
      }
      catch ( GeneralException  exception )
      {
        ExceptionHelp.ReThrowException(this, "Init", exception);
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException(this, "Init", exception);
      }
    }

    //-------------------------------------------------------------------------
    internal bool ShowOnlyServiceRoutines
    {
      get { return _showOnlyServiceRoutines; }
    }
    
    //-------------------------------------------------------------------------

    internal bool SelectionIsServiceRoutine
    {
      get
      {
        try
        {
          // Tag holds the ServiceRoutineInfo stored by ListRoutines. No selection, or a selection
          // without a Tag, gives false.
          if ( _listView.SelectedItem != null )
            return ( _listView.SelectedItem.Tag != null ) &&
              (((ServiceRoutineInfo)_listView.SelectedItem.Tag).IsServiceRoutine);
        }
        catch ( GeneralException exception )
        {
          ExceptionHelp.ReThrowException(this, "get SelectionIsServiceRoutine", exception);
        }
        catch ( Exception exception )
        {
          ExceptionHelp.GenerateException(this, "get SelectionIsServiceRoutine", exception);
        }

        return false;
      }
    }

    //-------------------------------------------------------------------------
    internal static string GetModuleName(string url)
    {
      string retVal = String.Empty;

      try
      {
        // The module is the second-to-last '/' segment; for example, "a/b/Mod/Proc" splits into
        // four parts and gives "Mod". A string with no '/' makes the index negative, so the helper
        // handles it in the catch and retVal stays empty.
        string[] returnStrings = url.Trim().Split('/');
        retVal                 = returnStrings[returnStrings.Length - 2];
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException("TpsRapidDebugManager.cs", "GetModuleName", exception);
      }

      return retVal;
    }

    //-------------------------------------------------------------------------
    internal static void AbortExecutionLevel(ControllerServer cServer)
    {
      bool bIsMaster = false;
      
      try
      {
        // Only a task in service execution is changed. Otherwise no mastership is requested and
        // the flag is left as it is.
        if ( cServer.Task.ExecutionType == RobExecutionType.TaskService )
        {
          cServer.Controller.RequestMaster(MastershipResource.Edit);
          // The flag is set only after RequestMaster returns, so the finally block releases
          // mastership only if it was actually obtained, including when a later step throws.
          bIsMaster = true;

          cServer.Task.AbortExecutionLevel();
          // The flag is cleared only after the abort succeeds; if the abort throws, it stays true.
          cServer.ExecuteServiceRoutine = false;
        }
      }
      catch ( GeneralException exception )
      {
        ExceptionHelp.ReThrowException("TpsRapidDebugManager.cs", "AbortExecutionLevel", exception);
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException("TpsRapidDebugManager.cs", "AbortExecutionLevel", exception);
      }
      finally
      {
        if ( bIsMaster )
          cServer.Controller.ReleaseMaster(MastershipResource.Edit);
      }
    }

    //-------------------------------------------------------------------------
    internal static void SetRoutineToUserLevel(ControllerServer cServer, string name)
    {
      bool bIsMaster = false;
      
      try
      {
        cServer.Controller.RequestMaster(MastershipResource.Edit);
        // Same pattern as AbortExecutionLevel: mastership is released in finally only after it was
        // granted.
        bIsMaster = true;

        cServer.Task.SetToRoutineAtUserLevel(name);
        // The flag is set only once the routine was accepted at user level.
        cServer.ExecuteServiceRoutine = true;
      }
      catch ( GeneralException exception )
      {
        ExceptionHelp.ReThrowException("TpsRapidDebugManager.cs", "SetRoutineToUserLevel", exception);
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException("TpsRapidDebugManager.cs", "SetRoutineToUserLevel", exception);
      }
      finally
      {
        if ( bIsMaster )
          cServer.Controller.ReleaseMaster(MastershipResource.Edit);
      }
    }

    //-------------------------------------------------------------------------
    private void ShowRoutines()
    {
      try
      {
        // Both views use the same icon and action label text; only the caption resource differs.
        if ( _showOnlyServiceRoutines )
        {
          Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
          this.Text = _tpsRM.GetString("RAPIDEDIT_DEBUG_PP_CAPITION_CSR");
          LabelAction.Text = 
            String.Format(_tpsRM.GetString("VIEWRCO_TXT_CALLROUTINE"),
            _tpsRM.GetString("RAPIDEDIT_DEBUG_PP_START"));
          LabelDescription.Text = "";
        }
        else
        {
          Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
          this.Text = _tpsRM.GetString("RAPIDEDIT_DEBUG_PP_CAPITION_CR");
          LabelAction.Text = 
            String.Format(_tpsRM.GetString("VIEWRCO_TXT_CALLROUTINE"),
             _tpsRM.GetString("RAPIDEDIT_DEBUG_PP_START"));
          LabelDescription.Text = "";
        }

        AddRoutines();
      }
      catch ( GeneralException exception )
      {
        ExceptionHelp.ReThrowException(this, "ShowRoutines", exception);
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException(this, "ShowRoutines", exception);
      }
    }

    #region Routines
    //-------------------------------------------------------------------------
    private void AddRoutines()
    {
      try
      {
        // The list is emptied before the refill, so switching views never mixes routines from
        // both.
        _listView.Items.Clear();

        _listView.SuspendLayout();
        
        ListRoutines();

        // The list is sorted once, after all items are added and before layout resumes.
        _listView.Sort();

        _listView.ResumeLayout();
      }
      catch ( GeneralException exception )
      {
        ExceptionHelp.ReThrowException(this, "AddRoutines", exception);
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException(this, "AddRoutines", exception);
      }
    }

    private void ListRoutines()
    {
      try
      {
        // Each returned ServiceRoutineInfo becomes one list item; an empty array leaves the list
        // empty.
        ServiceRoutineInfo[]  routines = _cServer.Task.GetServiceRoutines(!_showOnlyServiceRoutines);

        foreach(ServiceRoutineInfo routine in routines)
        {
          ListViewItem item = new ListViewItem(routine.Name);

          // Index 0 is the only image, the procedure icon added to _imageList in
          // InitializeComponent.
          item.ImageIndex = 0;
          // The full info is kept on the item so SelectionIsServiceRoutine and ActionItem_Click
          // can read the name and kind back.
          item.Tag = routine;

          _listView.Items.Add(item);
        }
      }
      catch ( GeneralException exception )
      {
        ExceptionHelp.ReThrowException(this, "ListRoutines", exception);
      }
      catch ( Exception exception )
      {
        ExceptionHelp.GenerateException(this, "ListRoutines", exception);
      }
    }
    #endregion

    #region Handlers
    //-------------------------------------------------------------------------
    private void _listView_ItemActivate(object sender, EventArgs e)
    {
      try
      {
        // SelectedIndex -1 means nothing is selected, so the action button is disabled and cannot
        // start without a routine.
        if ( _listView.SelectedIndex > -1 )
        {
          LabelItem.Text = _listView.Items[_listView.SelectedIndex].Text;
          ActionItem.Enabled = true;
        }
        else
        {
          LabelItem.Text = string.Empty;
          ActionItem.Enabled = false;
        }
      }
      catch ( Exception exception )
      {
        ExceptionHelp.HandleException(this, "_listView_ItemActivate", exception);
      }
    }

    //-------------------------------------------------------------------------
    private void OnViewRoutines_Click(object sender, EventArgs e)
    {
      try
      {
        // Any sender other than miAllRoutines, including a non-MenuItem that casts to null,
        // selects the service-only view.
        MenuItem clickedItem  = sender as MenuItem;

        if ( clickedItem == miAllRoutines )
        {
          miAllRoutines.Checked = true;
          miOnlyServRoutines.Checked = false;
        }
        else
        {
          miAllRoutines.Checked = false;
          miOnlyServRoutines.Checked = true;
        }

        // The flag is taken from the check states, so the menu and the listed routines always
        // agree.
        _showOnlyServiceRoutines = miOnlyServRoutines.Checked;
      
        ShowRoutines();
      }
      catch ( Exception exception )
      {
        ExceptionHelp.HandleException(this, "OnViewRoutines_Click", exception);
      }
    }

    //-------------------------------------------------------------------------
    protected override void ActionItem_Click(object sender, EventArgs e)
    {
      String selectedRoutine;

      try
      {
        if ( _listView.SelectedItem != null )
        {
          // The name comes from the Tag rather than the item text, using the info stored by
          // ListRoutines.
          selectedRoutine = ((ServiceRoutineInfo)_listView.SelectedItem.Tag).Name;
          
          // WatchPPChange is called before the routine is set.
          _cServer.WatchPPChange();

          SetRoutineToUserLevel(_cServer, selectedRoutine);

          // Base handling runs only after a successful set. If setting fails, the catch shows a
          // message and base is never reached.
          base.ActionItem_Click(sender, e);
        }
      }
      catch ( GeneralException exception )
      {
        string errorMessage = string.Empty;
        string caption = _tpsRM.GetString("VIEWRCO_TXT_MSGBCAPTION");
        // This HResult shows an informational message whose callback closes the dialog, then
        // returns early, skipping the generic error box and the exception helper.
        if (exception.HResult ==  299014)
        {
          errorMessage = _tpsRM.GetString("VIEWRCO_TXT_SERVICEROUTINEPATH");
          GTPUMessageBox.Show(this, _closeMe, errorMessage, caption, MessageBoxIcon.Asterisk,
                MessageBoxButtons.OK);
          return;
        }
        else
        {
          // Other codes are cast to ReturnCodeRobAPI and mapped to a resource string; unknown
          // codes get the generic operation error.
          switch ((ReturnCodeRobAPI)exception.HResult)
          {
            // too many levels at predefined or synchronize
            case ReturnCodeRobAPI.ErrorIncorrectRank:
              {
                errorMessage = _tpsRM.GetString("VIEWRCO_TXT_SYNCREJECT");
                break;
              }

            // already a routine at userlevel
            case ReturnCodeRobAPI.ProcedureCallError:
              {
                errorMessage = _tpsRM.GetString("VIEWRCO_TXT_TOOMANYUSER");
                break;
              }

            // set failed        
            case ReturnCodeRobAPI.UnexpectedError:
              {
                // UnexpectedError is worded by the current execution state. If the state is
                // neither Running nor Step, errorMessage stays empty.
                using ( Dcl.Rapid.Rapid rapid = new Dcl.Rapid.Rapid() )
                {
                  if ( rapid.Execution == ExecutionStatus.Running )
                    errorMessage = _tpsRM.GetString("VIEWRCO_TXT_PRGRUNUSERLEVELERR");
                  else if ( rapid.Execution == ExecutionStatus.Step )
                    errorMessage = _tpsRM.GetString("VIEWRCO_TXT_SETPPUSERLEVELERR");

                }
                break;
              }

            default:
              errorMessage = _tpsRM.GetString("COMMON_TXT_FDLGOPERATIONERROR");
              break;
          } // switch


        }
        // Every mapped error is shown as an error box with no callback, so the dialog stays open,
        // and is then passed to the exception helper.
        GTPUMessageBox.Show(this, null, errorMessage, caption, MessageBoxIcon.Hand,
              MessageBoxButtons.OK);
        ExceptionHelp.HandleException(this, "ActionItem_Click", exception);
      }
      catch ( Exception exception )
      {
        // Any other exception shows the generic operation error under the dialog's own caption.
        GTPUMessageBox.Show(this, null, 
          Tps.Controls.Resources.Manager.GetString("COMMON_TXT_FDLGOPERATIONERROR"),
          Text, MessageBoxIcon.Hand, MessageBoxButtons.OK);
        ExceptionHelp.HandleException(this, "ActionItem_Click", exception);
      }
    }
    #endregion

    //-------------------------------------------------------------------------
    private void _closeMe(object sender, EventArgs e)
    {
      // Callback for the informational message box in ActionItem_Click; it closes the dialog after
      // the user confirms.
      this.CloseMe();
    }
    #region Windows generated code
    //-------------------------------------------------------------------------
    private void InitializeComponent()
    {
			_imageList = new ImageList();
			_imageList.ImageSize = new Size(16,16);
      _imageList.Images.Add(_tpsRM.GetImage("tpu-routine-PROC.png"));

      _listView                     = new Tps.Windows.Forms.ListView();

      _col1                         = new ColumnHeader();
      _col1.Width                   = 320;
      
      _col2                         = new ColumnHeader();
       _col2.Width                  = 320;

      _listView.Location            = new Point( -1, 0);
      _listView.Size                = new Size(641, 223);
      _listView.View                = View.Details;
      _listView.Columns.Add         (_col1);
      _listView.Columns.Add         (_col2);
      _listView.View                = View.SmallIcon;
      _listView.ForeColor           = Color.Green;
      _listView.ShowNumberOfItems   = true;
      _listView.ShowSelection       = true;
      _listView.Sorting             = SortOrder.None;
      _listView.ItemActivate       += new EventHandler(_listView_ItemActivate);
			_listView.SmallImageList      = _imageList;

      LabelItemType.Text            = _tpsRM.GetString("VIEWRCO_TXT_SELECTEDROUTINE");
      LabelDescription.Text         = "";
      LabelAction.Text              = _tpsRM.GetString("VIEWRCO_TXT_SELECTROUTINE");
      LabelItem.Text                = "";
      
      MainPanel.Controls.Add        (_listView);
      
      ActionItemEnabled             = true;
      CancelItemEnabled             = true;
      ActionItem.Text               = _tpsRM.GetString("RAPIDEDIT_DEBUG_PP_START");
      ActionItem.Enabled            = false;

      // Create the menu for this dialog
      Menu                          = new MainMenu();

      miView                        = new MenuItem(_tpsRM.GetString("COMMON_TXT_VIEW"));
      miView.Toggle                 = true;
      miView.Enabled                = true;
      Menu.MenuItems.Add            (miView);
      
      miAllRoutines                 = new MenuItem(_tpsRM.GetString("VIEWRCO_TXT_ALLROUTINES"));
      miAllRoutines.Enabled         = true;
      miAllRoutines.Click          += new EventHandler(this.OnViewRoutines_Click);
      miView.MenuItems.Add          (this.miAllRoutines);

      miOnlyServRoutines            = new MenuItem(_tpsRM.GetString("VIEWRCO_TXT_SERVROUTINES"));
      miOnlyServRoutines.Enabled    = true;
      miOnlyServRoutines.Click     += new EventHandler(this.OnViewRoutines_Click);
      miView.MenuItems.Add          (this.miOnlyServRoutines);
    }
    #endregion
  } 
}
