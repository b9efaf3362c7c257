/*
 * A bordered panel that drives the active mechanical unit toward a named target while its button
 * is held, and stops it when the button is let go. The constructor stores the controller, target
 * and unit name, creates a jogging object and builds the child controls. It then shows the active
 * tool and work object, or a red warning if another unit is active, and refreshes that text
 * whenever the jogging object reports a unit change. Pressing the button saves the motion mode,
 * switches to Cartesian and starts the move. Releasing it stops the move and puts the saved mode
 * back, and the _motionModeStored flag links the two handlers.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public class TpsCtrlGoToPosPanel : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl
    {
        private DRAVEVIO.Robotics.Dcl.Controller _dclController;
        private DRAVEVIO.Robotics.Dcl.Jogging _dclJogging;
        /// <summary>
        /// Holds the motion mode saved on press, so the release handler can put it back.
        /// </summary>
        private DRAVEVIO.Robotics.Dcl.Motion.MotionModeType _storedMotionModeType;
        /// <summary>
        /// Set only when the press handler takes the matching-unit branch, and cleared by the
        /// release handler. This keeps a release from restoring a mode that was never saved.
        /// </summary>
        private bool _motionModeStored;

        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnClose;
        private DRAVEVIO.Robotics.Tps.Windows.Forms.Button _btnGoToPos;
        private Label _label1;
        private Label _label2;
        private Label _label3;
        private Label _lblToolInfo;

        private Pen _penSolidBorder;
        private Rectangle _borderRect;

        private string _targetValue = string.Empty;
        private string _targetName = string.Empty;
        private string _mechUnit = string.Empty;

        public TpsCtrlGoToPosPanel(DRAVEVIO.Robotics.Dcl.Controller controller, string targetName, string targetValue, string mechUnit)
        {
            try
            {
                _dclController = controller;
                // These fields are set before InitializeComponent runs, because it formats _label2
                // with _targetName.
                _targetName = targetName;
                _targetValue = targetValue;
                _mechUnit = mechUnit;
                
                // The jogging object is created before InitToolInfo, which reads its active unit,
                // tool and work object.
                _dclJogging = DRAVEVIO.Robotics.Dcl.Jogging.CreateDclJogging();
                
                InitializeComponent();
                
                InitToolInfo();
                
                _penSolidBorder = new Pen(System.Drawing.Color.Black);
                // An empty rectangle means the border is not computed yet; OnPaint fills it in on
                // the first paint.
                _borderRect = Rectangle.Empty;

                // Both events go to the same handler, which rebuilds the tool info text.
                _dclJogging.ActiveMechUnitChanged += new EventHandler(OnActiveMechUnitChanged);
                _dclJogging.ActiveMechUnitDataChanged += new DRAVEVIO.Robotics.Dcl.Motion.MechUnitDataEventHandler(OnActiveMechUnitChanged);
            }
            catch (DRAVEVIO.Robotics.GeneralException ge)
            {
                // A GeneralException is passed back through ReThrowException, while any other
                // exception goes through GenerateException.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "TpsCtrlGoToPosPanel", ge);
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlGoToPosPanel", ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The IsDisposed guard makes a second Dispose call do nothing.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_btnClose != null)
                            _btnClose.Dispose();
                        _btnClose = null;
                        
                        if (_btnGoToPos != null)
                            _btnGoToPos.Dispose();
                        _btnGoToPos = null;
                        
                        if (_label1 != null)
                            _label1.Dispose();
                        _label1 = null;
                        
                        if (_label2 != null)
                            _label2.Dispose();
                        _label2 = null;

                        if (_label3 != null)
                            _label3.Dispose();
                        _label3 = null;

                        if (_lblToolInfo != null)
                            _lblToolInfo.Dispose();
                        _lblToolInfo = null;

                        if (_penSolidBorder != null)
                            _penSolidBorder.Dispose();
                        _penSolidBorder = null;

                        if (_dclJogging != null)
                        {
                            // The handlers are removed before the jogging object is disposed, so
                            // no later event reaches this panel. A new delegate matches the one
                            // that was added, because delegates compare equal when their target
                            // and method are the same.
                            _dclJogging.ActiveMechUnitChanged -= new EventHandler(OnActiveMechUnitChanged);
                            _dclJogging.ActiveMechUnitDataChanged -= new DRAVEVIO.Robotics.Dcl.Motion.MechUnitDataEventHandler(OnActiveMechUnitChanged);
                            _dclJogging.Dispose();
                            _dclJogging = null;
                        }
                    }

                    base.Dispose(disposing);
                }
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                base.OnPaint(e);

                if (_borderRect == Rectangle.Empty)
                {
                    // The border is computed once from the first paint's client area. For a
                    // 280x293 client, the rectangle is (2, 0, 277, 292). DrawRectangle covers
                    // width+1 by height+1 pixels, so the right edge lands on x=279 and the bottom
                    // edge on y=292, the last pixels inside the client area. A later resize does
                    // not change it.
                    _borderRect = new Rectangle(ClientRectangle.Left + 2, ClientRectangle.Top,
                        ClientRectangle.Width - 3, ClientRectangle.Height - 1);
                }

                e.Graphics.DrawRectangle(_penSolidBorder, _borderRect.Left, _borderRect.Top, _borderRect.Width, _borderRect.Height);
            }
            catch (System.Exception ex)
            {
                // Paint errors use HandleException rather than being raised again.
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }

        /// <summary>
        /// Subscribers attach straight to the close button's Click, so the sender they receive is
        /// the button, not this panel.
        /// </summary>
        public event EventHandler CloseButtonClicked
        {
            add { _btnClose.Click += value; }
            remove { _btnClose.Click -= value; }
        }

        /// <summary>
        /// Lays out a 280x293 panel with a 20 px margin and labels 240 px wide. The close button
        /// sits at (220, 10). The three labels start at y=80, 130 and 180, and the go button sits
        /// at (20, 235), 250 px wide. The go button handles MouseDown and MouseUp rather than
        /// Click, so the move lasts only while the button is held.
        /// </summary>
        void InitializeComponent()
        {
            try
            {
                _btnClose = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
                _btnGoToPos = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
                _label1 = new Label();
                _label2 = new Label();
                _label3 = new Label();
                _lblToolInfo = new Label();

                Location = new Point(360, 54);
                Size = new Size(280, 293);
                BackColor = System.Drawing.Color.LightGray;

                int common = 20;
                int labelWidth = Width - (2 * common);

                _btnClose.Size = new Size(50, 45);
                _btnClose.Location = new Point(Width - _btnClose.Width - 10, 10);
                _btnClose.BackgroundImage = DRAVEVIO.Robotics.Tps.Resources.Manager.GetImage("TpsCloseButton.png");
                _btnClose.Enabled = true;
                
                _lblToolInfo.Size = new Size(_btnClose.Left - common - 10, 27);
                _lblToolInfo.Location = new Point(common, 28);                
                _lblToolInfo.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font8;

                _label1.Size = new Size(labelWidth, 40);
                _label1.Location = new Point(common, _btnClose.Bottom + 25);
                _label1.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12;
                _label1.Text = DRAVEVIO.Robotics.Tps.Resources.Manager.GetString("VIEWRCO_TXT_GOTOLABEL1");
                
                _label2.Size = new Size(labelWidth, 40);
                _label2.Location = new Point(common, _label1.Bottom + 10);
                _label2.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12;
                _label2.Text = String.Format(DRAVEVIO.Robotics.Tps.Resources.Manager.GetString("VIEWRCO_TXT_GOTOLABEL2"), _targetName);
                
                _label3.Size = new Size(labelWidth, 40);
                _label3.Location = new Point(common, _label2.Bottom + 10);
                _label3.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font12;
                _label3.Text = DRAVEVIO.Robotics.Tps.Resources.Manager.GetString("VIEWRCO_TXT_GOTOLABEL3");

                _btnGoToPos.Size = new Size(labelWidth + 10, 48);
                _btnGoToPos.Location = new Point(common, Height - _btnGoToPos.Height - 10);
                _btnGoToPos.Text = DRAVEVIO.Robotics.Tps.Resources.Manager.GetString("VIEWRCO_TXT_GOTOBTN");
                _btnGoToPos.MouseDown += new MouseEventHandler(OnGoToPos_MouseDown);
                _btnGoToPos.MouseUp += new MouseEventHandler(OnGoToPos_MouseUp);

                Controls.Add(_btnClose);
                Controls.Add(_btnGoToPos);
                Controls.Add(_label1);
                Controls.Add(_label2);
                Controls.Add(_label3);
                Controls.Add(_lblToolInfo);
            }
            catch (DRAVEVIO.Robotics.GeneralException ge)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "InitializeComponent", ge);
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "InitializeComponent", ex);
            }
        }
        
        /// <summary>
        /// Called from the constructor and again on each unit change event.
        /// </summary>
        void InitToolInfo()
        {
            try
            {
                // Compares the configured unit name with the active unit's name using ordinary
                // case-sensitive string equality.
                if (_mechUnit == _dclJogging.ActiveMechUnit.Name)
                {
                    _lblToolInfo.ForeColor = System.Drawing.Color.Black;
                    // Puts the tool on the first line and the work object on the second.
                    _lblToolInfo.Text = String.Format("{0}\n{1}", _dclJogging.ActiveTool, _dclJogging.ActiveWorkObject);
                }
                else
                {
                    _lblToolInfo.ForeColor = System.Drawing.Color.Red;
                    _lblToolInfo.Text = String.Format(DRAVEVIO.Robotics.Tps.Resources.Manager.GetString("VIEWRCO_TXT_GOTOACTMECHWARN"), _mechUnit);
                }
            }
            catch (DRAVEVIO.Robotics.GeneralException ge)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this, "InitToolInfo", ge);
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "InitToolInfo", ex);
            }
        }

        void OnGoToPos_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                if (_mechUnit == _dclJogging.ActiveMechUnit.Name)
                {
                    // Mastership of the RAPID workspace is requested before the motion mode is
                    // changed or the move is started.
                    _dclController.RequestMaster(MastershipResource.RapidWorkspace);

                    _storedMotionModeType = _dclJogging.ActiveMotionMode;
                    // The flag is set before the mode change and the start call. If either of
                    // those throws, the release handler still stops the move and restores the
                    // saved mode.
                    _motionModeStored = true;
                    _dclJogging.ActiveMotionMode = MotionModeType.Cartesian;

                    _dclJogging.StartGoToPosition(_targetValue);
                    
                }
                else
                {
                    // In the wrong-unit branch the flag stays false, so the matching MouseUp
                    // returns at once.
                    GTPUMessageBox.Show(this.Parent, null, 
                        String.Format(DRAVEVIO.Robotics.Tps.Resources.Manager.GetString("VIEWRCO_TXT_GOTOWRONGMECH"), _mechUnit),
                        DRAVEVIO.Robotics.Tps.Resources.Manager.GetString("VIEWRCO_TXT_GOTOWRONGMECHCAPT"),
                        System.Windows.Forms.MessageBoxIcon.Hand,
                        System.Windows.Forms.MessageBoxButtons.OK);
                }
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnGoToPos_MouseDown", ex);
            }
        }

        /// <summary>
        /// Ends a hold started in OnGoToPos_MouseDown. Stop runs first so no motion is left
        /// running. Mastership is then force-released and taken again so the motion mode can be
        /// restored, and the finally block gives it back. Nothing is done if MouseDown took the
        /// wrong-unit branch and stored nothing.
        /// </summary>
        void OnGoToPos_MouseUp(object sender, MouseEventArgs e)
        {
            // Set only after RequestMaster succeeds, so the finally block releases only mastership
            // this method actually took.
            bool masterHeld = false;

            try
            {
                if (!_motionModeStored)
                    return;
                // Cleared before the stop call, so a later MouseUp does nothing even if the steps
                // below throw.
                _motionModeStored = false;

                _dclJogging.StopGoToPosition();                
                // Waits 10 ms on the UI thread between the stop call and the forced release.
                System.Threading.Thread.Sleep(10);
                // force master release
                _dclController.ReleaseMaster(MastershipResource.RapidWorkspace, true);
                _dclController.RequestMaster(MastershipResource.RapidWorkspace);
                masterHeld = true;

                _dclJogging.ActiveMotionMode = _storedMotionModeType;
                                
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnGoToPos_MouseUp", ex);
            }
            finally
            {
                if (masterHeld)
                {
                    // Uses the non-forced release, giving back the mastership taken just above.
                    _dclController.ReleaseMaster(MastershipResource.RapidWorkspace);
                }
            }
        }
        
        /// <summary>
        /// Takes (object, EventArgs), so it can serve both the unit-changed and the
        /// unit-data-changed subscriptions.
        /// </summary>
        private void OnActiveMechUnitChanged(object sender, EventArgs e)
        {
            try
            {
                InitToolInfo();
            }
            catch (System.Exception ex)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnActiveMechUnitChanged", ex);
            }
        }
    }
}
