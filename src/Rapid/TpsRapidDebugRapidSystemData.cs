/*
 * Shows a dialog in two stages. It first lists the controller's NORMAL tasks, then shows seven
 * RAPID system data values for the task picked there. Activating a task row stores its name in
 * _selectedTask. The action then builds seven data URLs with _getUrl, opens one RapidData per URL
 * with _getRapidData, and fills the same list view with AddListViewItems. Slot i of _rapidDataUrl,
 * slot i of _rapidSystemData and list row i always refer to the same value. The label text tells
 * which stage is showing, and the handlers on the list view and action item are swapped when the
 * stage changes. The task list is filled by Init, not by the constructor.
 */
using System;
using System.Resources;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Rapid
{
    /// <summary>
    /// Lists the normal tasks and shows the current RAPID system data of the selected task.
    /// </summary>
    public class TpsRapidDebugRapidSystemData : GTPUMasterDialog_Input1
    {
        #region PRIVATE
        private Task _task;
        /// <summary>
        /// Snapshot of _rapid.Tasks taken by AddTasks on each fill.
        /// </summary>
        private TaskInfo[] _tasklist;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col1;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col2;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _col3;
        private Controller _controller;
        private Dcl.Rapid.Rapid _rapid;

        /// <summary>
        /// Gives the active mechanical unit, the payload mode and the names of the active load,
        /// tool and work object that _getUrl puts into the URLs.
        /// </summary>
        private Jogging _dclJogging;
        /// <summary>
        /// URL per slot, rebuilt by _getUrl before each read, so a change of active tool or load is
        /// picked up on refresh.
        /// </summary>
        private string[] _rapidDataUrl;
        private RapidData[] _rapidSystemData;
        /// <summary>
        /// Name of the last task activated in the task list; every URL in _getUrl is built under
        /// it.
        /// </summary>
        private string _selectedTask;
        /// <summary>
        /// Created on the first activation of a data row and reused after that; disposed on cancel,
        /// on a failed show and in Dispose.
        /// </summary>
        private ReadRapidSystemData _viewRapidDialog;
        /// <summary>
        /// Task-selection label text. Comparing LabelItemType.Text against it is how
        /// ActionItem_Click and CancelItem_Click tell which stage is showing.
        /// </summary>
        private string _labelItemTypeText;
        private TpsResourceManager _tpsRM;

        #endregion PRIVATE

        /// <summary>
        /// Lists the tasks first; the system data of the task chosen there is read on the action.
        /// Seven slots, one for each entry that _getUrl builds.
        /// </summary>
        public TpsRapidDebugRapidSystemData(Controller controller, Dcl.Rapid.Rapid rapid)
        {
            _controller = controller;
            _rapid = rapid;
            _tpsRM = new TpsResourceManager();
            _dclJogging = Jogging.CreateDclJogging();
            _rapidDataUrl = new string[7];
            _rapidSystemData = new RapidData[7];
            _labelItemTypeText = _tpsRM.GetString("VIEWRCO_TXT_SELTASK");
            this.Text = _tpsRM.GetString("VIEWRCO_TXT_RAPID_SYSTEMDATA");
            // The label starts with the task-selection text, which marks the first stage.
            LabelItemType.Text = _labelItemTypeText;
            _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
            _col1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _col1.Text = _tpsRM.GetString("VIEWRCO_TXT_TASKSELH");
            _col1.Width = 320;
            _col2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _col2.Text = _tpsRM.GetString("VIEWRCO_TXT_TASKSELTYPEH");
            _col2.Width = 300;
            _listView.Columns.Add(_col1);
            _listView.Columns.Add(_col2);
            _listView.Dock = System.Windows.Forms.DockStyle.Fill;
            // In the first stage, activation picks a task. ActionItem_Click later swaps this
            // handler for _ReadRapidSystemData.
            _listView.ItemActivate += new EventHandler(this._listView_ItemActivate);
            MainPanel.Controls.Add(_listView);
        }

        /// <summary>
        /// The first action shows the chosen task's system data in place of the task list; from then on
        /// the action refreshes the values (RefreshDataList) and activating a row shows its value.
        /// </summary>
        protected override void ActionItem_Click(object sender, EventArgs e)
        {
            try
            {
                // After the first action the label holds the system-data title, so later clicks
                // return here and only RefreshDataList does the work.
                if (!LabelItemType.Text.Equals(_labelItemTypeText))
                    return;
                // Detached so that activating a data row no longer overwrites _selectedTask with a
                // task name.
                _listView.ItemActivate -= new EventHandler(this._listView_ItemActivate);
                // The task rows go first so that the seven data rows start at index 0, which
                // AddListViewItems and RefreshDataList index by.
                _listView.Items.Clear();
                _getUrl(_selectedTask, _rapidDataUrl);
                _getRapidData(_rapidDataUrl, _rapidSystemData);
                AddListViewItems(_listView, _rapidSystemData);
                LabelItemType.Text = _tpsRM.GetString("VIEWRCO_TXT_RAPID_SYSTEMDATA");
                _listView.ItemActivate += new EventHandler(this._ReadRapidSystemData);
                // From now on every action click re-reads the values. CancelItem_Click removes
                // this handler again.
                ActionItem.Click += new EventHandler(this.RefreshDataList);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
        }

        /// <summary>
        /// Stores the controller, keeps the action disabled until a task is activated, and fills
        /// the task list. A GeneralException is rethrown; anything else is wrapped by
        /// GenerateException.
        /// </summary>
        internal void Init(Controller controller)
        {
            try
            {
                _controller = controller;
                ActionItem.Enabled = false;

                AddTasks();
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "Init", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }

        /// <summary>
        /// Rebuilds the list from _rapid.Tasks with one row per NORMAL task, showing name and type,
        /// then sorts it. Layout is suspended while rows are added.
        /// </summary>
        private void AddTasks()
        {
            try
            {
                _listView.SuspendLayout();
                _listView.Items.Clear();
                _tasklist = _rapid.Tasks;

                DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem lvi;

                string urlString;
                int s;
                foreach (TaskInfo taskInfo in _tasklist)
                {
                    if (_tasklist.Length > 0)
                    {
                        // Tasks of any other type are not offered.
                        if (taskInfo.Type == TaskType.NORMAL)
                        {
                            lvi = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(taskInfo.Name);
                            lvi.SubItems.Add(taskInfo.Type.ToString());
                            lvi.ImageIndex = 0;
                            urlString = taskInfo.Url;
                            s = urlString.LastIndexOf('/');
                            urlString = String.Format("{0}/{1}", DclBase.ControllerUrl, urlString.Substring(0, s));

                            // The row keeps its TaskInfo so that _listView_ItemActivate can read
                            // the task name from it.
                            lvi.Tag = taskInfo;
                            _listView.Items.Add(lvi);
                        }
                    }
                }
                _listView.ShowSelection = true;
                _listView.Sort();
                _listView.ResumeLayout();
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "AddRoutines", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddRoutines", ex);
            }
        }

        /// <summary>
        /// For each slot, disposes the RapidData already held there and opens a new one from that
        /// slot's URL, so repeated refreshes do not leave earlier objects open. The loop count
        /// comes from rapidDataUrl, so _rdColl must be at least as long; both arrays here hold
        /// seven.
        /// </summary>
        private void _getRapidData(string[] rapidDataUrl, RapidData[] _rdColl)
        {
            int length = rapidDataUrl.Length;
            try
            {
                for (int i = 0; i < length; ++i)
                {
                    if (_rdColl[i] != null)
                        _rdColl[i].Dispose();
                    
                    // On the first call every slot is null, so nothing is disposed before the slot
                    // is filled.
                    _rdColl[i] = new RapidData(RapidDataInfo.CreateFromUrl(rapidDataUrl[i]));
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_getRapidData", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getRapidData", ex);
            }
        }

        /// <summary>
        /// Appends one row per slot, labelled by its index, with the data's Name in the second
        /// column. Items[i] is the row just added only because the caller cleared the list first.
        /// With seven slots, cases 0 to 6 cover every index and the default branch is not reached.
        /// </summary>
        private void AddListViewItems(DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lv, RapidData[] rdata)
        {
            try
            {
                for (int i = 0; i < rdata.Length; i++)
                {
                    // Each row gets its sub-item in the switch below, so RefreshDataList can later
                    // write SubItems[1].
                    _lv.Items.Add(new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem());
                    switch (i)
                    {
                        case 0:
                            // Row 0 shows the total load of a robot in the total-load mode, and the
                            // active payload in every other case, as _getUrl reads them.
                            if (_dclJogging.ActiveMechUnit.Type == DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType.ROBOT &&
                                _dclJogging.ModalPayloadMode == ModalPayloadActive.TOTALLOAD)
                            {
                                _lv.Items[i].Text = "Current Total Load";
                                _lv.Items[i].SubItems.Add(rdata[i].Name);
                            }
                            else
                            {
                                _lv.Items[i].Text = "Current Pay Load";
                                _lv.Items[i].SubItems.Add(rdata[i].Name);
                            }
                            break;
                        case 1:
                            _lv.Items[i].Text = "Current Tool";
                            _lv.Items[i].SubItems.Add(rdata[i].Name);
                            break;
                        case 2:
                            _lv.Items[i].Text = "Current Work Object";
                            _lv.Items[i].SubItems.Add(rdata[i].Name);
                            break;
                        case 3:
                            _lv.Items[i].Text = "Current Motion Setting";
                            _lv.Items[i].SubItems.Add(rdata[i].Name);
                            break;
                        case 4:
                            _lv.Items[i].Text = "Current Program Display";
                            _lv.Items[i].SubItems.Add(rdata[i].Name);
                            break;
                        case 5:
                            _lv.Items[i].Text = "Last Error Number";
                            _lv.Items[i].SubItems.Add(rdata[i].Name);
                            break;
                        case 6:
                            _lv.Items[i].Text = "Last Interrupt Number";
                            _lv.Items[i].SubItems.Add(rdata[i].Name);
                            break;
                        default:
                            ExceptionHelp.HandleException(this, "AddListViewItems", new System.InvalidOperationException());
                            break;
                    }
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "AddListViewItems", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddListViewItems", ex);
            }
        }

        /// <summary>
        /// Writes the seven slot paths in the form "RAPID/&lt;task&gt;/&lt;name&gt;". For example,
        /// task "T1" with active tool "tool1" gives slot 1 = "RAPID/T1/tool1". Slots 0 to 2 follow
        /// the current jogging selection; slots 3 to 6 use fixed names under the "#SHR/" segment.
        /// </summary>
        private void _getUrl(string taskName, string[] _rapidDataUrl)
        {
            try
            {
                // Slot 0 holds a robot's total load in the total-load mode, else the active payload.
                if (_dclJogging.ActiveMechUnit.Type == DRAVEVIO.Robotics.Controllers.MotionDomain.MechanicalUnitType.ROBOT &&
                    _dclJogging.ModalPayloadMode == ModalPayloadActive.TOTALLOAD)
                    _rapidDataUrl[0] = "RAPID/" + taskName + "/" + _dclJogging.TotalPayLoad;
                else
                    _rapidDataUrl[0] = "RAPID/" + taskName + "/" + _dclJogging.ActivePayLoad;
                _rapidDataUrl[1] = "RAPID/" + taskName + "/" + _dclJogging.ActiveTool;
                _rapidDataUrl[2] = "RAPID/" + taskName + "/" + _dclJogging.ActiveWorkObject;
                _rapidDataUrl[3] = "RAPID/" + taskName + "/" + "#SHR/" + "C_MOTSET";
                _rapidDataUrl[4] = "RAPID/" + taskName + "/" + "#SHR/" + "C_PROGDISP";
                _rapidDataUrl[5] = "RAPID/" + taskName + "/" + "#SHR/" + "ERRNO";
                _rapidDataUrl[6] = "RAPID/" + taskName + "/" + "#SHR/" + "INTNO";
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_getUrl", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "_getUrl", ex);
            }
        }

        /// <summary>
        /// Rebuilds the URLs and data for the same task and rewrites only column 1 of the existing
        /// rows, so the row labels stay as first set. If slot 0 switches between total load and
        /// payload, its label does not change. The seven rows must already exist, which holds once
        /// ActionItem_Click has added them and attached this handler.
        /// </summary>
        protected void RefreshDataList(object sender, EventArgs e)
        {

            try
            {

                _getUrl(_selectedTask, _rapidDataUrl);
                _getRapidData(_rapidDataUrl, _rapidSystemData);
                for (int i = 0; i < _rapidSystemData.Length; i++)
                {
                    _listView.Items[i].SubItems[1].Text = _rapidSystemData[i].Name;
                }

            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "RefreshDataList", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "RefreshDataList", ex);
            }
        }

        protected override void CancelItem_Click(object sender, System.EventArgs e)
        {
            try
            {
                // LabelItem gets the task name back only while the task list is showing.
                if (LabelItemType.Text.Equals(_labelItemTypeText))
                    // only when user is not jumping around look at menu items
                {
                    LabelItem.Text = _selectedTask;
                }
                // Removal works with a new delegate because delegates with the same target and
                // method compare equal.
                _listView.ItemActivate -= new EventHandler(this._ReadRapidSystemData);
                ActionItem.Click -= new EventHandler(this.RefreshDataList);
                base.CancelItem_Click(sender, e);

                // The value view is released after the base cancel has run.
                if (_viewRapidDialog != null)
                {
                    _viewRapidDialog.Dispose();
                    _viewRapidDialog = null;
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "CancelItem_Click", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "CancelItem_Click", ex);
            }
        }

        /// <summary>
        /// In the task stage, stores the activated task's name in _selectedTask and LabelItem, and
        /// enables the action that loads its data. Nothing happens while no row is selected.
        /// </summary>
        private void _listView_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                if (_listView.SelectedIndex > -1)
                {
                    if (_listView.Items[_listView.SelectedIndex].Tag != null)
                    {
                        _selectedTask = ((TaskInfo)_listView.Items[_listView.SelectedIndex].Tag).Name;
                        LabelItem.Text = ((TaskInfo)_listView.Items[_listView.SelectedIndex].Tag).Name;
                    }
                    ActionItem.Enabled = true;
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "_listView_ItemActivate", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_listView_ItemActivate", ex);
            }
        }

        /// <summary>
        /// Shows the value of the activated row, using the row index as the slot index into
        /// _rapidSystemData. The view is created once and re-initialised for each row. If no row is
        /// selected, the index -1 throws and the general catch handles it.
        /// </summary>
        private void _ReadRapidSystemData(Object sender, EventArgs EventArgs)
        {
            try
            {
                RapidDataInfo rdi = _rapidSystemData[_listView.SelectedIndex].RapidDataInfo;
                if (_viewRapidDialog == null)
                {
                    _viewRapidDialog = new ReadRapidSystemData();
                }
                _viewRapidDialog.Initialise(rdi, false);
                _viewRapidDialog.ShowRapid(this);

            }
            catch (GeneralException gex)
            {
                // On failure the view is dropped, so the next activation starts with a new one.
                // Only a GeneralException also shows the error message box.
                if (_viewRapidDialog != null)
                {
                    _viewRapidDialog.Dispose();
                    _viewRapidDialog = null;
                }
                GTPUMessageBox.Show(this, null,
                    _tpsRM.GetString("VIEWRCO_TXT_VIEWVALERROR"),
                    _tpsRM.GetString("VIEWRCO_TXT_PICKLCMDVIEW"),
                    System.Windows.Forms.MessageBoxIcon.Hand,
                    System.Windows.Forms.MessageBoxButtons.OK);
                ExceptionHelp.HandleException(this, "EditPicklistViewValueButtonClicked", gex);
            }
            catch (Exception ex)
            {
                if (_viewRapidDialog != null)
                {
                    _viewRapidDialog.Dispose();
                    _viewRapidDialog = null;
                }
                ExceptionHelp.HandleException(this, "EditPicklistViewValueButtonClicked", ex);
            }
        }

        /// <summary>
        /// Cleanup code
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Repeated calls do nothing once the form is disposed.
                if (!this.IsDisposed)
                {

                    if (disposing)
                    {


                        // The list view is disposed only on an explicit dispose. The objects below
                        // are released in both cases.
                        _listView.Dispose();
                    }
                    if (_viewRapidDialog != null)
                    {
                        _viewRapidDialog.Dispose();
                        _viewRapidDialog = null;
                    }

                    if (_task != null)
                    {
                        _task.Dispose();
                        _task = null;
                    }
                    // Every opened RapidData is disposed, and the array is cleared so a later pass
                    // has nothing left to release.
                    if (_rapidSystemData != null)
                    {
                        // Slots that were never filled are null and are skipped.
                        foreach (RapidData rapidData in _rapidSystemData)
                            if (rapidData != null)
                                rapidData.Dispose();
                        _rapidSystemData = null;
                    }

                    // The base form is disposed last, after the objects it does not own.
                    base.Dispose(disposing);
                }
            }
            catch (GeneralException gex)
            {
                ExceptionHelp.ReThrowException(this, "Dispose", gex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Read-only view of one RAPID data value, opened from the data rows. Initialise binds it
        /// to the data and ShowRapid displays it, in that order.
        /// </summary>
        internal class ReadRapidSystemData : TpsCtrlRapidDataEditValue
        {
            private DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager _resMgr;

            /// <summary>
            /// Binds the view to rdi through Init, then sets the title, shows the data name in the
            /// description and the data URL in the action label. A resource manager is created on
            /// each call.
            /// </summary>
            public void Initialise(RapidDataInfo rdi, bool b)
            {
                try
                {
                    this._resMgr = new DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager();
                    this.Init(rdi);
                    this.Text = _resMgr.GetString("VIEWRCO_TXT_RAPID_SYSTEMDATA");
                    this.LabelDescription.Text = string.Format("{0}  {1}", _resMgr.GetString("VIEWRCO_TXT_MODNAMEH"), rdi.Name);
                    // The item labels are blanked so only the value is shown.
                    this.LabelItem.Text = "";
                    this.LabelItemType.Text = "";
                    this.LabelAction.Text = string.Format("{0}   {1}", _resMgr.GetString("VIEWRDA_TXT_DATATYPEH"), rdi.Url);
                }
                catch (GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "Initialise", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "Initialise", ex);
                }
            }

            /// <summary>
            /// Blanks the text of every menu item except the Cancel item and disables those items
            /// before showing the dialog.
            /// </summary>
            public void ShowRapid(System.Windows.Forms.Control _newParent)
            {
                try
                {
                    this.ActionItem.Text = "";
                    foreach (MenuItem mi in base.Menu.MenuItems)
                    {
                        // The Cancel item is recognised by its localized text, so it keeps its
                        // text and stays enabled while the others are cleared.
                        if (mi.Text != _resMgr.GetString("COMMON_TXT_CANCEL"))
                        {
                            mi.Text = "";
                            mi.Enabled = false;
                        }
                    }
                    base.ShowMe(_newParent);
                }
                catch (GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "ShowRapid", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.HandleException(this, "ShowRapid", ex);
                }
            }

            /// <summary>
            /// The guard keeps a second dispose from reaching the base class.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (!this.IsDisposed)
                    {
                        base.Dispose(disposing);
                    }
                }
                catch (GeneralException gex)
                {
                    ExceptionHelp.ReThrowException(this, "Dispose", gex);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "Dispose", ex);
                }
            }
        } // class ReadRapidSystemData
    } // class TpsRapidDebugRapidSystemData

}
