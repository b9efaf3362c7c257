/*
 * A progress dialog shown as a panel inside a parent control rather than as a separate form.
 * ShowMe adds it to a parent and centres it, and it is taken off the parent by whichever comes
 * first: the Cancel button or OperationFinished. The _operationCanceled flag, read and set under a
 * lock, lets only that first path remove it, and cancelling also raises OperationCanceled.
 * OperationFinished and DisposeDialog run their work through Invoke, so they can be called from a
 * worker thread. OnPaint draws a 25-pixel caption bar with an optional icon and the caption text,
 * while _pnlMain below it holds the message label and the Cancel button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Resources;
using System.Drawing.Imaging;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Groups a button caption with its PickListInstruction and the handler for its clicks; it has
    /// no behaviour of its own.
    /// </summary>
    internal class ButtonInfo
    {
        public string ButtonCaption;

        public PickListInstruction InstructionData;

        public EventHandler ClickEventHandler;
    }

    public class TpsCtrlProgressDialog : TpsControl
    {
        #region Public events...

        /// <summary>
        /// Raised only from the Cancel button, and only when the operation was not already finished
        /// or cancelled; OperationFinished never raises it.
        /// </summary>
        public event EventHandler OperationCanceled;

        #endregion

        #region Protected private data...

        Panel _pnlMain;
        Label _lbText;
        DRAVEVIO.Robotics.Tps.Windows.Forms.Button _buttonCancel;

        /// <summary>
        /// When _icon is set, OnPaint draws it at the left of the caption bar; while it is null the
        /// caption text starts at x 4.
        /// </summary>
        Image _icon;
        Image _messageIcon;

        private BorderStyle _controlBorderStyle;

        //The Color to use for the caption...
        private Color FormCaptionColor = DRAVEVIO_BG_Head_B;

        private Font _font;

        /// <summary>
        /// A white colour key, so white pixels of the icon are left transparent when OnPaint draws
        /// it.
        /// </summary>
        private ImageAttributes _imageAttributes;

        private Brush _brushForeColor;
        private Brush _brushBlack;
        private Brush _brushActCaptionTxt;
        private Pen _pen;

        private DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager tpsRM;

        /// <summary>
        /// Built once in the constructor so that Invoke can run OperationFinishedUpdate and
        /// DisposeMe on the control's UI thread.
        /// </summary>
        private EventHandler _operationFinishedUpdate;
        private EventHandler _disposeMe;

        /// <summary>
        /// A one-shot flag shared by the Cancel click and OperationFinished: the first caller sets
        /// it and removes the dialog, and later callers find it set and do nothing. No shown code
        /// clears it again.
        /// </summary>
        private bool _operationCanceled;
        /// <summary>
        /// Set by ShowMe and cleared by OperationFinished or a cancel; callers read it through
        /// IsShowing.
        /// </summary>
        private bool _isShowing;

        #endregion

        #region Constructors and Destructor...

        public TpsCtrlProgressDialog()
        {
            // Any failure disposes the partly built control and then reports the error through
            // ExceptionHelp.GenerateException.
            try
            {
                //This call is required by the Windows.Forms Designer.
                InitializeComponent();

                _font = TpsFont.CaptionFont;

                _brushForeColor = new SolidBrush(this.ForeColor);
                _pen = new Pen(SystemColors.WindowFrame);

                // This must come after InitializeComponent, because the setter sizes _pnlMain
                // through ControlBorderStyle and so needs the panel to exist.
                this.FormAppearance = true;

                _lbText.Font = TpsFont.Font14;

                // Icon and Text Initializations
                tpsRM = new TpsResourceManager();
                // The MessageIcon setter also creates the white-keyed _imageAttributes if none
                // exists yet.
                this.MessageIcon = this.tpsRM.GetImage("tpu-information32.png");


                _operationFinishedUpdate = new EventHandler(OperationFinishedUpdate);
                _disposeMe = new EventHandler(DisposeMe);

                this.Name = "PrgEdProgressDlg";

                _isShowing = false;

                // Hidden by default; a caller that allows cancelling sets ShowCancelButton to
                // true.
                this.ShowCancelButton = false;
            }

            catch (Exception xc)
            {
                this.Dispose();
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "TpsCtrlProgressDialog", xc);
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Keeps a second Dispose call from releasing the pen and brushes again or
                // repeating the base disposal.
                if (!this.IsDisposed)
                {
                    if (disposing)
                    {
                        if (_pen != null)
                        {
                            _pen.Dispose();
                        }
                        _pen = null;

                        if (_brushForeColor != null)
                        {
                            _brushForeColor.Dispose();
                        }
                        _brushForeColor = null;

                        if (_brushActCaptionTxt != null)
                        {
                            _brushBlack.Dispose();
                        }

                        if (_brushActCaptionTxt != null)
                        {
                            _brushActCaptionTxt.Dispose();
                        }

                        if (_imageAttributes != null)
                        {
                            _imageAttributes = null;
                        }
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Dispose", xc);
            }
        }

        #region Event Handlers...

        private void _buttonCancel_Click(object sender, System.EventArgs e)
        {
            try
            {
                bool already;
                // Uses the same lock as OperationFinished, so if a click and a finish race,
                // exactly one of them sees false and does the removal.
                lock (this)
                {
                    already = _operationCanceled;
                    _operationCanceled = true;
                }

                if (!already)
                {
                    // A button click already runs on the UI thread, so the removal is called
                    // directly rather than through Invoke. The dialog leaves its parent before any
                    // OperationCanceled handler runs.
                    _operationFinishedUpdate(null, null);
                    OnOperationCanceled();
                }
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "_buttonCancel_Click", xc);
            }
        }

        /// <summary>
        /// Can be called from any thread, because Invoke runs DisposeMe on the thread that owns the
        /// control's handle.
        /// </summary>
        public void DisposeDialog()
        {
            try
            {
                this.Invoke(_disposeMe, new object[] { this, EventArgs.Empty });
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "DisposeMe", xc);
            }
        }

        private void DisposeMe(object sender, EventArgs ea)
        {
            try
            {
                this.Dispose();
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "DisposeMe", xc);
            }
        }

        /// <summary>
        /// Only takes the dialog off its parent and does not dispose it; releasing its resources is
        /// left to DisposeDialog.
        /// </summary>
        private void OperationFinishedUpdate(object sender, EventArgs e)
        {
            try
            {
                if (this.Parent != null)
                {
                    this.Parent.Controls.Remove(this);
                }
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "OperationFinishedUpdate", xc);
            }
        }

        #endregion

        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                // iWidth is the x position where the caption text starts: it stays 2 without an
                // icon and becomes 26 once the 24-pixel icon slot is used.
                int iWidth = 2;
                System.Drawing.Rectangle rect = new System.Drawing.Rectangle(iWidth, 1, 24, 24);

                if (_icon != null)
                {
                    if (_icon.Height < rect.Height)
                    {
                        rect.Y = (rect.Width - _icon.Width) / 2;
                    }

                    pe.Graphics.DrawImage(_icon, rect, 0, 0, _icon.Width, _icon.Height, GraphicsUnit.Pixel, _imageAttributes);
                    iWidth += rect.Width;
                }

                // The text is centered between the right hand side of the icon and the 
                // left hand side of the bounds
                rect = new System.Drawing.Rectangle(iWidth + 2, ClientRectangle.Y, this.ClientRectangle.Width - rect.Width, 25);

                // We only render the string if there is some text to display...
                if (this.Text.Length > 0)
                {
                    // For example, text measuring 19 pixels high in the 25-pixel bar gives Y = (25
                    // - 19) / 2 = 3.
                    SizeF size = pe.Graphics.MeasureString(this.Text, _font);
                    // Centres the caption text vertically in the caption bar height.
                    rect.Y = (rect.Height - (int)size.Height) / 2;

                    Brush brush = _brushForeColor;
                    if (this.BackColor == this.FormCaptionColor)
                    {
                        // In TecViz Classic, the form caption active text color and the black is exactly the same
                        // but for some reason, the black seems a little "thicker". So to compensate for this
                        // we use the Black form caption text color but move it -1 pix in the y axes...

                        if (_brushBlack == null)
                        {
                            _brushBlack = new SolidBrush(System.Drawing.Color.Black);
                        }

                        if (_brushActCaptionTxt == null)
                        {
                            _brushActCaptionTxt = new SolidBrush(System.Drawing.SystemColors.ActiveCaptionText);
                        }

                        // The black copy is drawn first, 2 pixels right and 3 down from the
                        // adjusted rectangle. The ActiveCaptionText copy is then drawn at the
                        // rectangle itself, on top of it.
                        rect.Y -= 1;
                        pe.Graphics.DrawString(this.Text, _font, _brushBlack, rect.X + 2, rect.Y + 3);

                        brush = _brushActCaptionTxt;
                    }

                    pe.Graphics.DrawString(this.Text, _font, brush, rect.X, rect.Y);
                }

                // The separator between the 25-pixel caption bar and _pnlMain, which starts at y
                // 26.
                pe.Graphics.DrawLine(_pen, 0, 25, this.Width, 25);

                if (_controlBorderStyle != BorderStyle.None)
                {
                    // With a border the panel is 2 pixels narrower than the control (470 inside
                    // 472). Any other width means the control was resized, and assigning the
                    // property runs the setter's layout again.
                    if (this.Width != _pnlMain.Width + 2)
                    {
                        this.ControlBorderStyle = this.ControlBorderStyle; //This sets the size re-reads all values and ajusts appropriatly
                        //to the new control dimension
                    }

                    // Drawn after the layout check, so the border follows the current client size.
                    pe.Graphics.DrawRectangle(_pen, 0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
                }

                base.OnPaint(pe);
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.HandleException(this, "OnPaint", xc);
            }
        }

        private void InitializeComponent()
        {
            this._pnlMain = new System.Windows.Forms.Panel();
            this._lbText = new System.Windows.Forms.Label();
            this._buttonCancel = new DRAVEVIO.Robotics.Tps.Windows.Forms.Button();
            // 
            // label 
            // 
            this._lbText.Location = new System.Drawing.Point(88, 10);
            this._lbText.Size = new System.Drawing.Size(376, 200);

            // 
            // _buttonCancel
            // 
            this._buttonCancel.Location = new System.Drawing.Point(186, 230);
            this._buttonCancel.Size = new System.Drawing.Size(100, 40);
            this._buttonCancel.Font = TpsFont.Font12b;
            this._buttonCancel.Text = Resources.Manager.GetString("COMMON_TXT_CANCEL");
            this._buttonCancel.Click += new System.EventHandler(this._buttonCancel_Click);
            // 
            // _pnlMain
            // 
            this._pnlMain.Controls.Add(this._buttonCancel);
            this._pnlMain.Controls.Add(this._lbText);

            _pnlMain.BackColor = System.Drawing.Color.White;
            _pnlMain.Location = new System.Drawing.Point(0, 26);
            _pnlMain.Size = new System.Drawing.Size(640, 364);
            // 
            // this
            // 
            this.Location = new System.Drawing.Point(100, 100);
            this.Size = new System.Drawing.Size(472, 333);
            this.Controls.Add(this._pnlMain);

        }

        public bool ShowCancelButton
        {
            get { return _buttonCancel.Visible; }
            set { _buttonCancel.Visible = value; }
        }

        /// <summary>
        /// Reports the flag kept by ShowMe, OperationFinished and OnOperationCanceled, not whether
        /// the control is actually parented or visible.
        /// </summary>
        public bool IsShowing  // v1.0.2 - 10/10
        {
            get { return _isShowing; }
        }

        /// <summary>
        /// The parent must be non-null. Centring example: a parent 640 wide with the dialog 472
        /// wide gives X = (640 - 472) / 2 = 84.
        /// </summary>
        public void ShowMe(Control parent)
        {
            try
            {
                parent.Controls.Add(this);
                this.Location = new Point((parent.Width - this.Width) / 2,
                                            (parent.Height - this.Height) / 2);
                this.BringToFront();
                // Refresh paints at once instead of waiting for the message loop, so the dialog
                // appears before the caller goes on.
                this.Refresh();
                _isShowing = true;  // v1.0.2 - 08/10
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "ShowMe", xc);
            }
        }

        /// <summary>
        /// Callable from a worker thread: Invoke blocks until the UI thread has done the removal.
        /// If the user already cancelled, nothing is removed, but IsShowing is still cleared.
        /// </summary>
        public void OperationFinished()
        {
            try
            {
                bool already;
                lock (this)
                {
                    already = _operationCanceled;
                    _operationCanceled = true;
                }

                if (!already)
                {
                    this.Invoke(_operationFinishedUpdate, new object[] { this, EventArgs.Empty });
                }
                _isShowing = false; // v1.0.2 - 08/10
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "OperationFinished", xc);
            }
        }

        protected virtual void OnOperationCanceled()
        {
            try
            {
                if (OperationCanceled != null)
                {
                    // Handlers run after the click handler has already taken the dialog off its
                    // parent.
                    OperationCanceled(this, EventArgs.Empty);
                }
                _isShowing = false; // v1.0.2 - 08/10
            }
            catch (Exception xc)
            {
                DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "OnOperationCanceled", xc);
            }
        }

        #region Propertes...

        /// <summary>
        /// Fits _pnlMain below the caption bar and its line. Example for 472 x 333: with a border,
        /// Left is 1, width 472 - 2 = 470 and height 333 - 26 - 1 = 306; with no border, Left is 0,
        /// width 474 and height 308.
        /// </summary>
        private BorderStyle ControlBorderStyle
        {
            get
            {
                return _controlBorderStyle;
            }

            set
            {
                try
                {
                    _controlBorderStyle = value;
                    int size = 1;

                    //Here we scale the panel containing the controls to fit the inside of the border
                    // ---------------- This can be changed after design
                    _pnlMain.Width = this.Width;
                    _pnlMain.Height = this.Height - 25 - 1;

                    if (_controlBorderStyle != BorderStyle.None)
                    {
                        _pnlMain.Left = 1;
                        size = 1;
                    }
                    else
                    {
                        _pnlMain.Left = 0;
                        size = -1; //We try to compensate if the border style is changed after 
                        //this.Width has been assigned a value
                    }

                    _pnlMain.Width -= (size * 2);
                    _pnlMain.Height -= size;

                }
                catch (Exception xc)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "ControlBorderStyle", xc);
                }
            }
        }

        /// <summary>
        /// The getter compares colours, so it is true only while BackColor still equals the caption
        /// colour. Setting true also gives a single border; setting false gives a white background
        /// and no border.
        /// </summary>
        private bool FormAppearance
        {
            get
            {
                return this.BackColor == this.FormCaptionColor;
            }

            set
            {
                if (value)
                {
                    this.BackColor = this.FormCaptionColor;
                    this.ControlBorderStyle = BorderStyle.FixedSingle;
                }
                else
                {
                    this.BackColor = System.Drawing.Color.White;
                    this.ControlBorderStyle = BorderStyle.None;
                }

            }
        }

        private Image Icon
        {
            get
            {
                return _icon;
            }

            // Each non-null value replaces _imageAttributes with a new white-keyed instance;
            // assigning null keeps the old one.
            set
            {
                try
                {
                    _icon = value;
                    if (_icon != null)
                    {
                        _imageAttributes = new ImageAttributes();
                        _imageAttributes.SetColorKey(System.Drawing.Color.White, System.Drawing.Color.White);
                    }
                }

                catch (Exception xc)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "Icon", xc);
                }
            }
        }

        private Image MessageIcon
        {
            get
            {
                return _messageIcon;
            }

            set
            {
                try
                {
                    _messageIcon = value;
                    // Unlike Icon, this reuses an existing _imageAttributes and creates one only
                    // when none exists.
                    if (_imageAttributes == null)
                    {
                        _imageAttributes = new ImageAttributes();
                        _imageAttributes.SetColorKey(System.Drawing.Color.White, System.Drawing.Color.White);
                    }
                }
                catch (Exception xc)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "set_MessageIcon", xc);
                }
            }
        }

        public string Caption
        {
            get
            {
                try
                {
                    return this.Text;
                }
                catch (Exception xc)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "get_Caption", xc);
                    // Since we didnt throw a new exception, we have to return somethging...
                    return string.Empty;
                }
            }

            set
            {
                try
                {
                    // Text is the string OnPaint draws in the caption bar.
                    this.Text = value;

                    // make sure we schedule a repaint...
                    this.Invalidate();
                }
                catch (Exception xc)
                {
                    DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this, "set_Caption", xc);
                }
            }
        }

        /// <summary>
        /// Reads and writes the label inside _pnlMain directly; unlike Caption, it has no exception
        /// handling.
        /// </summary>
        public string MessageText
        {
            get { return this._lbText.Text; }
            set { this._lbText.Text = value; }
        }

        #endregion
    }

}
