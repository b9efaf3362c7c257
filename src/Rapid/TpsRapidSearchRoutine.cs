/*
 * Lists the routines of the current task's modules so one can be picked, optionally narrowed by a
 * name filter. FillList builds the rows, and each row carries its RoutineInfo in Tag, which
 * SelectedRoutine returns. The filter menu item shows or hides the filter panel, and the panel's
 * button runs OnFilter, which shows the filter text in the labels and refills the list with it.
 * The first activation of a row only selects it; activating the same row again runs the action,
 * tracked through _prevSelectedItemIndex.
 */
using System;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Management;
using DRAVEVIO.Robotics.Tps.Resources;

using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Rapid
{
	/// <summary>
	/// This dialog list all routines in a task.
	/// </summary>
	internal class TpsRapidSearchRoutine : TpsCtrlRapidListDialog
    {
        #region PRIVATE
        private DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miFilter;
        private DRAVEVIO.Robotics.Tps.Controls.TpsCtrlFilterPanel _filterPnl;
        private System.Windows.Forms.Label _lbRegExp;
        private System.Windows.Forms.Label _lbActFilter;
        TpsResourceManager _tpsRm;

        /// <summary>
        /// Index of the row selected after the last fill or activation; -1 until FillList runs. It
        /// lets a repeated activation of the same row be told apart from a new pick.
        /// </summary>
        private int _prevSelectedItemIndex = -1;
        #endregion PRIVATE

		/// <summary>Ctor</summary>
		/// <param name="cServer">ControllerServer instance connected to the comsrv Controller object</param>
        public TpsRapidSearchRoutine(ControllerServer cServer)
            : base(cServer)
        {
            try
            {
                // The resource manager must exist before InitializeComponent, which reads header
                // texts and images from it.
                _tpsRm = new TpsResourceManager();
                InitializeComponent();
                this.Name                = "PrgEdRtn";
                this.ActionItem.Text     = string.Empty;
                this.Text     = string.Empty;

                // The title is the task name, set only when both a task and a module are present.
                if (cServer.Task != null && cServer.Module != null)
                {
                    this.Text = cServer.Task.Name;
                }
			}
            catch (Exception ex)
            {
                // If setup fails, the half-built dialog is disposed before the error is wrapped.
                Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlRoutineSelector", ex);
            }
		}

		/// <summary>The routine of the chosen row.</summary>
		internal RoutineInfo SelectedRoutine { get { return (RoutineInfo)_listView.SelectedItem.Tag; } }

		protected override void Dispose(bool disposing)
		{
            try
            {
                // Only the labels and the filter panel created here are disposed; the rest is left
                // to the base class.
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (_lbRegExp != null)
                        {
                            _lbRegExp.Dispose();
                            _lbRegExp = null;
                        }
                        
                        if (_lbActFilter != null)
                        {
                            _lbActFilter.Dispose();
                            _lbActFilter = null;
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

		///<summary>Show this dialog</summary>
        ///<param name="parent">owner of this modal dialog</param>
		public void ShowMe(System.Windows.Forms.Control parent)
        {
            try
            {
                // The title is read again at show time so it matches the server's current task.
                if (this._cServer != null && this._cServer.Task != null &&  this._cServer.Module != null)
                {
                    this.Text = this._cServer.Task.Name;
                }
			    base.ShowMe(parent);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "ShowMe", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
		}

        /// <summary>
        /// Sets the base dialog's column headers, where the name and type columns sort
        /// case-insensitively. It then adds the hidden filter panel, the filter labels and the
        /// filter menu item. The panel sits at Y = Height - panel height - 42. The filter text
        /// label sits 135 pixels from the right edge, and the "active filter" label 135 pixels to
        /// the left of it, both on the help text row.
        /// </summary>
        private void InitializeComponent()
        {
           

            this._columnHeader1.Text = _tpsRm.GetString("VIEWRCO_TXT_ROUTDECLNAMEH");
            this._columnHeader1.Width = 225;
            this._columnHeader1.HeaderSorter = new System.Collections.CaseInsensitiveComparer();

            this._columnHeader2.Text = _tpsRm.GetString("VIEWRCO_TXT_ROUTDECLINMH");
            this._columnHeader2.Width = 235;

            this._columnHeader3.Width = 158;
            this._columnHeader3.Text = _tpsRm.GetString("VIEWRCO_TXT_ROUTDECLTYPEH");
            this._columnHeader3.HeaderSorter = new System.Collections.CaseInsensitiveComparer();

            // Create filter panel
            _filterPnl = new TpsCtrlFilterPanel();
            _filterPnl.Location = new System.Drawing.Point(_filterPnl.Left, this.Height - _filterPnl.Height - 42);
            
            _filterPnl.SendToBack();
            _filterPnl.Hide();
            _filterPnl.EnableViewTab = false;
            _filterPnl.FilterButtonClick += new System.EventHandler(FilterClick);
            this.Controls.Add(_filterPnl);

            // Create RegExp-panel
            _lbRegExp = new System.Windows.Forms.Label();
            _lbRegExp.Size  = new Size(130, 15);
            _lbRegExp.Location = new Point(this.Width - 135, _helpText.Location.Y);
            _lbRegExp.Font      = TpsFont.Font10b;
            _lbRegExp.ForeColor = System.Drawing.Color.Blue;
            _lbRegExp.Visible = false;
            MainPanel.Controls.Add(_lbRegExp);

            // Create Actual Filter-label
            _lbActFilter = new System.Windows.Forms.Label();
            _lbActFilter.Size  = new Size(130, 15);
            _lbActFilter.Location = new Point(_lbRegExp.Left - 135, _helpText.Location.Y);
            _lbActFilter.Font      = TpsFont.Font10b;
            _lbActFilter.ForeColor = System.Drawing.Color.Blue;
            _lbActFilter.Text = _tpsRm.GetString("CINSTR_ACTIVEFILTER");
            MainPanel.Controls.Add(_lbActFilter);

            // Create Filter menu
            _miFilter = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            _miFilter.Image = _tpsRm.GetImage("Filter32.png");
            _miFilter.ImageSelected = _tpsRm.GetImage("Filter32.png");
            _miFilter.Toggle = true;
            _miFilter.Click += new EventHandler(_miFilter_Click);
            this.Menu.MenuItems.Add(_miFilter);
            CancelItem.Text = _tpsRm.GetString("VIEWRCO_TXT_CMDBACKTOCODE");
            _lbActFilter.BringToFront();

        }

        /// <summary>
        /// Fill the list view
        /// </summary>
		internal override void FillList()
		{
            // Fills with no filter and no row forced into view.
            try
            {
			    this.FillList(string.Empty);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "FillList", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "FillList", ex);
            }

		}

		internal void FillList(string ensureVisible)
		{
            try
            {
                this.FillList(ensureVisible, string.Empty);                
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "FillList", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "FillList", ex);
            }
		}

        /// <summary>
        /// Rebuilds the rows from every module of the current task except NoView modules, keeping
        /// only routines whose name matches filter when one is given. It then selects a row,
        /// handles the empty case, sorts, and reattaches activation.
        /// </summary>
        private void FillList(string ensureVisible, string filter)
        {
            try
            {
                _listView.ItemActivate -= new System.EventHandler(this._listView_ItemActivate);
                _listView.Items.Clear();
                _listView.SuspendLayout();

                if (_cServer.Modules.Length > 0)
                {
                    // Add routines in current task
                    //

                    foreach (ModuleInfo moduleInfo in this._cServer.Task.Modules)
                    {
                        // Each module is opened only to read its routines and is disposed after
                        // that.
                        Module module = new Module(moduleInfo);
                        if (module.Info.IsNoView == false)
                        {
                            foreach (RoutineInfo ri in module.Routines)
                            {
                                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvi = null;
                                
                                if (filter.Length == 0)
                                {
                                    lvi = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem();
                                }
                                else
                                {
                                    // Only the routine name is upper-cased, so the filter matches
                                    // only when written in upper case: "MAIN" keeps "main" and
                                    // "MainLoop", while "main" keeps neither.
                                    if (ri.Name.ToUpper().StartsWith(filter))
                                    {
                                        lvi = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem();
                                    }
                                }
                                if (lvi != null)
                                {
                                    lvi.Text = ri.Name;
                                    lvi.SubItems.Add(ri.ModuleInfo.Name);
                                    lvi.SubItems.Add(ri.Type.ToString());
                                    lvi.Tag = ri;
                                    _listView.Items.Add(lvi);
                                }
                            }
                            if (module != null)
                            {
                                module.Dispose();
                                module = null;
                            }
                        }
                    }

                    // In both branches row 0 is selected; when a current routine exists, row 0 is
                    // also scrolled into view.
                    if  (this._cServer.RoutineInfo != null)
                    {
                        string routineName = ensureVisible;
                        if (routineName == string.Empty)
                        {
                            routineName = this._cServer.RoutineInfo.Name;
                        }
                        int index = 0; 
                        _listView.SelectedIndex = index;
                        _listView.EnsureVisible(index);
                    }
                    else
                    {
                        _listView.SelectedIndex = 0;
                    }
                    this.ActionItem.Enabled = _listView.SelectedIndex != -1;
                }
                // With no rows, a disabled placeholder row says there are no routines, and the
                // action stays off.
                if (_listView.Items.Count == 0)
                {
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvi = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem();
                    lvi.Enabled = false;
                    lvi.Text = _tpsRm.GetString("VIEWRCO_TXT_NOROUTINES");
                    _listView.Items.Add(lvi);
                    this.ActionItem.Enabled = false;
                }
                _listView.Sort();
                _listView.ResumeLayout();
                _listView.ItemActivate += new System.EventHandler(this._listView_ItemActivate);
                // Recording the preselected row means the first activation of that row runs the
                // action straight away.
                _prevSelectedItemIndex = _listView.SelectedIndex;
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "FillList", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "FillList", ex);
            }
        }
        private void _miFilter_Click(object sender, EventArgs e)
        {
            try
            {
                // The toggle's pressed state decides whether the filter panel is shown or hidden.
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
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_miFilter_Click", ex);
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
        /// <summary>
        /// Copies the panel's filter text into the label and refills the list with it. A non-empty
        /// filter shows both labels in front; an empty one hides only the filter text label.
        /// </summary>
        private void OnFilter()
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string filterStr = _filterPnl.FilterString;
                _lbRegExp.Text = filterStr;
                if (filterStr.Length > 0)
                {
                    _lbActFilter.Visible = _lbRegExp.Visible = true;
                    _lbActFilter.BringToFront();
                    _lbRegExp.BringToFront();
                }
                else
                {
                    _lbRegExp.Visible = false;
                }
                FillList(string.Empty, filterStr);
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "OnFilter", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnFilter", ex);
            }
            finally
            {
                // The wait cursor is reset even when filling fails.
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Activating the same row as last time runs the action. A different row only enables the
        /// action and becomes the new reference. Example: after a fill, prev is 0; activating row 2
        /// enables the action and sets prev to 2; activating row 2 again runs ActionItem_Click.
        /// </summary>
        private void _listView_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                if (_prevSelectedItemIndex == _listView.SelectedIndex)
                    this.ActionItem_Click(null, null);
                else
                {
                    this.ActionItem.Enabled = true;
                    _prevSelectedItemIndex = _listView.SelectedIndex;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_listView_ItemActivate", ex);
            }
        }
    }
}
