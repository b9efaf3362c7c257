/*
 * Three dialogs for choosing mirroring settings and showing RAPID lists. TpsCtrlMirrorAdv collects
 * a work object, a mirror frame, a mirror axis (X or Y) and a base-frame checkbox. Each of its two
 * "..." buttons opens a TpsCtrlWobjSelector, which lists the wobjdata symbols the RapidDataBrowser
 * finds under the context URL; when that selector closes with OK, the chosen RapidDataInfo goes
 * back to whichever button opened it. TpsCtrlRapidListDialog is an abstract three-column list
 * dialog: it subscribes to ControllerServer mastership and program events in ShowMe, unsubscribes
 * in OnClosed, and raises RefreshRequest for subclasses and callers to act on. Errors are passed
 * to ExceptionHelp rather than left to propagate.
 */
using System;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Controllers.CfgDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;
using DRAVEVIO.Robotics.Tps.Resources;
namespace DRAVEVIO.Robotics.Tps.Controls
{
    internal class TpsCtrlMirrorAdv : GTPUMasterDialog_Input1
    {
        private System.Windows.Forms.Label _lbWobj;
        private System.Windows.Forms.Label _lbMirror;
        private System.Windows.Forms.Label _lbAxis;
        private System.Windows.Forms.TextBox _txtWobj;
        private System.Windows.Forms.TextBox _txtMirror;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox _cbAxis;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btWobjSel;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btMirrorSel;
        private System.Windows.Forms.CheckBox _cbBase;
        /// <summary>
        /// The browser and context URL are passed unchanged to every selector dialog opened from
        /// the two select buttons.
        /// </summary>
        private RapidDataBrowser _rdBrowser;
        private string _contextUrl;
        /// <summary>
        /// Current selections; EnableOK treats a null Url on either of these as "not chosen yet".
        /// </summary>
        private RapidDataInfo _wObj;
        private RapidDataInfo _mirrorFrame;
        private TpsResourceManager _tpsRM;


        /// <summary>
        /// The setter stores the value before writing its Name to the text box, so if reading Name
        /// throws, the field still holds the new value and the error goes to ExceptionHelp. It does
        /// not call EnableOK; objSel_Closed does that afterwards.
        /// </summary>
        internal RapidDataInfo WObj
        {
            get { return _wObj; }
            set
            {
                try
                {
                    _wObj = value;
                    _txtWobj.Text = _wObj.Name;
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "set_WObj", exc);
                }
            }
        }

        internal RapidDataInfo MirrorFrame
        {
            get { return _mirrorFrame; }
            set
            {
                try
                {
                    _mirrorFrame = value;
                    _txtMirror.Text = _mirrorFrame.Name;
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "set_MirrorFrame", exc);
                }
            }
        }

        /// <summary>
        /// The combo box holds only the two MirrorAxis values added in the constructor, so the cast
        /// reads back one of them.
        /// </summary>
        internal RobTarget.MirrorAxis MirrorAxis
        {
            get { return (RobTarget.MirrorAxis)this._cbAxis.SelectedItem; }
            set { this._cbAxis.SelectedItem = value; }
        }

        /// <summary>
        /// Setting this changes the checkbox, and a real change raises CheckStateChanged, which
        /// enables or disables the other inputs and updates the action item.
        /// </summary>
        internal bool BaseFrameMethod
        {
            get { return this._cbBase.Checked; }
            set { this._cbBase.Checked = value; }
        }

        /// <summary>
        /// InitializeComponent must run before the WObj and MirrorFrame setters, because those
        /// setters write into the text boxes it creates.
        /// </summary>
        public TpsCtrlMirrorAdv(RapidDataBrowser rdBrowser, string contextUrl)
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
                this.WObj = new RapidDataInfo();
                this.MirrorFrame = new RapidDataInfo();
                this._contextUrl = contextUrl;
                _rdBrowser = rdBrowser;
                // Add the axes
                _cbAxis.Items.Add(RobTarget.MirrorAxis.AxisX);
                _cbAxis.Items.Add(RobTarget.MirrorAxis.AxisY);
                this._cbAxis.SelectedIndex = 0;
                /// Set the GUI font.
                _cbBase.Font = _lbWobj.Font = _lbMirror.Font = _lbAxis.Font = TpsFont.Font12;
                _txtWobj.Font = _txtMirror.Font = TpsFont.Font14;
                _cbAxis.Font = TpsFont.Font11;
                _txtWobj.ForeColor = _txtMirror.ForeColor = System.Drawing.Color.Green;
                // Hides the base dialog's item labels, which this form does not use, and gives the
                // description label room for longer text.
                LabelItem.Visible = LabelItemType.Visible = false;
                LabelDescription.Height = 60;
                // Resource texts are applied only after all labels and the checkbox exist.
                InitializeText();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlMirrorAdv", exc);
            }
        }

        /// <summary>
        /// Builds and lays out the labels, text boxes, combo box and buttons on MainPanel in three
        /// rows at y = 70, 120 and 170, with the base-frame checkbox above them. Both select
        /// buttons share _btSel_Click, which tells them apart by sender.
        /// </summary>
        private void InitializeComponent()
        {
            _lbWobj = new System.Windows.Forms.Label();
            _lbMirror = new System.Windows.Forms.Label();
            _lbAxis = new System.Windows.Forms.Label();
            _txtWobj = new System.Windows.Forms.TextBox();
            _txtMirror = new System.Windows.Forms.TextBox();
            _cbAxis = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
            _btWobjSel = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            _btMirrorSel = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            _cbBase = new System.Windows.Forms.CheckBox();

            // _lbWobj
            _lbWobj.Location = new System.Drawing.Point(10, 70);
            _lbWobj.Size = new System.Drawing.Size(170, 24);
            // _lbMirror
            _lbMirror.Location = new System.Drawing.Point(10, 120);
            _lbMirror.Size = new System.Drawing.Size(170, 24);
            // _lbAxis
            _lbAxis.Location = new System.Drawing.Point(10, 170);
            _lbAxis.Size = new System.Drawing.Size(170, 24);
            // _txtWobj
            _txtWobj.Location = new System.Drawing.Point(194, 70);
            _txtWobj.Size = new System.Drawing.Size(342, 22);
            // _txtMirror
            _txtMirror.Location = new System.Drawing.Point(194, 120);
            _txtMirror.Size = new System.Drawing.Size(342, 22);
            // _cbAxis
            _cbAxis.Location = new System.Drawing.Point(194, 170);
            _cbAxis.Size = new System.Drawing.Size(96, 22);
            // _btWobjSel
            _btWobjSel.Location = new System.Drawing.Point(560, 70);
            _btWobjSel.Size = new System.Drawing.Size(40, 24);
            _btWobjSel.Click += new EventHandler(_btSel_Click);
            _btWobjSel.Text = "...";
            // _btMirrorSel
            _btMirrorSel.Location = new System.Drawing.Point(560, 120);
            _btMirrorSel.Size = new System.Drawing.Size(40, 24);
            _btMirrorSel.Click += new EventHandler(_btSel_Click);
            _btMirrorSel.Text = "...";
            // _cbBase
            _cbBase.Location = new System.Drawing.Point(56, 20);
            _cbBase.Size = new System.Drawing.Size(315, 24);
            _cbBase.CheckStateChanged += new EventHandler(this._cbBase_CheckStateChanged);

            // Add Controls
            this.MainPanel.Controls.Add(this._cbBase);
            this.MainPanel.Controls.Add(this._btWobjSel);
            this.MainPanel.Controls.Add(this._cbAxis);
            this.MainPanel.Controls.Add(this._txtWobj);
            this.MainPanel.Controls.Add(this._lbWobj);
            this.MainPanel.Controls.Add(this._lbMirror);
            this.MainPanel.Controls.Add(this._lbAxis);
            this.MainPanel.Controls.Add(this._txtMirror);
            this.MainPanel.Controls.Add(this._btMirrorSel);

            // Main Menu
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            // Action and Cancel Buttons
            this.ActionItemEnabled = true;
            this.CancelItemEnabled = true;
        }

        /// <summary>
        /// Each label's text is looked up by resource key through the TpsResourceManager created in
        /// the constructor.
        /// </summary>
        private void InitializeText()
        {
            _lbWobj.Text = _tpsRM.GetString("VIEWRCO_TXT_MIRADV_WOBJ:");
            _lbMirror.Text = _tpsRM.GetString("VIEWRCO_TXT_MIRADV_MIRROR:");
            _lbAxis.Text = _tpsRM.GetString("VIEWRCO_TXT_MIRADV_AXIS:");
            _cbBase.Text = _tpsRM.GetString("VIEWRCO_TXT_MIRADV_BASEMIRROR");
            this.LabelDescription.Text = _tpsRM.GetString("VIEWRCO_TXT_MIRADV_DESC");
            this.LabelAction.Text = _tpsRM.GetString("VIEWRCO_TXT_MIRADV_ACTION");
        }

        /// <summary>
        /// Action is allowed either in base-frame mode or when both frames have a Url. For example,
        /// unchecked with only WObj chosen gives false; checking the box gives true whatever is
        /// selected.
        /// </summary>
        private void EnableOK()
        {
            try
            {
                this.ActionItem.Enabled = (_cbBase.Checked || (this.WObj.Url != null && this.MirrorFrame.Url != null));
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "EnableOK", exc);
            }
        }

        /// <summary>
        /// In base-frame mode, EnableOK ignores the frame selections, so all five selection inputs
        /// are disabled while the box is checked and enabled again when it is cleared.
        /// </summary>
        private void _cbBase_CheckStateChanged(object sender, System.EventArgs e)
        {
            try
            {
                // Enable or Disable
                bool enabled = !this._cbBase.Checked;
                _btMirrorSel.Enabled = enabled;
                _btWobjSel.Enabled = enabled;
                _txtWobj.Enabled = enabled;
                _txtMirror.Enabled = enabled;
                _cbAxis.Enabled = enabled;
                this.EnableOK();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "_cbBase_CheckStateChanged", exc);
            }
        }

        /// <summary>
        /// A new selector is built on every click. Caller records which button opened it, so
        /// objSel_Closed knows which property to fill; the Closed subscription is how the result
        /// comes back.
        /// </summary>
        private void _btSel_Click(object sender, System.EventArgs e)
        {
            try
            {
                TpsCtrlWobjSelector dialog = new TpsCtrlWobjSelector(this._rdBrowser, this._contextUrl);
                dialog.Caller = (DRAVEVIO.Robotics.Tps.Windows.Forms.Button)sender;
                dialog.Closed += new EventHandler(this.objSel_Closed);
                // The button that was clicked picks the title and description: the work object
                // texts for _btWobjSel, the mirror frame texts for any other sender.
                if (sender.Equals(this._btWobjSel))
                {
                    dialog.Text = _tpsRM.GetString("VIEWRCO_TXT_WOBJ_SELWOBJ");
                    dialog.Description = _tpsRM.GetString("VIEWRCO_TXT_WOBJ_DESCWOBJ");
                }
                else
                {
                    dialog.Text = _tpsRM.GetString("VIEWRCO_TXT_WOBJ_SELMIR");
                    dialog.Description = _tpsRM.GetString("VIEWRCO_TXT_WOBJ_DESCMIR");
                }
                // The selector's caption is prefixed with this dialog's caption and a hyphen.
                dialog.Text = this.Text + " - " + dialog.Text;
                dialog.ShowMe(this);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "_btSel_Click", exc);
            }
        }

        /// <summary>
        /// Runs when a selector opened by _btSel_Click closes. Only an OK result changes a
        /// selection; cancelling keeps the previous one.
        /// </summary>
        private void objSel_Closed(object sender, System.EventArgs e)
        {
            try
            {
                TpsCtrlWobjSelector dialog = (TpsCtrlWobjSelector)sender;
                if (dialog.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    // If OK was chosen with nothing selected, WobjSelected returns a new empty
                    // RapidDataInfo, which replaces the earlier selection.
                    if (dialog.Caller.Equals(this._btWobjSel))
                        this.WObj = dialog.WobjSelected;
                    else
                        this.MirrorFrame = dialog.WobjSelected;
                }
                // The selector was created for this single use, so it is disposed here after its
                // result has been read.
                dialog.Dispose();
                // Re-evaluated after every close, because the property setters do not update the
                // action item themselves.
                this.EnableOK();
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "objSel_Closed", exc);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // Sets the initial state of the action item before the base load logic runs.
            this.EnableOK();
            base.OnLoad(e);
        }


    }

    /// <summary>
    /// Single-selection list of the work objects available under a context URL. It fills itself on
    /// load and exposes the chosen item through WobjSelected.
    /// </summary>
    internal class TpsCtrlWobjSelector : GTPUMasterDialog_Input1
    {
        protected internal DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _lvItems;
        protected internal DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _ch1;
        protected internal DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _ch2;
        private DRAVEVIO.Robotics.Dcl.Rapid.RapidDataBrowser _rdBrowser;
        private string _contextUrl;
        /// <summary>
        /// Set by the opening dialog and read back in its Closed handler; the selector itself never
        /// reads it.
        /// </summary>
        internal DRAVEVIO.Robotics.Tps.Windows.Forms.Button Caller;
        private TpsResourceManager _tpsRM;


        public TpsCtrlWobjSelector(DRAVEVIO.Robotics.Dcl.Rapid.RapidDataBrowser rdBrowser, string contextUrl)
        {
            try
            {
                _tpsRM = new TpsResourceManager();
                InitializeComponent();
                this._rdBrowser = rdBrowser;
                this._contextUrl = contextUrl;
                LabelItem.Visible = LabelItemType.Visible = false;
                // The description label is made twice its designed height to fit the longer
                // description texts set by the opener.
                LabelDescription.Height = LabelDescription.Height * 2;
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlWobjSelector", exc);
            }
        }

        /// <summary>
        /// Write-only; the text goes straight into the base dialog's description label.
        /// </summary>
        public string Description
        {
            set { LabelDescription.Text = value; }
        }

        /// <summary>
        /// Returns the RapidDataInfo that OnLoad stored in the selected item's Tag. When nothing is
        /// selected, or reading fails, it returns a new empty RapidDataInfo instead of null.
        /// </summary>
        public RapidDataInfo WobjSelected
        {
            get
            {
                try
                {
                    if (this._lvItems.SelectedItem == null)
                        return new RapidDataInfo();
                    return (RapidDataInfo)_lvItems.SelectedItem.Tag;
                }
                catch (Exception exc)
                {
                    ExceptionHelp.GenerateException(this, "get_WobjSelected", exc);
                }
                return new RapidDataInfo();
            }
        }

        /// <summary>
        /// The list fills the panel and its two columns split the width evenly (640 / 2 = 320
        /// each). The action item starts disabled until an item is activated.
        /// </summary>
        private void InitializeComponent()
        {
            _lvItems = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
            _ch1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _ch2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();

            // _lvItems
            _lvItems.Location = new System.Drawing.Point(-1, -1);
            _lvItems.Size = new System.Drawing.Size(640, 224);
            _lvItems.Columns.Add(this._ch1);
            _lvItems.Columns.Add(this._ch2);
            _lvItems.ForeColor = System.Drawing.Color.Green;
            _lvItems.ShowNumberOfItems = true;
            _lvItems.ShowSelection = true;
            _lvItems.ItemActivate += new EventHandler(_lvItems_ItemActivate);
            _ch1.Width = _lvItems.Width / 2;
            _ch2.Width = _lvItems.Width / 2;

            // Add ListView to Panel
            this.MainPanel.Controls.Add(_lvItems);
            // Main Menu of dialog (at the bottom)
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            // Action and Cancel button
            this.ActionItemEnabled = true;
            this.CancelItemEnabled = true;
            this.ActionItem.Enabled = false;
        }

        private void InitializeText()
        {
            this.LabelAction.Text = _tpsRM.GetString("VIEWRCO_TXT_WOBJ_ACTION");
        }

        /// <summary>
        /// Activation enables the action item only when an item is actually selected.
        /// </summary>
        private void _lvItems_ItemActivate(object sender, System.EventArgs e)
        {
            this.ActionItem.Enabled = (_lvItems.SelectedItem != null);
        }

        protected override void OnLoad(EventArgs e)
        {
            try
            {
                // Each returned symbol becomes a row showing its name, with the full RapidDataInfo
                // kept in Tag for WobjSelected. A null collection leaves the list empty.
                RapidDataInfoCollection wobjCol = _rdBrowser.GetRapidData(_contextUrl, "wobjdata", false, true, SymbolSearchMethod.All);
                if (wobjCol != null)
                {
                    DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem item;
                    foreach (RapidDataInfo wobj in wobjCol)
                    {
                        item = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(wobj.Name);
                        item.Tag = wobj;
                        _lvItems.Items.Add(item);
                    }
                }
                // The action label text is set here during load, not in the constructor. If the
                // query throws, neither this nor base.OnLoad runs.
                InitializeText();
                base.OnLoad(e);
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                // Controller GeneralExceptions are rethrown through ExceptionHelp; any other
                // exception is reported through GenerateException.
                ExceptionHelp.ReThrowException(this, "OnLoad", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "OnLoad", exc);
            }
        }
    }

    /// <summary>
    /// Base for list dialogs tied to a ControllerServer. Subclasses implement FillList, and outside
    /// code listens to RefreshRequest to learn when the list may be out of date.
    /// </summary>
    internal abstract class TpsCtrlRapidListDialog : GTPUMasterDialog
    {
        internal System.Windows.Forms.Label _helpText;
        protected DRAVEVIO.Robotics.Tps.Windows.Forms.ListView _listView;
        protected DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _columnHeader1;
        protected DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _columnHeader2;
        protected DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader _columnHeader3;

        /// <summary>
        /// The server whose mastership and program events are subscribed; ChangeCtrlServer replaces
        /// it.
        /// </summary>
        protected ControllerServer _cServer;

        internal abstract void FillList();

        /// <summary>
        /// Raised by SendRefreshRequest; this class never refills the list itself.
        /// </summary>
        public event System.EventHandler RefreshRequest;

        public string HelpText
        {
            set { this._helpText.Text = value; }
            get { return this._helpText.Text; }
        }

        public TpsCtrlRapidListDialog(ControllerServer cServer)
        {
            try
            {
                _cServer = cServer;
                InitializeComponent();
                ABBinit();
                this.Name = "PrgEdMod";
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlRapidListDialog", exc);
            }
        }

        /// <summary>
        /// The IsDisposed check makes later calls do nothing. The list view and help label are
        /// disposed explicitly only on the disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (this._listView != null)
                            this._listView.Dispose();
                        if (this._helpText != null)
                            this._helpText.Dispose();
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "Dispose", exc);
            }
        }

        /// <summary>
        /// This hides the base ShowMe rather than overriding it, so a call through a base-typed
        /// reference skips the subscriptions. The finally block shows the dialog even if
        /// subscribing fails.
        /// </summary>
        public new void ShowMe(Control newParent)
        {
            try
            {
                this.SubscribeMastershipChange();
                this.SubscribeProgramChange();
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "ChangeCtrlServer", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ChangeCtrlServer", exc);
            }
            finally
            {
                base.ShowMe(newParent);
            }
        }

        /// <summary>
        /// Releases the handlers added in ShowMe. Failures are only handled, so base.OnClosed
        /// always runs.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                this.UnsubscribeProgramChange();
                this.UnsubscribeMastershipChange();
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "OnClosed", exc);
            }
            finally
            {
                base.OnClosed(e);
            }
        }
       
        /// <summary>
        /// The three columns of 206 each total 618, which fits in the 636-wide list view placed
        /// under the help text.
        /// </summary>
        private void InitializeComponent()
        {
            _helpText = new System.Windows.Forms.Label();
            _listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
            _columnHeader1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _columnHeader1.Width = 206;
            _columnHeader2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _columnHeader2.Width = 206;
            _columnHeader3 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            _columnHeader3.Width = 206;

            // _helpText
            _helpText.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;

            _helpText.BackColor = System.Drawing.SystemColors.Window;
            _helpText.Location = new System.Drawing.Point(10, 8);
            _helpText.Size = new System.Drawing.Size(636, 20);
            _helpText.Text = "";
            _helpText.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            // _listView
            _listView.Columns.Add(_columnHeader1);
            _listView.Columns.Add(_columnHeader2);
            _listView.Columns.Add(_columnHeader3);

            _listView.ShowSelection = true;
            _listView.ShowNumberOfItems = true;
            _listView.Location = new System.Drawing.Point(2, 30);
            _listView.Size = new System.Drawing.Size(636, 293);
            _listView.View = System.Windows.Forms.View.Details;
            _listView.Sorting = DRAVEVIO.Robotics.Tps.Windows.Forms.SortOrder.None;

            this.Icon = DRAVEVIO.Robotics.Tps.Resources.Resources.RapidIcon;
            this.Text = DRAVEVIO.Robotics.Tps.Resources.Resources.Manager.GetString("VIEWRCO_TXT_ABBMENU");
            // Action and cancel button
            this.ActionItemEnabled = true;
            this.CancelItemEnabled = true;
            this.Menu = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
            this.MainPanel.Controls.Add(this._helpText);
            this.MainPanel.Controls.Add(this._listView);
        }

        private void ABBinit()
        {
            this._listView.Name = "PrgEdListDlgLV";
        }

        /// <summary>
        /// Asks for a refresh only in Auto mode and only when a program is loaded or unloaded; any
        /// other change type or mode is ignored.
        /// </summary>
        protected void OnTaskProgramChanged(object sender, DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramArgs args)
        {
            try
            {
                if (this._cServer.Mode == OperatingModeType.Auto)
                {
                    if (args.Type == DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramChangeType.ProgramLoaded ||
                        args.Type == DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramChangeType.ProgramUnloaded)
                    {
                        this.SendRefreshRequest();
                    }
                }
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "OnTaskProgramChanged", exc);
            }
        }

        private void MastershipPrevilegesChanged(object sender, MastershipPrivilegesArgs mp)
        {
            try
            {
                // Any other RequestType value is ignored.
                if (!mp.RequestType) //Lost mastership
                    this.SendRefreshRequest();
            }
            catch (Exception exc)
            {
                ExceptionHelp.HandleException(this, "MastershipPrevilegesChanged", exc);
            }
        }
        
        private void SubscribeMastershipChange()
        {
            try
            {
                // Delegates built from the same target and method compare equal, so the matching
                // removal in UnsubscribeMastershipChange removes this handler.
                this._cServer.MastershipPrevilegesChanged += 
                    new MastershipPrivilegesHandler(MastershipPrevilegesChanged);
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "SubscribeMastershipChange", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SubscribeMastershipChange", exc);
            }
        }

        private void UnsubscribeMastershipChange()
        {
            try
            {
                this._cServer.MastershipPrevilegesChanged -= 
                    new MastershipPrivilegesHandler(MastershipPrevilegesChanged);
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "UnsubscribeMastershipChange", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "UnsubscribeMastershipChange", exc);
            }
        }

        /// <summary>
        /// Subscribe to program changed events.
        /// </summary>
        protected virtual void SubscribeProgramChange()
        {
            try
            {
                // Virtual, so a subclass can override how program events are watched; overriding
                // it together with UnsubscribeProgramChange keeps subscribe and unsubscribe
                // paired.
                this._cServer.TaskProgramChanged += new DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramChangeHandler(OnTaskProgramChanged);
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "SubscribeProgramChange", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SubscribeProgramChange", exc);
            }
        }

        /// <summary>
        /// Unsubscribe to program changed events.
        /// </summary>
        protected virtual void UnsubscribeProgramChange()
        {
            try
            {
                // Removes the handler added by SubscribeProgramChange, since an equal delegate
                // built from the same method matches it.
                this._cServer.TaskProgramChanged -= new DRAVEVIO.Robotics.Dcl.Rapid.Task.ProgramChangeHandler(OnTaskProgramChanged);
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "UnsubscribeProgramChange", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "UnsubscribeProgramChange", exc);
            }
        }

        protected void SendRefreshRequest()
        {
            try
            {
                // The null check covers the case where nobody listens; handlers run synchronously,
                // and their exceptions are caught below.
                if (this.RefreshRequest != null) this.RefreshRequest(this, EventArgs.Empty);
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "SendRefreshRequest", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "SendRefreshRequest", exc);
            }
        }


        /// <summary>
        /// Moves the subscriptions from the old server to the new one, so events from the old
        /// server stop reaching this dialog. The unsubscribe step is skipped when there was no
        /// previous server.
        /// </summary>
        public void ChangeCtrlServer(ControllerServer newCtrlServer)
        {
            try
            {
                if (_cServer != null)
                {
                    this.UnsubscribeProgramChange();
                    this.UnsubscribeMastershipChange();
                }

                _cServer = newCtrlServer;

                this.SubscribeMastershipChange();
                this.SubscribeProgramChange();
            }
            catch (DRAVEVIO.Robotics.GeneralException exc)
            {
                ExceptionHelp.ReThrowException(this, "ChangeCtrlServer", exc);
            }
            catch (Exception exc)
            {
                ExceptionHelp.GenerateException(this, "ChangeCtrlServer", exc);
            }
        }


    }
}
