/*
 * Shows a paged, two-column grid of picklist buttons grouped by category, with a drop-down
 * category list and Previous/Next buttons for paging. Each category name maps in _categoryTable to
 * a list of ButtonInfo entries. A category's instructions are fetched from the controller task
 * when it is shown while it still has no entries. The panel holds a small pool of PicklistButton
 * controls that UpdateButtons rebinds to the entries of the current page, moving captions, tags
 * and click handlers rather than creating new controls. UpdateAll runs the category, loading,
 * paging-button and button steps in that order, and instruction button clicks reach the ItemClick
 * event with the button as sender.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using ColumnHeader = DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Holds the geometry fields, the category table and the page counter. State changes go through
    /// UpdateAll or the paging handlers, and both paths end in UpdateButtons.
    /// </summary>
    public class TpsCtrlPicklist : TpsControl, IDisposable
    {
        #region Events
        /// <summary>
        /// Raised from OnItemClick with the clicked button as sender and empty arguments. At that
        /// point the button's Tag holds the ButtonInfo bound by UpdateButtons, including
        /// InstructionData for instruction buttons.
        /// </summary>
        public event System.EventHandler ItemClick;
        #endregion


        #region Sort class
        /// <summary>
        /// Orders instructions by Name without regard to case, using CaseInsensitiveComparer with
        /// the current culture; LoadPickList passes it to PickList.Sort.
        /// </summary>
        private class PickListSortClass : System.Collections.IComparer, System.Collections.Generic.IComparer<PickListInstruction>
        {
            int System.Collections.IComparer.Compare(object x, object y)
            {
                PickListInstruction left = x as PickListInstruction;
                PickListInstruction right = y as PickListInstruction;
                // Compares letters only, so "moveL" and "MoveJ" are ordered by their fifth letter,
                // and MoveJ comes first because 'j' precedes 'l'.
                return (new System.Collections.CaseInsensitiveComparer()).Compare(left.Name, right.Name);
            }

            #region IComparer<PickListInstruction> Members

            int System.Collections.Generic.IComparer<PickListInstruction>.Compare(PickListInstruction x, PickListInstruction y)
            {
                return (new System.Collections.CaseInsensitiveComparer()).Compare(x.Name, y.Name);
            }

            #endregion
        }
        #endregion


        #region Private class ButtonInfoList
        /// <summary>
        /// The per-category list of ButtonInfo entries, in the order they were added; it is the
        /// value stored in _categoryTable and cast back in GetButtonsInfo.
        /// </summary>
        class ButtonInfoList : System.Collections.ArrayList
        {
        }
        #endregion

        //private variables
        int _panelOffset = 1;
        /// <summary>
        /// One button cell is 130 by 30, with 2 pixels between rows and 5 between columns. Rows
        /// therefore repeat every 32 pixels, and the second column starts 135 pixels after the
        /// first; the offsets shift the grid 5 right and 3 down inside the panel.
        /// </summary>
        int _buttonHeight = 30;
        int _buttonWidth = 130;
        int _buttonHeightPadding = 2;
        int _buttonWidthPadding = 5;
        int _buttonVerticalOffset = 3;
        int _buttonHorizontalOffset = 5;

        //content control
        ListView _lvCategories;
        /// <summary>
        /// Holds the single toggle item _miCategories, whose caption shows the active category. The
        /// bar's visibility decides the panel top and where the paging buttons sit.
        /// </summary>
        CommandBar _cmdBarCategories;
        DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem _miCategories;
        /// <summary>
        /// Holds the PicklistButton pool; its height after LayoutPanel decides how many buttons fit
        /// on one page.
        /// </summary>
        Panel _buttonPanel;
        DRAVEVIO.Robotics.Tps.Windows.Forms.Button _buttonNext;
        DRAVEVIO.Robotics.Tps.Windows.Forms.Button _buttonPrevious;

        //other
        System.Collections.Hashtable _categoryTable;
        /// <summary>
        /// Key into _categoryTable for the category being shown; the empty string is also the key
        /// used by the AddButton overload that takes no category.
        /// </summary>
        string _activeCategory;
        PickListCategory[] _picklistCategorys;
        /// <summary>
        /// One-based page index within the active category.
        /// </summary>
        int _pageCurrent;
        Pen _penSolidBorder;
        /// <summary>
        /// Border rectangle cached on the first paint; Rectangle.Empty means it has not been
        /// computed yet.
        /// </summary>
        Rectangle _borderRect;
        private ControllerServer _ctrlServer;
        /// <summary>
        /// A single delegate to ButtonClicked, shared by every instruction entry and created on
        /// first use.
        /// </summary>
        private EventHandler _buttonClickEventHandler;

        /// <summary>
        /// Replaces the category set. The table is cleared, and each name is registered again
        /// through AddCategory. The menu caption becomes the first category's name. A null value
        /// throws inside the try and is routed to ExceptionHelp. ClearAllCategories empties both
        /// the table and the drop-down list items.
        /// </summary>
        public PickListCategory[] PickListCategories
        {
            // Buttons already on the panel are kept; only the table and the list are rebuilt, and
            // UpdatePicklist loads entries again later. Duplicate names collapse into one table
            // entry because GetButtonsInfo reuses an existing key.
            set
            {
                try
                {
                    _picklistCategorys = value;

                    ClearAllCategories();

                    foreach (PickListCategory cat in _picklistCategorys)
                    {
                        AddCategory(cat.Name);
                    }
                    // Only the caption changes here; UpdateAll takes the active category itself
                    // from the list selection.
                    if (_picklistCategorys.Length > 0)
                        _miCategories.Text = _picklistCategorys[0].Name;


                }
                catch (Exception Exception)
                {
                    ExceptionHelp.GenerateException(this, "set_PickListCategories", Exception);
                }
            }
        }

        private EventHandler ButtonClickEventHandler
        {
            get
            {
                try
                {
                    // Created once, so every entry attaches and detaches the same delegate
                    // instance.
                    if (_buttonClickEventHandler == null)
                    {
                        _buttonClickEventHandler = new System.EventHandler(this.ButtonClicked);
                    }
                }
                catch (Exception Exception)
                {
                    ExceptionHelp.GenerateException(this, "get_ButtonClickEventHandler", Exception);
                }
                return _buttonClickEventHandler;
            }
        }

        private int PageCount
        {
            get
            {
                // Stays -1 if the computation fails. ButtonNext_Click then finds any page past the
                // end and moves on to another category.
                int res = -1;
                try
                {
                    res = PageCountEx(_activeCategory);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_PageCount", ex);
                }
                return res;
            }
        }

        private int PageCountEx(string category)
        {
            int res = -1;
            try
            {
                // Rounds up: 30 entries at 14 per page give ceil(30/14) = 3 pages, and a category
                // with no entries gives 0. An unknown name is registered as a new category here,
                // through GetButtonsInfo.
                res = (int)Math.Ceiling((double)GetButtonsInfo(category).Count / (double)ButtonsInPage);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "get_PageCount 1", ex);
            }
            return res;
        }

        private int ButtonsInPage
        {
            get
            {
                int res = -1;
                try
                {
                    // Two columns times the number of whole 32-pixel rows in the panel, so a
                    // 291-high panel gives 2 * 9 = 18. Once buttons exist, the pool size caps the
                    // count: 14 created buttons limit a page to 14. With an empty pool the
                    // uncapped value is used.
                    res = 2 * (PanelHeight / (_buttonHeight + _buttonHeightPadding));
                    if (_buttonPanel.Controls.Count > 0)
                        res = Math.Min(res, _buttonPanel.Controls.Count);
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_ButtonsInPage", ex);
                }
                return res;
            }
        }

        private int CategoryCount
        {
            get
            {
                int res = 0;
                try
                {
                    // The table is null after Dispose, so the count reads as 0 then.
                    if (_categoryTable != null)
                    {
                        res = _categoryTable.Count;
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_CategoryCount", ex);
                }
                return res;
            }
        }

        /// <summary>
        /// Reads as 0 if the panel cannot be read, and ButtonsInPage then also yields 0.
        /// </summary>
        private int PanelHeight
        {
            get
            {
                int res = 0;
                try
                {
                    res = _buttonPanel.Height;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_PanelHeight", ex);
                }
                return res;
            }
        }

        /// <summary>
        /// The setter only swaps the reference; it does not add the new panel to Controls or move
        /// the existing buttons onto it.
        /// </summary>
        public Panel ButtonPanel
        {
            get
            {
                return this._buttonPanel;
            }
            set
            {
                this._buttonPanel = value;
            }
        }


        /// <summary>
        /// Creates the child controls before ABBinit names them, since naming dereferences them. If
        /// any step throws, the control is disposed before the exception is reported to
        /// ExceptionHelp.
        /// </summary>
        public TpsCtrlPicklist(ControllerServer ctrlServer)
            : base()
        {
            try
            {
                _ctrlServer = ctrlServer;

                InitializeComponent();
                ABBinit();

                // No category or button is added here. The table fills through AddCategory,
                // AddButton, the PickListCategories setter, or lookups in GetButtonsInfo.
                _categoryTable = new System.Collections.Hashtable();
                _activeCategory = string.Empty;
                _pageCurrent = 1;
                _penSolidBorder = new Pen(Color.Black);
                _borderRect = Rectangle.Empty;
                this.Name = "PrgEdPckLst";
            }
            catch (Exception Exception)
            {
                this.Dispose();
                ExceptionHelp.GenerateException(this, "TpsCtrlPicklist", Exception);
            }
        }




        /// <summary>
        /// IsDisposed guards against repeated calls. Children are disposed and their fields nulled
        /// only when Disposing is true, while base.Dispose runs in both cases.
        /// </summary>
        protected override void Dispose(bool Disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (Disposing)
                    {
                        if (_buttonNext != null)
                        {
                            _buttonNext.Dispose();
                        }
                        _buttonNext = null;
                        if (_buttonPrevious != null)
                        {
                            _buttonPrevious.Dispose();
                        }
                        _buttonPrevious = null;
                        if (_lvCategories != null)
                        {
                            _lvCategories.Dispose();
                        }
                        _lvCategories = null;
                        if (_cmdBarCategories != null)
                        {
                            _cmdBarCategories.Dispose();
                        }
                        _cmdBarCategories = null;
                        if (_penSolidBorder != null)
                        {
                            _penSolidBorder.Dispose();
                        }
                        _penSolidBorder = null;

                        //Buttons are not defined as class members so they need to be here
                        for (int i = _buttonPanel.Controls.Count - 1; i >= 0; i--)
                        {
                            // Walking from the last index keeps the remaining indices valid if
                            // disposing a child removes it from the collection.
                            Control ctrl = _buttonPanel.Controls[i];
                            ctrl.Dispose();
                        }
                        _buttonPanel.Dispose();

                        //remove the table
                        if (_categoryTable != null)
                        {
                            _categoryTable = null;
                        }
                        if (_picklistCategorys != null)
                        {
                            _picklistCategorys = null;
                        }
                    }
                    base.Dispose(Disposing);
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "Dispose", Exception);
            }
        }

        /// <summary>
        /// Lays out the controls for a 280 by 390 control. The paging buttons are 130 by 40 and sit
        /// at y = 6 * 32 + 4 = 196, with Previous at x = 8 and Next at x = 130 + 5 + 6 + 2 = 143.
        /// The category list starts one pixel above the command bar's bottom and uses the panel's
        /// background colour. LayoutPanel and LayoutPreviousNextButtons later move the panel and
        /// the paging buttons.
        /// </summary>
        void InitializeComponent()
        {
            //create components

            _lvCategories = new ListView();
            _cmdBarCategories = new CommandBar();
            _miCategories = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();

            _buttonPanel = new Panel();

            _buttonPanel.Location = new Point(_panelOffset, _panelOffset);
            _buttonPanel.Size = new Size(280 - 2 * _panelOffset, 400 - 2 * _panelOffset);
            _buttonPanel.BackColor = Color.Snow;


            _buttonNext = new Button();
            _buttonNext.Location = new Point(_buttonWidth + _buttonWidthPadding + (_panelOffset + _buttonHorizontalOffset) + 2, 6 * (_buttonHeight + _buttonHeightPadding) + (_panelOffset + _buttonVerticalOffset));
            _buttonNext.Size = new Size(_buttonWidth, _buttonHeight + _buttonHeight / 3);
            //Text is set in the locale file (manifest file)
            _buttonNext.Text = Resources.Manager.GetString("VIEWRCO_TXT_PICKLNEXT");
            _buttonNext.Font = TpsFont.Font10b;
            _buttonNext.Click += new System.EventHandler(this.ButtonNext_Click);

            _buttonPrevious = new Button();
            _buttonPrevious.Location = new Point(_panelOffset + _buttonHorizontalOffset + 2, 6 * (_buttonHeight + _buttonHeightPadding) + (_panelOffset + _buttonVerticalOffset));
            _buttonPrevious.Size = new Size(_buttonWidth, _buttonHeight + _buttonHeight / 3);
            //Text is set in the locale file (manifest file)
            _buttonPrevious.Text = Resources.Manager.GetString("VIEWRCO_TXT_PICKLPREV");
            _buttonPrevious.Font = TpsFont.Font10b;
            _buttonPrevious.Click += new System.EventHandler(this.ButtonPrevious_Click);

            _cmdBarCategories.Location = new Point(2 * _panelOffset, 0);
            _cmdBarCategories.Size = new Size(280 - 4 * _panelOffset, 40);
            _cmdBarCategories.Menu = new MainMenu();
            _miCategories.Text = "Common";
            _miCategories.Width = _cmdBarCategories.Width;
            _miCategories.Toggle = true;
            _miCategories.Click += new System.EventHandler(this._miCategories_Click);
            _cmdBarCategories.Menu.MenuItems.Add(_miCategories);

            _lvCategories.Location = new Point(2 * _panelOffset, _cmdBarCategories.Bottom - _panelOffset);
            _lvCategories.Size = new Size(280 - 4 * _panelOffset, 290 - _cmdBarCategories.Height + 4 * _panelOffset);
            _lvCategories.View = System.Windows.Forms.View.SmallIcon;
            _lvCategories.ItemHeigth = 22;
            _lvCategories.Visible = false;
            _lvCategories.ForeColor = Color.Black;
            _lvCategories.BackColor = _buttonPanel.BackColor;
            _lvCategories.ShowNumberOfItems = true;
            _lvCategories.ShowSelection = true;
            //When pressing Prev/Next Buttons in the Picklist selection is re-initialized
            _lvCategories.SelectionEnabledOverScrollbuttons = true;
            _lvCategories.ItemActivate += new System.EventHandler(_lvCategories_ItemActivated);

            //ListView in ListView does not work with the navigation bar
            ColumnHeader ch = new ColumnHeader();
            ch.Text = String.Empty;
            ch.Width = (int)(_lvCategories.Width * 0.5);
            _lvCategories.Columns.Add(ch);
            ch = new ColumnHeader();
            ch.Text = String.Empty;
            ch.Width = (int)(_lvCategories.Width * 0.5);
            _lvCategories.Columns.Add(ch);

            //add the component
            Controls.Add(_cmdBarCategories);
            Controls.Add(_lvCategories);
            Controls.Add(_buttonNext);
            Controls.Add(_buttonPrevious);
            Controls.Add(_buttonPanel);

            this.BackColor = _buttonPanel.BackColor;
            Size = new Size(280, 390);
        }

        /// <summary>
        /// Assigns fixed Name strings to the child controls; it must run after InitializeComponent
        /// because it dereferences them.
        /// </summary>
        void ABBinit()
        {
            //Sets the names for the GT-DRIVE
            _lvCategories.Name = "PrgEdPckLstCatLV";
            _cmdBarCategories.Name = "PrgEdPckLstCmdBar";
            _buttonNext.Name = "PrgEdPckLstNextBtn";
            _buttonPrevious.Name = "PrgEdPckLstPrevBtn";
        }
        /// <summary>
        /// A new name is registered, which also adds it to the category list; an existing name only
        /// triggers the relayout of the panel and paging buttons.
        /// </summary>
        public void AddCategory(string CategoryName)
        {
            try
            {
                GetButtonsInfo(CategoryName);

                //redo the layout if a new category is added. (Update must be first.)
                LayoutAll();
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "AddCategory", Exception);
            }

        }

        /// <summary>
        /// The name set here lasts only while fewer than two categories exist; with two or more,
        /// UpdateCategories replaces _activeCategory with the list's selected item. A
        /// GeneralException is passed on through ReThrowException, and other exceptions through
        /// GenerateException.
        /// </summary>
        public void ShowCategory(string CategoryName)
        {
            try
            {
                _activeCategory = CategoryName;

                UpdateAll();
            }
            catch (GeneralException GeneralException)
            {
                ExceptionHelp.ReThrowException(this, "ShowCategory", GeneralException);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "ShowCategory", Exception);
            }
        }

        /// <summary>
        /// Adds the button under the empty-string category, which is the key the control shows
        /// while no category is active.
        /// </summary>
        internal PicklistButton AddButton(string caption, System.EventHandler clickEventHandler, bool selectionSensitive)
        {
            PicklistButton button = null;
            try
            {
                button = AddButton(String.Empty, caption, clickEventHandler, selectionSensitive);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "AddButton", Exception);
            }

            return button;
        }

        /// <summary>
        /// The control joins the panel's count, which limits both the pool and ButtonsInPage;
        /// UpdateButtons leaves it untouched because it is not a PicklistButton.
        /// </summary>
        internal void AddControl(Control ctrl)
        {
            this._buttonPanel.Controls.Add(ctrl);
        }

        /// <summary>
        /// Always appends a ButtonInfo, but creates a physical button only while the panel holds
        /// fewer than 16 controls and this category has at least as many entries as the pool has
        /// buttons. Otherwise it returns null, and UpdateButtons later shows the entry on a reused
        /// button. With 4 buttons and 4 entries a fifth button is made; with 4 buttons and 2
        /// entries none is.
        /// </summary>
        internal PicklistButton AddButton(string CategoryName, string caption, System.EventHandler clickEventHandler, bool selectionSensitive)
        {
            PicklistButton button = null;
            try
            {
                AddCategory(CategoryName);
                ButtonInfoList buttonInfoList = GetButtonsInfo(CategoryName);

                if (_buttonPanel.Controls.Count < 16
                    && buttonInfoList.Count >= _buttonPanel.Controls.Count)
                {
                    button = new PicklistButton();

                    //Set the button as SelectionSensitive or not
                    button.SelectionSensitive = selectionSensitive;

                    // The grid slot comes from the pool index: column i % 2, row i / 2. For i = 3,
                    // left = 130 + 5 + 5 = 140 and top = 30 + 2 + 3 = 35.
                    int i = _buttonPanel.Controls.Count;
                    int left = ((i % 2) * _buttonWidth) + ((i % 2) * _buttonWidthPadding) + (_buttonHorizontalOffset);
                    int top = ((i / 2) * _buttonHeight) + ((i / 2) * _buttonHeightPadding) + (_buttonVerticalOffset);
                    button.Location = new Point(left, top);
                    button.Size = new Size(_buttonWidth, _buttonHeight);
                    // The index is a placeholder caption until UpdateButtons writes the caption of
                    // the entry.
                    button.Text = i.ToString();
                    button.Font = TpsFont.Font10b;
                    button.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;

                    _buttonPanel.Controls.Add(button);
                }

                //the info is stored in the table
                ButtonInfo buttonInfo = new ButtonInfo();
                buttonInfo.ButtonCaption = caption;
                buttonInfo.ClickEventHandler = clickEventHandler;
                // The entry is appended after the check above, so the count compared there is the
                // index this entry receives.
                buttonInfoList.Add(buttonInfo);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "AddButton", Exception);
            }

            return button;
        }

        /// <summary>
        /// Works like the caption overload, with four differences: it is capped at 14 pool
        /// controls, it is always selection-sensitive, its caption is the instruction's Name, and
        /// its entry carries the instruction as InstructionData. LoadPickList calls it with the
        /// shared ButtonClicked delegate.
        /// </summary>
        internal PicklistButton AddButton(string CategoryName, PickListInstruction instruction, System.EventHandler clickEventHandler)
        {
            PicklistButton button = null;
            try
            {
                AddCategory(CategoryName);
                ButtonInfoList buttonInfoList = GetButtonsInfo(CategoryName);

                if (_buttonPanel.Controls.Count < 14
                    && buttonInfoList.Count >= _buttonPanel.Controls.Count)
                {
                    button = new PicklistButton();

                    int i = _buttonPanel.Controls.Count;
                    int left = ((i % 2) * _buttonWidth) + ((i % 2) * _buttonWidthPadding) + (_buttonHorizontalOffset);
                    int top = ((i / 2) * _buttonHeight) + ((i / 2) * _buttonHeightPadding) + (_buttonVerticalOffset);
                    button.Location = new Point(left, top);
                    button.Size = new Size(_buttonWidth, _buttonHeight);
                    button.Text = i.ToString();
                    button.SelectionSensitive = true; // All instructions are SelectionSensitive;
                    button.TextAlign = ContentAlignmentDRAVEVIO.MiddleCenter;

                    _buttonPanel.Controls.Add(button);
                }

                //the info is stored in the table
                ButtonInfo buttonInfo = new ButtonInfo();
                buttonInfo.ButtonCaption = instruction.Name;
                buttonInfo.InstructionData = instruction;
                buttonInfo.ClickEventHandler = clickEventHandler;
                buttonInfoList.Add(buttonInfo);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "AddButton", Exception);
            }

            return button;
        }


        /// <summary>
        /// Does nothing when no handler is attached. The wait cursor shows while ItemClick
        /// listeners run and is restored in finally, so a throwing listener does not leave it set;
        /// the exception still reaches ButtonClicked.
        /// </summary>
        protected virtual void OnItemClick(Button sender)
        {
            if (ItemClick != null)
            {
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    ItemClick(sender, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
        }


        /// <summary>
        /// Draws a one-pixel black border after the base paint. The rectangle is inset 2 pixels on
        /// the left, and because DrawRectangle covers width + 1 pixels, it ends on the last client
        /// column and row.
        /// </summary>
        protected override void OnPaint(PaintEventArgs Event)
        {
            base.OnPaint(Event);
            try
            {
                // Built on the first paint only; nothing resets it to Empty, so it keeps the
                // client size seen at that paint.
                if (_borderRect == Rectangle.Empty)
                {
                    //draw border. It does not get drawn by the base class.
                    _borderRect = new Rectangle(ClientRectangle.Left + 2,
                                                ClientRectangle.Top,
                                                ClientRectangle.Width - 3,
                                                ClientRectangle.Height - 1);
                }
                int left = _borderRect.Left;
                int top = _borderRect.Top;
                int width = _borderRect.Width;
                int height = _borderRect.Height;
                Event.Graphics.DrawRectangle(_penSolidBorder, left, top, width, height);

            }
            catch (Exception Exception)
            {
                // Exceptions are written to the console instead of being reported through
                // ExceptionHelp, so painting does not raise them.
                DclConsole.WriteLine("********** Exception in OnPaint **********");
                DclConsole.WriteLine("[{0}] Received {1}.", this, Exception);
                DclConsole.WriteLine("Message: {0}", Exception.Message);
            }
        }

        /// <summary>
        /// Recomputes the panel size and the paging-button positions for the new size.
        /// </summary>
        protected override void OnResize(EventArgs EventArgs)
        {
            base.OnResize(EventArgs);
            LayoutAll();
        }

        #region Events
        /// <summary>
        /// Toggles the category list; bringing it to the front lets it lie over the button panel
        /// while it is open.
        /// </summary>
        void _miCategories_Click(object sender, EventArgs e)
        {
            try
            {
                _lvCategories.Visible = !_lvCategories.Visible;
                if (_lvCategories.Visible)
                {
                    _lvCategories.BringToFront();
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.HandleException(this, "_miCategories_Click", Exception);
            }
        }



        /// <summary>
        /// Handles both a real activation, where sender is the list view, and calls from the paging
        /// handlers with a null sender. A non-null sender resets to page 1, including when the
        /// current category is picked again, while a null sender keeps the page the caller set.
        /// Whenever an item is selected, the list closes afterwards and the menu toggle is
        /// released.
        /// </summary>
        void _lvCategories_ItemActivated(object sender, EventArgs e)
        {
            try
            {
                ListView lv = sender as ListView;
                if (_lvCategories.SelectedIndex != -1)
                {
                    string newCategory = _lvCategories.SelectedItem.Text;
                    // A changed category updates the menu caption before UpdateAll, which reads
                    // the active category from the list selection again.
                    if (newCategory != null && _activeCategory != newCategory)
                    {
                        _activeCategory = newCategory;
                        _miCategories.Text = _activeCategory;
                        if (lv != null)
                        {
                            //Start from the first page if it was a mouse event 
                            _pageCurrent = 1;
                        }

                        UpdateAll();
                    }
                    else if (lv != null)
                    {
                        //Start from the first page if it was a mouse event 
                        _pageCurrent = 1;
                        UpdateAll();
                    }

                    _miCategories.Pressed = false;
                    _lvCategories.Visible = false;
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.HandleException(this, "_lvCategories_ItemActivated", Exception);
            }
        }
        #endregion

        /// <summary>
        /// Loads instructions only when the active category is non-empty, still has no entries, and
        /// a category array was supplied. Entries already present are not fetched again.
        /// </summary>
        void UpdatePicklist()
        {
            try
            {
                if (_activeCategory.Length > 0)
                {
                    ButtonInfoList buttonInfoList;
                    buttonInfoList = GetButtonsInfo(_activeCategory);
                    // check if there exists a buttonlist for the current category
                    if (buttonInfoList.Count == 0 && _picklistCategorys != null)
                    {
                        LoadPickList(_activeCategory);
                    }
                }
            }
            catch (GeneralException GeneralException)
            {
                ExceptionHelp.ReThrowException(this, "UpdatePicklist", GeneralException);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "UpdatePicklist", Exception);
            }
        }

        /// <summary>
        /// Fetches the list for the first category whose Name equals categoryName (case-sensitive)
        /// from the controller task. The list is sorted by name except for category IDs 12, 13 and
        /// 14, one entry is added per instruction, and the search stops after that category.
        /// </summary>
        private void LoadPickList(string categoryName)
        {
            try
            {
                foreach (PickListCategory tmpPickListCategory in _picklistCategorys)
                {
                    if (categoryName == tmpPickListCategory.Name)
                    {
                        PickList pickList = _ctrlServer.Task.GetPickList(tmpPickListCategory);

                        //Sort the list of instructions if not parameters
                        if (tmpPickListCategory.PickListCategoryID != 12 &&
                            tmpPickListCategory.PickListCategoryID != 13 &&
                            tmpPickListCategory.PickListCategoryID != 14)
                            pickList.Sort(new PickListSortClass());

                        foreach (PickListInstruction instruction in pickList)
                        {
                            // Every entry gets the same ButtonClicked delegate, so each
                            // instruction click goes to OnItemClick.
                            AddButton(categoryName, instruction, this.ButtonClickEventHandler);
                        }
                        break;
                    }
                }
            }
            catch (GeneralException gEx)
            {
                ExceptionHelp.ReThrowException(this, "LoadPickList", gEx);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "LoadPickList", Exception);
            }
        }

        /// <summary>
        /// The order matters. UpdateCategories fixes the active category, UpdatePicklist loads it,
        /// and UpdatePreviousNextButtons resizes the panel; UpdateButtons runs last because its
        /// page size depends on that height.
        /// </summary>
        public void UpdateAll()
        {
            try
            {
                UpdateCategories();
                UpdatePicklist();
                UpdatePreviousNextButtons();
                UpdateButtons();
            }
            catch (GeneralException GeneralException)
            {
                ExceptionHelp.ReThrowException(this, "UpdateAll", GeneralException);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "UpdateAll", Exception);
            }
        }

        void UpdateCategories()
        {
            try
            {
                // Counts every table key, including the empty-string key that GetButtonsInfo
                // creates when it is called with no active category.
                if (CategoryCount < 2)
                {
                    //with zero or one category there is nothing to select
                    HideCategoryComboBox();
                }
                else
                {
                    if (_lvCategories.SelectedIndex == -1)
                    {
                        // With no selection, the first list item becomes the active category.
                        _lvCategories.SelectedIndex = 0;
                    }
                    // The list selection, not an earlier ShowCategory call, decides the active
                    // category here.
                    _activeCategory = _lvCategories.Items[_lvCategories.SelectedIndex].Text;
                    ShowCategoryComboBox();
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "UpdateCategories", Exception);
            }
        }

        /// <summary>
        /// Physical button i shows entry (page - 1) * ButtonsInPage + i, so on page 2 with 14 per
        /// page, button 3 shows entry 17. Buttons with no entry on this page, or at or beyond
        /// ButtonsInPage, are hidden, emptied and detached.
        /// </summary>
        void UpdateButtons()
        {
            try
            {
                ButtonInfoList buttonInfoList = GetButtonsInfo(_activeCategory);
                int startIndex = (_pageCurrent - 1) * ButtonsInPage;

                for (int i = 0; i < _buttonPanel.Controls.Count; i++)
                {
                    PicklistButton button = _buttonPanel.Controls[i] as PicklistButton;
                    if (button != null)
                    {
                        int j = i + startIndex;
                        if (j < buttonInfoList.Count
                            && i < ButtonsInPage)
                        {
                            ButtonInfo buttonInfo = (ButtonInfo)buttonInfoList[j];
                            ButtonInfo oldButtonInfo = (ButtonInfo)button.Tag;

                            // The previous entry's handler is removed first, so a reused button
                            // runs only the handler of the entry it now shows.
                            if (oldButtonInfo != null)
                            {
                                button.Click -= oldButtonInfo.ClickEventHandler;
                            }
                            // Tag keeps the bound entry so the next update can detach its handler
                            // and ItemClick listeners can read it.
                            button.Tag = buttonInfo;
                            button.Text = buttonInfo.ButtonCaption;
                            button.Font = TpsFont.Font10b;
                            button.Click += buttonInfo.ClickEventHandler;
                            button.Show();
                        }
                        else
                        {
                            ButtonInfo buttonInfo = (ButtonInfo)button.Tag;
                            if (buttonInfo != null)
                            {
                                button.Click -= buttonInfo.ClickEventHandler;
                                button.Tag = null;
                            }
                            button.Text = String.Empty;
                            button.Hide();
                        }
                    }
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "UpdateButtons", Exception);
            }
        }

        /// <summary>
        /// Paging buttons are shown only when two or more categories exist, and each show or hide
        /// also resizes the panel.
        /// </summary>
        void UpdatePreviousNextButtons()
        {
            try
            {
                HidePreviousNextButtons();
                if (CategoryCount < 2)
                {
                    HidePreviousNextButtons();
                }
                else
                {
                    ShowPreviousNextButtons();
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "UpdatePreviousNextButtons", Exception);
            }
        }

        /// <summary>
        /// Returns a category's entry list and creates it on first use. A new name is added both to
        /// the table and to the category list view, so even read-only lookups such as PageCountEx
        /// register it. The Hashtable compares string keys case-sensitively.
        /// </summary>
        private ButtonInfoList GetButtonsInfo(string CategoryName)
        {
            ButtonInfoList categoryButtons = null;
            try
            {
                //retrive the button arraylist
                if (_categoryTable.ContainsKey(CategoryName))
                {
                    categoryButtons = (ButtonInfoList)(_categoryTable[CategoryName]);
                }
                else
                {
                    categoryButtons = new ButtonInfoList();
                    _categoryTable.Add(CategoryName, categoryButtons);
                    _lvCategories.Items.Add(new DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem(CategoryName));
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "GetButtonsInfo", Exception);
            }

            return categoryButtons;
        }

        /// <summary>
        /// The panel's button pool and the entries bound to those buttons stay as they are until
        /// the next UpdateButtons.
        /// </summary>
        void ClearAllCategories()
        {
            try
            {
                _categoryTable.Clear();
                _lvCategories.Items.Clear();
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "ClearAllCategories", Exception);
            }
        }

        /// <summary>
        /// The bar is shown before the layouts run because both layouts read its visibility: the
        /// paging buttons move to the bottom and the panel moves below the bar.
        /// </summary>
        void ShowCategoryComboBox()
        {
            try
            {
                _cmdBarCategories.Show();
                LayoutPreviousNextButtons();
                LayoutPanel();
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "ShowCategoryComboBox", Exception);
            }
        }

        /// <summary>
        /// The category list is also closed, so it cannot stay open over the panel once the bar is
        /// gone.
        /// </summary>
        void HideCategoryComboBox()
        {
            try
            {
                _cmdBarCategories.Hide();
                _lvCategories.Visible = false;
                LayoutPreviousNextButtons();
                LayoutPanel();
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "HideCategoryComboBox", Exception);
            }
        }

        /// <summary>
        /// Panel height depends on whether the paging buttons are visible, so the panel is laid out
        /// again after they change.
        /// </summary>
        void ShowPreviousNextButtons()
        {
            try
            {
                _buttonPrevious.Show();
                _buttonNext.Show();
                LayoutPanel();
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "ShowPreviousNextButtons", Exception);
            }
        }

        void HidePreviousNextButtons()
        {
            try
            {
                _buttonPrevious.Hide();
                _buttonNext.Hide();
                LayoutPanel();
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "HidePreviousNextButtons", Exception);
            }
        }

        /// <summary>
        /// Neither step reads the other's result; both depend only on the control's size and on
        /// which controls are visible.
        /// </summary>
        void LayoutAll()
        {
            try
            {
                LayoutPanel();
                LayoutPreviousNextButtons();
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "LayoutAll", Exception);
            }
        }

        /// <summary>
        /// For example, take a 390-high control with a 40-high command bar and visible paging
        /// buttons. Height = 388 - 40 = 348, minus one 32-pixel row gives 316, rounding down to a
        /// multiple of 32 gives 288, and adding 3 gives 291, which is nine rows. The panel is 4
        /// pixels narrower than the control and starts at x = 3.
        /// </summary>
        void LayoutPanel()
        {
            try
            {
                int width = Width - 2 * _panelOffset - 2; //compress 1 point to the left
                int height = Height - 2 * _panelOffset;
                _buttonPanel.Location = new Point(_panelOffset + 2, _panelOffset); //move 1 point to the right

                //adjust layout according to status of category box
                if (_cmdBarCategories.Visible)
                {
                    _buttonPanel.Top = _cmdBarCategories.Bottom;
                    height -= _cmdBarCategories.Height;
                }

                //adjust layout according to status of previous/next buttons
                if (_buttonNext.Visible)
                {
                    height -= (_buttonHeight + _buttonHeightPadding);
                    //adjust for a multiple of button size
                    height = height - (height % (_buttonHeight + _buttonHeightPadding));
                    height += _buttonVerticalOffset;
                }

                _buttonPanel.Size = new Size(width, height);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "LayoutPanel", Exception);
            }
        }

        /// <summary>
        /// With the command bar visible, the buttons sit at the bottom: 390 - 40 - 2 - 3 = 345 for
        /// a 390-high control. Otherwise they sit at a fixed row, 7 * 32 + 4 = 228, whatever the
        /// control's height.
        /// </summary>
        void LayoutPreviousNextButtons()
        {
            try
            {
                int top = 0;
                if (_cmdBarCategories.Visible)
                {
                    top = Height - _buttonNext.Height - _buttonHeightPadding - _buttonVerticalOffset;
                }
                else
                {
                    top = (_buttonHeight + _buttonHeightPadding) * 7 + (_panelOffset + _buttonVerticalOffset);
                }
                _buttonNext.Top = top;
                _buttonPrevious.Top = top;
            }
            catch (Exception Exception)
            {
                ExceptionHelp.GenerateException(this, "LayoutPreviousNextButtons", Exception);
            }
        }

        #region Events
        /// <summary>
        /// Past the last page, moves to the next category in the list, wrapping from the last to
        /// the first, and starts at page 1. The null sender passed to the activation handler keeps
        /// that page instead of treating the move as a user pick.
        /// </summary>
        void ButtonNext_Click(object Sender, EventArgs EventArgs)
        {
            try
            {
                _pageCurrent++;
                if (_pageCurrent > PageCount)
                {
                    //goto the next list and start from the first page
                    if (_lvCategories.SelectedIndex + 1 < _lvCategories.Items.Count)
                    {
                        _lvCategories.SelectedIndex += 1; //jump to next index in list
                    }
                    else
                    {
                        _lvCategories.SelectedIndex = 0;  // goto first index in list
                    }
                    _pageCurrent = 1;
                    _lvCategories_ItemActivated(null, null);
                }
                else
                {
                    UpdateButtons();
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.HandleException(this, "ButtonNext_Click", Exception);
            }
        }

        /// <summary>
        /// Before page 1, moves to the previous category, wrapping from the first to the last, and
        /// opens that category's last page.
        /// </summary>
        void ButtonPrevious_Click(object Sender, EventArgs EventArgs)
        {
            try
            {
                _pageCurrent--;
                if (_pageCurrent < 1)
                {
                    //goto the previous list and start in the last page
                    if (_lvCategories.SelectedIndex > 0)
                    {
                        _lvCategories.SelectedIndex -= 1;
                    }
                    else
                    {
                        _lvCategories.SelectedIndex = _lvCategories.Items.Count - 1;
                    }
                    // A category with no entries yet reports 0 pages, so the page is raised to 1.
                    _pageCurrent = PageCountEx(_lvCategories.SelectedItem.Text);
                    if (_pageCurrent == 0)
                        _pageCurrent = 1;
                    _lvCategories_ItemActivated(null, null);
                }
                else
                {
                    UpdateButtons();
                }
            }
            catch (Exception Exception)
            {
                ExceptionHelp.HandleException(this, "ButtonPrevious_Click", Exception);
            }
        }

        /// <summary>
        /// This is the shared handler for every instruction entry, and the sender is the physical
        /// button whose Tag identifies the entry. Errors thrown by ItemClick listeners end here and
        /// go to HandleException.
        /// </summary>
        void ButtonClicked(object sender, EventArgs e)
        {
            try
            {
                OnItemClick((Button)sender);
            }
            catch (Exception Exception)
            {
                ExceptionHelp.HandleException(this, "ButtonClicked", Exception);
            }
        }

        #endregion
    }
}
