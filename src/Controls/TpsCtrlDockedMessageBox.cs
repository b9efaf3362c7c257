using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using Button = System.Windows.Forms.Button;
using Label = System.Windows.Forms.Label;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Message panel that fills the right half of its parent, with a black border and a single
    /// close button.
    /// </summary>
    internal class TpsCtrlDockedMessageBox : TpsControl
    {

        //  Private member variables
        private Pen _penSolidBorder = null;
        private Button _buttonOK = null;
        private Label _labelMessage = null;

        private Rectangle _borderRect;

        ///	<summary>
        ///	Constructor
        ///	</summary>
        public TpsCtrlDockedMessageBox()
        {
            try
            {
                // Set-up initial values
                InitializeComponent();
                // The pen is owned by this control and disposed with it.
                _penSolidBorder = new Pen(Color.Black);
                _borderRect = Rectangle.Empty;

                //Set name to prevent error message
                Name = "PrgEdDocMsgBox";
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlDockedMessageBox", ex);
            }

        }

        ///	<summary>
        ///	Clean up any resources being used.
        ///	</summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // Base disposal runs after the child controls have been disposed, and the guard
                // stops it from running twice.
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (_penSolidBorder != null)
                        {
                            _penSolidBorder.Dispose();
                        }
                        _penSolidBorder = null;
                        if (_buttonOK != null)
                        {
                            _buttonOK.Dispose();
                        }
                        _buttonOK = null;
                        if (_labelMessage != null)
                        {
                            _labelMessage.Dispose();
                        }
                        _labelMessage = null;
                    }
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }


    ///	<summary>
    ///	Draws this control in position
    ///	</summary>
    ///	<param name="parent">Parent control</param>
    public void ShowMe(Control parent)
    {
            try
            {
                // The panel is placed in the right half of the parent, starting 56 pixels down and
                // ending 42 pixels above the bottom. For example, a 640×390 parent gives a panel
                // at (319, 56) of size 316×292.
                int h = parent.Height - 98;
                int w = parent.Width / 2 - 4;
                int x = parent.Width / 2 - 1;
                int y = 56;

                Location = new Point(x, y);
                Size = new Size(w, h);
                // The button is centred horizontally only after the size is set, so its position
                // depends on the final width.
                _buttonOK.Left = (Width - _buttonOK.Width) / 2;

                // Adding the panel to the parent and bringing it to the front places it above the
                // controls already there.
                parent.Controls.Add(this);
                BringToFront();
                Show();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ShowMe", ex);
            }
    }

    ///	<summary>
    ///	Closes this control the same way as the user
    ///	presses the OK button.
    ///	</summary>
    public void Close()
    {
            try
            {
                // The panel is hidden but not removed or disposed; whoever handles Closing is
                // responsible for that.
                Hide();
                OnClosing();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Close", ex);
            }
    }


        //************************************************

        //  Event Declarations

        ///	<summary>
        ///	Event for closing the control
        ///	</summary>
        public event EventHandler Closing = null;

        //************************************************

        #region Properties

        //  Public properties

        ///	<summary>
        ///	Message shown in this control
        ///	</summary>
        public override string Text
        {
            get
            {
                // Text is kept in the message label, so reading or setting it before
                // InitializeComponent has run would fail.
                return _labelMessage.Text;
            }
            set
            {
                _labelMessage.Text = value;
            }
        }

        ///	<summary>
        ///	Text shown in button for closing this control
        ///	</summary>
        public string ButtonText
        {
            get
            {
                string text = string.Empty;

                try
                {
                    text = _buttonOK.Text;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_ButtonText", ex);
                }

                return text;
            }
            set
            {
                try
                {
                    _buttonOK.Text = value;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "set_ButtonText", ex);
                }
            }
        }

        #endregion

        //  Protected function overloads

        ///	<summary>
        ///	Paints the border rectangle of this control.
        ///	</summary>
        ///	<param name="e">Paint event data</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // Reset background for any part not covered by presentable sections
                base.OnPaint(e);

                // Draw border rectangle
                if (_borderRect == Rectangle.Empty)
                {
                    // Width and height are reduced by 1 so that DrawRectangle's right and bottom
                    // edges fall inside the client area.
                    _borderRect = new Rectangle(ClientRectangle.Left, ClientRectangle.Top,
                        ClientRectangle.Width - 1, ClientRectangle.Height - 1);
                }
                e.Graphics.DrawRectangle(_penSolidBorder, _borderRect.Left, _borderRect.Top, _borderRect.Width, _borderRect.Height);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnPaint", ex);
            }
        }

        //  Protected function overloads
        ///	<summary>
        ///	Raise closing event
        /// </summary>
        protected virtual void OnClosing()
        {
            try
            {
                // Raise the closing event
                if (Closing != null)
                {
                    Closing(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "OnClosing", ex);
            }
        }

        #region Private Functions

        ///	<summary>
        ///	Setup Controll
        /// </summary>
        private void InitializeComponent()
        {
            //  Set up form
            _buttonOK = new Button();
            _labelMessage = new Label();

            //Setup buttonOK
            _buttonOK.BackColor = System.Drawing.SystemColors.Control;
            _buttonOK.Location = new Point (208, 240);
            _buttonOK.Size = new Size (100, 40);
            _buttonOK.Text = Resources.Manager.GetString("VIEWRCO_TXT_DOCKMSGBOXCLOSE");
            _buttonOK.Click += new EventHandler(ButtonOK_Click);

            //Setup label with message
            _labelMessage.Location = new Point(16, 40);
            _labelMessage.Size = new Size(288, 188);
            _labelMessage.Font = TpsFont.Font10b;
            _labelMessage.Text = "";

            //Setup control
            BackColor = SystemColors.Window;
            Controls.Add(_buttonOK);
            Controls.Add(_labelMessage);
            Size = new Size (320, 240);
        }

        ///	<summary>
        ///	Calls Close function when OK button is pressed
        ///	</summary>
        ///	<param name="Sender">Not used</param>
        ///	<param name="EventArgs">Not used</param>
        private void ButtonOK_Click(object Sender, EventArgs EventArgs)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ButtonOK_Click", ex);
            }
        }

        #endregion

    }
}
