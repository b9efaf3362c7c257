/*
 * Lists the RAPID procedures of one task in a dialog, lets the user narrow the list by a name
 * prefix, and moves the program pointer of that task to the chosen routine. The constructor only
 * builds the controls, and Init must then be called with the task before the list holds any
 * routines. AddRoutines rebuilds the list, both from Init and from the filter panel's button.
 * Choosing an item enables the action item, and clicking it takes mastership, sets the pointer and
 * releases mastership through a finally block. A failed move shows an error box whose close
 * handler still runs the base action.
 */
namespace DRAVEVIO.Robotics.Tps.Rapid
{
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using DRAVEVIO.Robotics.Tps.Controls;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Windows.Forms;
    using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
    using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;
    using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
    using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
    using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
    using Label = System.Windows.Forms.Label;

    public class TpsRapidDebugMovePPToRoutine : GTPUMasterDialog_Input1
    {
        /// <summary>
        /// Set only by Init. AddRoutines and ActionItem_Click both dereference it, so neither works
        /// before Init has run.
        /// </summary>
        private Task _task;
        private ListView _listView = null;
        private ColumnHeader _col1;
        private ColumnHeader _col2;
        private ColumnHeader _col3;
        readonly TpsResourceManager _tpsRM = new TpsResourceManager();
        private MenuItem _miFilter = null;
        private TpsCtrlFilterPanel _filterPnl = null;
        private Label _lbRegExp = null;
        private Label _lbActFilter = null;
        private Controller _controller;
        private DRAVEVIO.Robotics.Dcl.Rapid.Rapid _rapid;
        /// <summary>
        /// Holds the routine used by the latest successful action click, and keeps it after the
        /// call returns.
        /// </summary>
        private RoutineInfo ri;

        public TpsRapidDebugMovePPToRoutine(Controller controller,
            DRAVEVIO.Robotics.Dcl.Rapid.Rapid rapid)
        {
            try
            {
                _controller = controller;
                _rapid = rapid;
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                // Failures while building the controls go to the helper rather than escaping the
                // constructor.
                ExceptionHelp.GenerateException(this, "TpsRapidDebugMovePPToRoutine", ex);
            }
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The guard keeps a repeated Dispose call from disposing the children again or
                // calling the base twice.
                if(!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (_listView != null)
                        {
                            _listView.Dispose();
                            _listView = null;
                        }
                        if (_filterPnl != null)
                        {
                            _filterPnl.Dispose();
                            _filterPnl = null;
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }
        public RoutineInfo SelectedRoutine
        {
            get
            {
                // Stays null when nothing is selected.
                RoutineInfo selectedRoutine = null;
                try
                {
                    if (_listView.SelectedIndex != -1)
                    {
                        // The Tag holds the RoutineInfo built in AddRoutines, so the cast fits
                        // every item that method adds.
                        selectedRoutine = (RoutineInfo)_listView.Items[_listView.SelectedIndex].Tag;
                    }
                }
                catch (GeneralException ex)
                {
                    ExceptionHelp.ReThrowException(this, "get_SelectedRoutine", ex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_SelectedRoutine", ex);
                }
                return selectedRoutine;
            }
            set
            {
                ListViewItem item = null;
                int index = 0;
                // Compares item text, which is the routine name, with the given name exactly and
                // case-sensitively; the first match wins.
                foreach (ListViewItem vitem in _listView.Items)
                {
                    if (vitem.Text == value.Name)
                    {
                        item = vitem;
                        break;
                    }
                    index++;
                }
                if (item != null)
                {
                    _listView.SelectedIndex = item.Index;
                    item.Selected = true;
                    _listView.EnsureVisible(item.Index);

                    // A match enables the action and shows the name. No match disables the action
                    // and clears the label, so a routine absent from the current, possibly
                    // filtered, list cannot be acted on.
                    this.ActionItem.Enabled = true;
                    this.LabelItem.Text = item.Text;
                }
                else
                {
                    this.ActionItem.Enabled = false;
                    this.LabelItem.Text = string.Empty;
                }
            }
        }
        internal void Init(Task task)
        {
            try
            {
                _task = task;
                // The action stays disabled until a routine is activated or assigned through
                // SelectedRoutine.
                ActionItem.Enabled = false;
                AddRoutines(string.Empty);   //No Filter
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "Init", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }
        private void AddRoutines(string filter)
        {
            try
            {
                // The list is cleared and refilled on every call, so a filter change drops the
                // list selection, and ActionItem_Click does nothing until a new item is picked.
                _listView.SuspendLayout();
                _listView.Items.Clear();

                // Select rapid symbols
                SearchPropertiesLimited RSClassesMT;
                SearchPropertiesLimited.ResetSearchProperties(out RSClassesMT);

                // The search is limited to procedure symbols, and local ones are included.
                RSClassesMT.Types = SymbolType.Procedure;
                RSClassesMT.LocalVisibility = true;

                // Get all rapid routines in the task
                RobSymbolDynamic[] rds = _rapid.SearchSymbolsAndGetProperties(RSClassesMT, string.Empty, string.Empty, _task.Info.Url);

                foreach (RobSymbolDynamic rd in rds)
                {
                    // 0 = procedure, 1 = function
                    if (rd.Prop2 == 0)
                    {
                        ListViewItem lvItem = null;
                        // An empty filter adds every procedure. Otherwise the upper-cased name is
                        // compared with the filter text as given, so filter "MAIN" matches
                        // "MainLoop", while a lower-case filter matches nothing.
                        if (filter.Length == 0)
                        {
                            //Normal mode
                            lvItem = new ListViewItem(rd.Name);
                        }
                        else if (rd.Name.ToUpper().StartsWith(filter))
                        {
                            //Filter mode
                            lvItem = new ListViewItem(rd.Name);
                        }
                        if (lvItem != null)
                        {
                            lvItem.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_ROUTTYPEPROC"));
                            lvItem.SubItems.Add(TpsRapidDebugCallRoutine.GetModuleName(rd.Url));
                            lvItem.ImageIndex = 0;
                            // The module URL is the symbol URL cut at its last '/'. For example,
                            // "T_ROB1/Module1/main" has its last '/' at index 14, giving
                            // "T_ROB1/Module1", which is then prefixed with the controller URL and
                            // "/".
                            string synPath = rd.Url;
                            int pathLength = synPath.LastIndexOf('/');
                            synPath = DclBase.ControllerUrl + "/" + synPath.Substring(0, pathLength);
                            lvItem.Tag = new DRAVEVIO.Robotics.Dcl.Rapid.RoutineInfo(rd.Name, ModuleInfo.CreateFromUrl(synPath));
                            _listView.Items.Add(lvItem);
                        }
                    }
                }

                // Sorting runs once after all adds. The name and module columns use
                // case-insensitive header sorters, and the type column has none.
                _listView.Sort();
                _listView.ResumeLayout();
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "AddRoutines", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddRoutines", ex);
            }
        }
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            //Move PP to routine
            bool masterTaken = false;
            try
            {
                if (_listView.SelectedIndex != -1)
                {
                    // Mastership is taken before the pointer is moved. If the request throws,
                    // masterTaken stays false and nothing is released.
                    _controller.RequestMaster(MastershipResource.RapidEditSetStart);
                    masterTaken = true;
                    ri = (RoutineInfo)_listView.SelectedItem.Tag;
                    _task.SetPCPToRoutineByUrl(ri);
                    // The base action runs here only after the pointer was set without error.
                    base.ActionItem_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                // On any failure the user sees an error box. Its close handler calls the base
                // action as well, so the dialog's action path runs whether or not the move worked.
                GTPUMessageBox.Show(this, new MessageBoxEventHandler(ErrorBoxEventHandler), DRAVEVIO.Robotics.Tps.Controls.Resources.Manager.GetString("VIEWRCO_TXT_ERRMOVEPP2"),
                DRAVEVIO.Robotics.Tps.Controls.Resources.Manager.GetString("VIEWRCO_TXT_ERRMOVEPPCAPTION"),
                System.Windows.Forms.MessageBoxIcon.Error,
                System.Windows.Forms.MessageBoxButtons.OK);

                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
            finally
            {
                if (masterTaken)
                {
                    _controller.ReleaseMaster(MastershipResource.RapidEditSetStart);
                }
            }
        }
        void ErrorBoxEventHandler(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // Forwards null event args, since no original click args are available here.
                base.ActionItem_Click(sender, null);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ErrorBoxEventHandler", ex);
            }
        }
        private void _listView_ItemActivate(object sender, System.EventArgs e)
        {
            try
            {
                // Activating an item, rather than merely selecting it, updates the label and
                // enables the action.
                if (_listView.SelectedIndex > -1)
                {
                    LabelItem.Text = ((RoutineInfo)_listView.Items[_listView.SelectedIndex].Tag).Name;
                    ActionItem.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_listView_ItemActivate", ex);
            }
        }
        private void FilterClick(object sender, EventArgs e)
        {
            try
            {
                OnFilter();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "FilterClick", ex);
            }
        }
        private void OnFilter()
        {
            try
            {
                // The wait cursor is reset in the finally block, even when AddRoutines fails.
                Cursor.Current = Cursors.WaitCursor;
                // Check for new filter
                string regExp = _filterPnl.FilterString;
                _lbRegExp.Text = regExp;
                // A non-empty filter only changes z-order; the labels are made visible by
                // _miFilter_Click when the panel is hidden. An empty filter hides the expression
                // label.
                if (regExp.Length > 0)
                {
                    _lbActFilter.BringToFront();
                    _lbRegExp.BringToFront();
                }
                else
                {
                    _lbRegExp.Visible = false;
                }
                AddRoutines(regExp);
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "OnFilter", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnFilter", ex);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        private void _miFilter_Click(object sender, EventArgs e)
        {
            try
            {
                // The menu item is a toggle. Pressed shows the filter panel and hides both labels,
                // and released hides the panel and shows the labels again.
                if (_miFilter.Pressed)
                {//// Show filter panel
                    _lbActFilter.Visible = false;
                    _lbRegExp.Visible = false;
                    _filterPnl.Show();
                    _filterPnl.BringToFront();
                }
                else
                {//// Hide filter panel
                    _filterPnl.SendToBack();
                    _filterPnl.Hide();
                    _lbActFilter.Visible = true;
                    _lbRegExp.Visible = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_miFilter_Click", ex);
            }
        }
        /// <summary>
        /// Builds the three-column list, the toggle filter menu item, the hidden filter panel
        /// placed 42 pixels above the dialog bottom, and two labels. The labels sit on the
        /// LabelAction row, with the expression label 135 pixels from the right edge and the
        /// "active filter" label 135 pixels further left. The method reads Width, Height and
        /// LabelAction, so it depends on the base dialog's layout being in place first.
        /// </summary>
        private void InitializeComponent()
        {
            _listView = new ListView();
            _col1 = new ColumnHeader();
            _col1.Width = 240;
            _col1.Text = _tpsRM.GetString("VIEWRCO_TXT_ROUTDECLNAMEH");
            _col1.HeaderSorter = new CaseInsensitiveComparer();
            _col2 = new ColumnHeader();
            _col2.Width = 180;
            _col2.Text = _tpsRM.GetString("VIEWRCO_TXT_ROUTDECLTYPEH");
            _col3 = new ColumnHeader();
            _col3.Width = 210;
            _col3.Text = _tpsRM.GetString("VIEWRCO_TXT_ROUTDECLINMH");
            _col3.HeaderSorter = new CaseInsensitiveComparer();

            //
            //  Listview
            //
            _listView.Location = new Point(-1, 0);
            _listView.Size = new Size(641, 223);
            _listView.View = System.Windows.Forms.View.Details;
            _listView.Columns.Add(_col1);
            _listView.Columns.Add(_col2);
            _listView.Columns.Add(_col3);
            _listView.ForeColor = System.Drawing.Color.Green;
            _listView.ShowNumberOfItems = true;
            _listView.ShowSelection = true;
            _listView.ItemActivate += _listView_ItemActivate;
            _listView.BorderSize = 0;
            //
            //MenuItem: Filter
            //
            _miFilter = new MenuItem();
            _miFilter.Image = _tpsRM.GetImage("Filter32.png");
            _miFilter.ImageSelected = _tpsRM.GetImage("Filter32.png");
            _miFilter.Toggle = true;
            _miFilter.Click += new EventHandler(_miFilter_Click);
            //
            //_filterPnl
            //
            _filterPnl = new TpsCtrlFilterPanel();
            this._filterPnl.Location = new System.Drawing.Point(this._filterPnl.Left, this.Height - this._filterPnl.Height - 42);
            this._filterPnl.SendToBack();
            this._filterPnl.Hide();
            _filterPnl.EnableViewTab = false;
            _filterPnl.FilterButtonClick += new EventHandler(this.FilterClick);
            _lbRegExp = new Label();
            _lbRegExp.Size = new Size(130, 15);
            _lbRegExp.Location = new Point(this.Width - 135, this.LabelAction.Location.Y);
            _lbRegExp.Font = TpsFont.Font10b;
            _lbRegExp.ForeColor = System.Drawing.Color.Blue;
            _lbRegExp.Visible = false;
            this.Controls.Add(_lbRegExp);
            this.Controls.Add(_filterPnl);
            _lbActFilter = new Label();
            _lbActFilter.Size = new Size(130, 15);
            _lbActFilter.Location = new Point(_lbRegExp.Left - 135, LabelAction.Location.Y);
            _lbActFilter.Font = TpsFont.Font10b;
            _lbActFilter.ForeColor = System.Drawing.Color.Blue;
            _lbActFilter.Text = _tpsRM.GetString("CINSTR_ACTIVEFILTER");
            this.Controls.Add(_lbActFilter);
            //
            //  Dialog
            //
            Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
            Text = _tpsRM.GetString("VIEWRCO_TXT_MOVEPPTOROUTINE");
            LabelDescription.Text = string.Empty;
            LabelItemType.Text = _tpsRM.GetString("VIEWRCO_TXT_SELECTEDROUTINE");
            LabelAction.Text = _tpsRM.GetString("VIEWRCO_TXT_SELECTROUTINE");
            LabelItem.Text = "";
            MainPanel.Controls.Add(_listView);
            ActionItemEnabled = true;
            CancelItemEnabled = true;
            //
            // Add MenuItem: Filter to the Menu
            //
            Menu = new MainMenu();
            Menu.MenuItems.Add(_miFilter);
        }
    }
}
