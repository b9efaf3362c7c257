/*
 * Implements a dialog that renames a module and sets its type to normal or system, then rewrites
 * the module's `MODULE` declaration line in its text. The constructor builds the controls and
 * preselects the module's current type. `Init` must then be called with the task: it sets the
 * title and stores the current name, without any '#' suffix, in `_previousName`, which
 * `SetModuleType` later uses to find the declaration. The user enters the new name in the text box
 * or through an `AlphaPad`, and `IsValidName` checks it both when the pad closes with OK and when
 * the action item is clicked. `ActionItem_Click` maps the chosen type to an attribute flag, and
 * `SetModuleType` builds the new declaration, keeping the module's other attributes, and writes it
 * over the old one.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics;
    using DRAVEVIO.Robotics.Dcl;
    using DRAVEVIO.Robotics.Tps.Resources;
    using DRAVEVIO.Robotics.Tps.Windows.Forms;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using TextBox = System.Windows.Forms.TextBox;
    using Label = System.Windows.Forms.Label;
    using Button = DRAVEVIO.Robotics.Tps.Windows.Forms.Button;
    using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
    using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;


    /// <summary>
    /// Dialog page hosted by `GTPUMasterDialog`; the action item commits the change and the cancel
    /// item leaves the module untouched.
    /// </summary>
    public class TpsCtrlChangeModDeclaration : GTPUMasterDialog
    {
        /// <summary>
        /// Owned by this dialog and used only by the name text box; `Dispose` releases it together
        /// with the child controls.
        /// </summary>
        private System.Drawing.Font _font16CourierNew = new System.Drawing.Font("Courier New", 16, System.Drawing.FontStyle.Bold);

        private TextBox _tbName;

        private Label _labelTitle;
        private Label _labelName;
        private Label _labelType;

        private Button _buttonName;

        private ComboBox _comboBoxType;

        /// <summary>
        /// Set by `Init` and read there to build the title from the task's name, program name and
        /// number.
        /// </summary>
        private Task _task;
        
        private DRAVEVIO.Robotics.Dcl.Rapid.ModuleInfo _moduleInfo;

        private TpsResourceManager _tpsRM = null;

        /// <summary>
        /// Module name before editing, cut at the first '#'; `SetModuleType` searches for "MODULE "
        /// followed by this value, so `Init` has to run before the action item is clicked.
        /// </summary>
        private string _previousName = null;


    ///	<summary>
    ///	Constructor
    ///	</summary>
    ///	<param name="moduleInfo">The module whose declaration is changed</param>
        public TpsCtrlChangeModDeclaration(ModuleInfo moduleInfo)
        {
            // Any exception during construction is passed to `ExceptionHelp.GenerateException`
            // rather than escaping directly.
            try
            {
                _tpsRM = new TpsResourceManager();

                // Must be assigned before `InitializeComponent`, which selects `_moduleInfo.Type`
                // in the type combo box.
                _moduleInfo = moduleInfo;

                InitializeComponent();
                // Names the controls created by `InitializeComponent`, so it has to follow that
                // call.
                ABBinit();

                // Set the Main Menu for this control.
                Menu = new MainMenu();
                Name = "ChangeDecl";
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "TpsCtrlAddModule", ex);
            }
        }

        ///	<summary>
        ///	Initliaze with the current active task.
        ///	</summary>
        /// <param name="t">The current task</param>
        public void Init(Task t)
        {
            try
            {
                _task = t;
                string programName = string.Empty;
                string taskname = string.Empty;
                int taskNumber = -1;

                // Every title starts with the module-declaration resource text and a space; one of
                // four formats is then appended.
                string titleString = string.Format("{0} ", _tpsRM.GetString("VIEWRCO_TXT_MODULEDECL"));

                taskname = _task.Name;
                programName = _task.ProgramName;
                taskNumber = _task.Number;

                //  Check to see if the module is a shared module or not.
                if (programName != string.Empty)
                {
                    // With a program name present, the title shows the module name together with
                    // the task name, or the task number when the name is empty.
                    if (taskname != string.Empty)
                    {
                        titleString += string.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL"), _moduleInfo.Name, taskname);
                    }
                    else
                    {
                        titleString += string.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL1"), _moduleInfo.Name, taskNumber);
                    }
                }
                else
                {
                    // Without a program name, only the task name or, if it is empty, the task
                    // number is added.
                    if (taskname.Length > 0)
                    {
                        titleString += string.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL2"), taskname);
                    }
                    else
                    {
                        titleString += string.Format(_tpsRM.GetString("VIEWRCO_TXT_TITLEURL3"),  taskNumber);
                    }
                }

                Text = titleString;

                //Remove #No if in the name
                int c = _moduleInfo.Name.IndexOf('#');
                // Cuts the name at the first '#': for "Module1#2", `IndexOf` returns 7 and the
                // stored name is "Module1"; a name without '#' is kept whole.
                if(c != -1) // '#' found
                { 
                    _previousName = _moduleInfo.Name.Substring(0, c);
                }
                else
                {
                    _previousName = _moduleInfo.Name;
                }

                // Setting the text raises `Name_TextChanged`, so the action item becomes enabled
                // as soon as a non-blank name is shown.
                _tbName.Text = _previousName;
            }
            catch (GeneralException generalException)
            {
                // `GeneralException` goes to `ReThrowException`, while every other exception goes
                // to `GenerateException`.
                ExceptionHelp.ReThrowException(this, "UpdateTitleText", generalException);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "UpdateTitleText", ex);
            }
        }

        ///	<summary>
        ///	Gets module name		
        ///	</summary>
        ///	<value>The name of the module</value>
        public string ModuleName
        {
            get
            {
                string moduleName = string.Empty;

                try
                {
                    // The entered name is returned trimmed; an empty string is returned if reading
                    // the text box fails.
                    moduleName = _tbName.Text.Trim();
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_ModuleName", ex);
                }

                return moduleName;
            }
        }

        ///	<summary>
        ///	Gets Type of Module 
        /// </summary>  
        ///	<returns>	ModuleType enum</returns>
        internal ModuleType ModuleType
        {
            get
            {
                // Normal stays the result when the unboxing cast below throws, for example with
                // nothing selected, and `GenerateException` returns.
                ModuleType type = ModuleType.Normal;
                try
                {
                    // The combo box holds boxed `ModuleType` values, added in
                    // `InitializeComponent`, so the selection unboxes directly.
                    type = (ModuleType) _comboBoxType.SelectedItem;
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_ModuleType", ex);
                }

                return type;
            }
        }

        ///	<summary>
        ///	Clean up any resources being used.
        ///	</summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The `IsDisposed` check makes a second `Dispose` call do nothing.
                if (!IsDisposed)
                {
                    // Child controls and the font are released only on an explicit dispose, and
                    // each field is set to null afterwards.
                    if (disposing)
                    {
                        if (_buttonName != null)
                        {
                            _buttonName.Dispose();
                        }
                        _buttonName = null;
                        if (_comboBoxType != null)
                        {
                            _comboBoxType.Dispose();
                        }
                        _comboBoxType = null;
                        if (_labelName != null)
                        {
                            _labelName.Dispose();
                        }
                        _labelName = null;
                        if (_labelTitle != null)
                        {
                            _labelTitle.Dispose();
                        }
                        _labelTitle = null;
                        if (_labelType != null)
                        {
                            _labelType.Dispose();
                        }
                        _labelType = null;
                        if (_tbName != null)
                        {
                            _tbName.Dispose();
                        }
                        _tbName = null;
                        if (_font16CourierNew != null)
                        {
                            _font16CourierNew.Dispose();
                        }
                        _font16CourierNew = null;
                    }
                    // Call this after you have disposed all your objects
                    // child objects.
                    base.Dispose(disposing);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Dispose", ex);
            }
        }


    ///	<summary>
    ///	Change the target modules declaration
    ///	</summary>
    protected override void ActionItem_Click(object sender, EventArgs e)
    {
            // Declared outside the try block so the `GeneralException` handler can put the entered
            // name into its error message.
            string moduleName = string.Empty;
            try
            {
                //  Get name from the input text box.
                moduleName = ModuleName;
                // Check if a valid name
                if (!Tps.Controls.TpsCtrlChangeModDeclaration.IsValidName(this, moduleName))
                    return;

                // Only `SystemModule` produces the `SysModule` flag; Normal and any other value
                // give 0, meaning the dialog adds no attribute of its own.
                ModuleAttributeType attrType = 0;
                switch (ModuleType)
                {
                    case ModuleType.SystemModule:
                        attrType = ModuleAttributeType.SysModule;
                        break;
                    case ModuleType.Normal:
                        attrType = 0;
                        break;
                    default:
                        attrType = 0;
                        break;
                }

                //  Rewrite the module declaration.
                SetModuleType(attrType, moduleName);

                // Reached only when validation passed and `SetModuleType` returned normally; the
                // base class then handles the action.
                base.ActionItem_Click(this, System.EventArgs.Empty);
            }
            catch (GeneralException ex)
            {
                // The user is first told which name failed, and the exception is then passed to
                // `HandleException`.
                GTPUMessageBox.Show(this, null,
                    string.Format(_tpsRM.GetString("VIEW_RCO_TXT_ERRMODDECL"), moduleName),
                    _tpsRM.GetString("VIEWRCO_TXT_ERRMODDECLCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                
                ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "ActionItem_Click", ex);
            }
    }

        ///	<summary>
        ///	Setup the control.
        ///	</summary>
        private void InitializeComponent()
        {
            _tbName = new TextBox();

            _comboBoxType = new ComboBox();

            _labelTitle = new Label();
            _labelName = new Label();
            _labelType = new Label();

            _buttonName = new Button();

            //Setup MasterDialog
            Icon = _tpsRM.GetImage("tpu-rapidEditor16.png");
            ActionItemEnabled = true;
            CancelItemEnabled = true;

            //Setup title
            _labelTitle.Font = TpsFont.Font12b;
            _labelTitle.Location = new System.Drawing.Point(5, 24);
            _labelTitle.Size = new System.Drawing.Size(640, 30);
            _labelTitle.Text = _tpsRM.GetString("VIEWRCO_TXT_MODDECLH");

            //Setup module name prompt
            _labelName.Font = TpsFont.Font12b;
            _labelName.Location = new System.Drawing.Point(50, 120);
            _labelName.Size = new System.Drawing.Size(210, 23);
            _labelName.Text = _tpsRM.GetString("VIEWRCO_TXT_MODNAMEH");

            //Setup Type prompt
            _labelType.Font = TpsFont.Font12b;
            _labelType.Location = new System.Drawing.Point(50, 176);
            _labelType.Size = new System.Drawing.Size(210, 23);
            _labelType.Text = _tpsRM.GetString("VIEWRCO_TXT_MODTYPEH");

            //Setup module name input box
            _tbName.Font = _font16CourierNew;
            _tbName.ForeColor = Color.Green;
            _tbName.Location = new System.Drawing.Point(268, 120);
            _tbName.Size = new System.Drawing.Size(232, 30);
            _tbName.Text = string.Empty;
            _tbName.TextChanged += new EventHandler(Name_TextChanged);

            //Setup alpha button
            _buttonName.Font = TpsFont.Font12b;
            _buttonName.Location = new System.Drawing.Point(500, 120);
            _buttonName.Size = new System.Drawing.Size(100, 30);
            _buttonName.Click += new EventHandler(ButtonName_Click);
            _buttonName.Text = "ABC...";

            _comboBoxType.Font = TpsFont.Font12b;
            _comboBoxType.Items.Add(ModuleType.Normal);
            _comboBoxType.Items.Add(ModuleType.SystemModule);
            _comboBoxType.Location = new System.Drawing.Point(268, 176);
            _comboBoxType.Size = new System.Drawing.Size(332, 30);
            _comboBoxType.Text = string.Empty;
            _comboBoxType.SelectedItem = _moduleInfo.Type;

            //Setup Control
            BackColor = System.Drawing.SystemColors.Window;
            MainPanel.Controls.Add(_buttonName);
            MainPanel.Controls.Add(_labelType);
            MainPanel.Controls.Add(_labelName);
            MainPanel.Controls.Add(_labelTitle);
            MainPanel.Controls.Add(_comboBoxType);
            MainPanel.Controls.Add(_tbName);

            //Size must be set after docing master dialog
            Size = new System.Drawing.Size(640, 390);
        }

        ///	<summary>
        ///	Set names for the control fields in this controll.
        ///	</summary>
        private void ABBinit()
        {
            //Set Name to help testing, Not displayed
            _comboBoxType.Name = "AddModCbox";
            _buttonName.Name = "AddModBtn";
        }


    ///	<summary>
    ///	Enables or disables the ActionItem
    ///	</summary>
    ///	<param name="sender">not used</param>
    ///	<param name="e">not used</param>
    private void Name_TextChanged(object sender, EventArgs e)
    {
            try
            {
                // Enables the action item only when the text has at least one non-whitespace
                // character; identifier rules are checked later, on click.
                ActionItem.Enabled = _tbName.Text.Trim().Length == 0 ? false : true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Name_TextChanged", ex);
            }
    }


        
        /// <summary>
        /// Shared by the action click and the `AlphaPad` closing handler. It trims the name, shows
        /// an error box owned by `parentMsg` for the first problem found and returns false, or
        /// returns true if the name passes both checks.
        /// </summary>
        public static bool IsValidName(Control parentMsg, string moduleName)
        {
            try
            {
                // Remove leading and trailing whitespaces
                moduleName = moduleName.Trim();

                // Check if moduleName is valid
                ValidIdentifierResult result = Rapid.IsValidIdentifier(moduleName);
                // Any result other than a valid identifier is rejected; a result not covered by
                // the switch leaves the reason empty, so only the general line is shown.
                if (result != ValidIdentifierResult.ValidIdentifier)
                {
                    TpsResourceManager tpsRm = new TpsResourceManager();

                    //Get reason 
                    string reason = string.Empty;
                    switch (result)
                    {
                        case ValidIdentifierResult.Empty:
                            reason = tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME_EMPTY");
                            break;
                        case ValidIdentifierResult.TooLong:
                            reason = tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME_TOLONG");
                            break;
                        case ValidIdentifierResult.InvalidCharacters:
                            reason = tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME_INVALIDCHAR");
                            break;
                    }

                    // The message consists of the formatted general line, a blank line, and then
                    // the specific reason.
                    GTPUMessageBox.Show(parentMsg, null,
                        string.Format(tpsRm.GetString("VIEWRCO_TXT_ERRMODNAME"), moduleName) + "\n\n" + reason,
                        tpsRm.GetString("VIEWRCO_TXT_ERRMODCAPTION"), MessageBoxIcon.Error,
                        MessageBoxButtons.OK);

                    return false;
                }

                // Check if reservered word
                if (Rapid.IsReservedWord(moduleName))
                {
                    // The reserved-word test is reached only for names that are already valid
                    // identifiers.
                    TpsResourceManager tpsRm = new TpsResourceManager();
                    GTPUMessageBox.Show(parentMsg, null,
                        string.Format(tpsRm.GetString("VIEWRDA_TXT_RESERVEDWORD"), moduleName),
                        tpsRm.GetString("VIEWRCO_TXT_ERRMODCAPTION"), MessageBoxIcon.Error,
                        MessageBoxButtons.OK);

                    return false;
                }
            }
            catch (GeneralException generalException)
            {
                // When the check itself throws, the name counts as invalid, so the caller does not
                // go on with it.
                ExceptionHelp.ReThrowException(@"TpsCtrlAddModule/TpsCtrlAddModule.cs", "IsValidName", generalException);
                return false;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(@"TpsCtrlAddModule/TpsCtrlAddModule.cs", "IsValidName", ex);
                return false;
            }

            // Reached only when both the identifier check and the reserved-word check passed.
            return true; // The name seeems to be OK.

        }


    ///	<summary>
    ///	Copies any text from the keyboard to the input text field
    ///	</summary>
    ///	<param name="Sender">not used</param>
    ///	<param name="EventArgs">not used</param>
    private void ButtonName_Click(object Sender, EventArgs EventArgs)
    {
            try
            {
                // The pad starts with the current text; its Closing handler validates the input
                // and its Closed handler copies the result back and disposes the pad.
                AlphaPad alphapad = new AlphaPad();
                alphapad.SelectedText = _tbName.Text;
                // Hooked up before `ShowMe` so that validation can cancel the pad's closing.
                alphapad.Closing += new System.ComponentModel.CancelEventHandler(Alphapad_Closing);
                alphapad.Closed += new EventHandler(Alphapad_Closed);
                alphapad.Text = Text;
                alphapad.Icon = Icon;
                alphapad.ShowMe(this);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "ButtonName_Click", ex);
            }
    }
        
        ///	<summary>
        ///	 Checks the validity of the input string 
        ///	 Called when alpha pad is closing.
        ///	</summary>
        ///	<param name="sender">not used</param>
        ///	<param name="e">not used</param>
        private void Alphapad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                AlphaPad apad = (AlphaPad)sender;
                // Only an OK result is validated, so cancelling always closes the pad; an invalid
                // name sets `e.Cancel` and keeps the pad open for correction.
                if (apad.DialogResult == DialogResult.OK)
                {
                    e.Cancel = !Tps.Controls.TpsCtrlChangeModDeclaration.IsValidName(apad, apad.SelectedText.Trim());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "Alphapad_Closing", ex);
            }
        }

    ///	<summary>
    ///	Copies the text from the alpha pad to the input field.
    ///	Called when the alpha pad is closed.
    ///	</summary>
    ///	<param name="sender">not used</param>
    ///	<param name="e">not used</param>
    private void Alphapad_Closed(object sender, EventArgs e)
    {
            try
            {
                // The pad raising this event is the one created in `ButtonName_Click`.
                AlphaPad apad = sender as AlphaPad;

                //Get selected text if not canceled
                if (apad.DialogResult == DialogResult.OK)
                {
                    // Copied untrimmed; `ModuleName` trims it when it is read.
                    _tbName.Text = apad.SelectedText;
                }
                // This handler ends the pad's lifetime on both OK and cancel.
                apad.Dispose();
            }
            catch(Exception ex)
            {
                ExceptionHelp.HandleException(this, "Alphapad_Closed", ex);
            }
    }
        
        ///	<summary>
        ///	Rewrite the module declaration with the new name and attributes
        ///	</summary>
        /// <param name="attributeTypes"></param>
        /// <param name="moduleName"></param>
        private void SetModuleType(ModuleAttributeType attributeTypes, string moduleName)
        {
            try
            {
                // The `Module` wrapper around `_moduleInfo` is disposed when the rewrite finishes
                // or throws.
                using (Module module = new Module(_moduleInfo))
                {
                    ModuleAttributes attribute = module.Attributes;

                    //  Reference the modules regular text.
                    string display = module.Text;
                    // "MODULE", the old name and then ".*", which runs to the end of the line
                    // because '.' does not match a newline: for the text "MODULE
                    // Mod1(SYSMODULE)\n", the match is "MODULE Mod1(SYSMODULE)", length 22.
                    System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("MODULE " + _previousName + @".*\(*.*\)*");
                    // Only the match length is used below; the position comes from `SearchText`.
                    System.Text.RegularExpressions.Match charmatch = re.Match(display, 0, display.Length);

                    //  Search in the Task program for the text MODULE ModuleName
                    TextPos tp = module.SearchText(
                        new TextPos(_moduleInfo, 1, 1, -1, -1),
                        "MODULE " + _previousName
                        );

                    // The range to replace is on the row where `SearchText` found the declaration,
                    // from its start column to that column plus the match length, for example
                    // start + 22 in the case above.
                    TextPos editString = new TextPos(_moduleInfo, tp.StartRow, tp.StartColumn, tp.StartRow, tp.StartColumn + charmatch.Length);

                    // The new declaration starts with the new name; any attribute list is appended
                    // to it.
                    string type = "MODULE " + moduleName;
                    // The four attributes the dialog does not edit are carried over from the
                    // existing module. `SysModule` comes only from the dialog, so choosing Normal
                    // removes it.
                    if (attribute.NoView) attributeTypes |= ModuleAttributeType.NoView;
                    if (attribute.NoStepIn) attributeTypes |= ModuleAttributeType.NoStepIn;
                    if (attribute.ViewOnly) attributeTypes |= ModuleAttributeType.ViewOnly;
                    if (attribute.ReadOnly) attributeTypes |= ModuleAttributeType.ReadOnly;

                    // A value of 0 means the declaration is written without parentheses.
                    if (attributeTypes != 0)
                    {
                        type += "(";
                        
                        // The flags are turned into booleans in a fixed order, matching the
                        // keyword array below index by index.
                        bool[] attributes = { Convert.ToBoolean(attributeTypes & ModuleAttributeType.SysModule),
                            Convert.ToBoolean(attributeTypes & ModuleAttributeType.NoView), 
                            Convert.ToBoolean(attributeTypes & ModuleAttributeType.NoStepIn), 
                            Convert.ToBoolean(attributeTypes & ModuleAttributeType.ViewOnly), 
                            Convert.ToBoolean(attributeTypes & ModuleAttributeType.ReadOnly) 
                        };

                        string[] attributesString = new string[] { 
                            "SYSMODULE",
                            "NOVIEW",
                            "NOSTEPIN",
                            "VIEWONLY",
                            "READONLY" };
                        
                        // True once an attribute has been written; it adds a comma before each later
                        // one.
                        bool attributeWritten = false;
                        // Writes the set keywords in array order, separated by commas: with
                        // `SysModule` and `NoView` set, the result is "MODULE
                        // Name(SYSMODULE,NOVIEW)\n".
                        for(int i=0; i<5; i++)
                        {
                            if(attributes[i])
                            {
                                if (attributeWritten == true) 
                                    type += ",";
                                type +=  attributesString[i];
                                attributeWritten = true;
                            }
                        }
                        // Both branches end the new declaration with a line break.
                        type += ")\n";
                    }
                    else
                    {
                        type += "\n";
                    }

                    // Writes the new declaration over the range computed from the old one, using
                    // text replace mode and prompt query mode.
                    module.SetText(editString, type, ReplaceMode.Text, QueryMode.Prompt);
                }
            }
            catch (GeneralException generalException)
            {
                // As elsewhere in this class, `GeneralException` goes to `ReThrowException` and
                // all other exceptions go to `GenerateException`.
                ExceptionHelp.ReThrowException(this, "SetModuleType", generalException);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "SetModuleType", ex);
            }
        }



    }
}
