/*
 * Decides whether the ModPos command applies to the program editor's current selection, and opens
 * the matching dialog for it. Statements that contain ModPos objects get a position dialog,
 * constant robtarget or jointtarget declarations get a target-string or symbol dialog, and array
 * data gets an array-element editor. The shared field _tpsCtrlModPos holds one dialog at a time:
 * OpenModPosDlg creates it, and whichever close handler makeModPosWithoutConfirm selects refreshes
 * the editor, disposes the dialog and nulls the field. Two dialog error codes make
 * replaceInstructionData rewrite the tool or work-object argument of the selected instruction with
 * the active one and then re-evaluate the ModPos menu item. The rest toggles the declaration view
 * and opens dialogs that build procedure-call, assignment, RETURN and RAISE templates;
 * GeneralException is passed to ReThrowException, other exceptions go to GenerateException or, in
 * event handlers, to HandleException.
 */
using System;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Cfg;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
    {
        /// <summary>Decides whether the Modpos menu option is enabled or not.</summary>
        /// <returns>true if Modpos is enabled, false otherwise.</returns>
        private bool ModPosEnabled()
        {
            // Starts false, so every precondition below that fails leaves the menu item disabled.
            bool flag = false;

            try
            {
                // Either of the two grant fields being set is enough to go on; with both null the
                // command stays disabled.
                if (this._grantEDIT != null || this._grantMOD != null)
                {
                    // With no selected text there is nothing to test, so the result stays false.
                    if (_tpsCtrlRapidEditor.SelectedText != null)
                    {
                        if (CtrlServer.Mode != OperatingModeType.Manual || 
                            CtrlServer.Mode != OperatingModeType.AutoChange)
                        {
                            // First test: if the selected range already contains ModPos objects
                            // the result is true and all the declaration checks below are skipped.
                            flag = CtrlServer.Module.ContainsModPosObjects(
                                _tpsCtrlRapidEditor.SelectedText);

                            // The fallback runs only when the range holds no ModPos objects and an
                            // object is selected; it checks whether that object is a target
                            // declaration that can still be edited.
                            if (!flag && 
                                this._tpsCtrlRapidEditor.SelectedObject != null)
                            {
                                // Only the robtarget and jointtarget data types qualify; any other
                                // type leaves the result false.
                                if (_tpsCtrlRapidEditor.SelectedObject.DataType == 
                                    "robtarget" || 
                                    _tpsCtrlRapidEditor.SelectedObject.DataType == 
                                    "jointtarget")
                                {
                                    // In an encoded module none of the declaration cases can
                                    // enable the command.
                                    if (!CtrlServer.ModuleAttributes.Encoded)
                                    {
                                        // A selected object whose expression is a plain text value
                                        // never enables the command.
                                        if (_tpsCtrlRapidEditor.SelectedObject.ExpressionType == 
                                            ObjectExpType.TextValue)
                                        {
                                            flag = false;
                                        }
                                        else if (CtrlServer.Module.GetObject(
                                            _tpsCtrlRapidEditor.SelectedText,
                                            ObjectDestination.DestinationOnDeclaration).Type == 
                                            ObjectType.Constant)
                                        {
                                            // This branch is reached when the declaration at the
                                            // selection is a Constant object; if a function name
                                            // is selected inside it, the command stays disabled.
                                            if (_tpsCtrlRapidEditor.SelectedObject.Type == 
                                                ObjectType.FuncName)
                                            {
                                                flag = false;
                                            }
                                            else
                                            {
                                                // For a non-aggregate expression, the symbol's
                                                // declared SymbolType is looked up by its URL. The
                                                // command is enabled only when that symbol is not
                                                // Const while the selected object itself has type
                                                // Const. For an aggregate expression, the object
                                                // type alone decides.
                                                if (_tpsCtrlRapidEditor.SelectedObject.ExpressionType != 
                                                    ObjectExpType.Aggregate)
                                                {
                                                    flag =
                                                        CtrlServer.Module.GetSymbolProperties(
                                                            CtrlServer.Module.GetSymbol(
                                                                _tpsCtrlRapidEditor.SelectedText).SymbolUrl).SymbolType != 
                                                        SymbolType.Const &&
                                                        _tpsCtrlRapidEditor.SelectedObject.Type == 
                                                        ObjectType.Const;
                                                }
                                                else
                                                {
                                                    flag = _tpsCtrlRapidEditor.SelectedObject.Type == 
                                                           ObjectType.Const;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // For a declaration that is not a constant, only
                                            // non-aggregate selections that are not function names
                                            // are considered. They enable the command when the
                                            // symbol is an array not declared Const, which
                                            // OpenModPosDlg then routes to the array-element
                                            // editor.
                                            if (_tpsCtrlRapidEditor.SelectedObject.ExpressionType != 
                                                ObjectExpType.Aggregate && 
                                                _tpsCtrlRapidEditor.SelectedObject.Type != 
                                                ObjectType.FuncName)
                                            {
                                                var info =
                                                    new RapidDataInfo(
                                                        CtrlServer.Module.GetSymbol(
                                                            this._tpsCtrlRapidEditor.SelectedText));

                                                flag = info.IsArray &&
                                                       !(CtrlServer.Module.GetSymbolProperties(
                                                           CtrlServer.Module.GetSymbol(
                                                               this._tpsCtrlRapidEditor.SelectedText).SymbolUrl).SymbolType ==
                                                         SymbolType.Const);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (GeneralException ex)
            {
                // GeneralException goes to ReThrowException and every other exception to
                // GenerateException, both tagged with this method's name; the same pattern recurs
                // in the non-event methods below.
                ExceptionHelp.ReThrowException(this, "ModPosEnabled", ex);
            }
            catch (Exception ex2)
            {
                ExceptionHelp.GenerateException(this, "ModPosEnabled", ex2);
            }

            // Returns the value computed above, or false when an exception interrupted the checks
            // before it was set.
            return flag;
        }

        /// <summary>
        /// Called when the user have clicked on the MODPOS menu option on the
        /// edit menu.
        /// </summary>
        /// <param name="sender">Who sender the event.</param>
        /// <param name="e">Eventhandler.</param>
        private void CmdBarItemModPos_Click(object sender, EventArgs e)
        {
            try
            {
                // The selection is read once, so the visibility test and the dialog both use the
                // same TextPos.
                var selectedText = this._tpsCtrlRapidEditor.SelectedText;
                if (selectedText != null)
                {
                    // The start row counts as visible when it lies in the range from TopRow up to,
                    // but not including, TopRow + NumberOfVisibleRows. For example, with TopRow 10
                    // and 8 visible rows, rows 10 to 17 open the dialog directly, while row 18
                    // gets the scroll prompt instead.
                    if (selectedText.StartRow >= this._tpsCtrlRapidEditor.TopRow &&
                        selectedText.StartRow < this._tpsCtrlRapidEditor.TopRow +
                                                this._tpsCtrlRapidEditor.NumberOfVisibleRows)
                    {
                        this.OpenModPosDlg(selectedText);
                    }
                    else
                    {
                        // The two button captions are loaded once and cached in the field;
                        // OnModPosPositionNotVisible_Closed compares the pressed button's caption
                        // with element 0 to detect Scroll.
                        if (this._strArrScrollCancel == null)
                        {
                            this._strArrScrollCancel = new string[2];
                            this._strArrScrollCancel[0] =
                                Resources.Manager.GetString("COMMON_TXT_SCROLL");
                            this._strArrScrollCancel[1] =
                                Resources.Manager.GetString("COMMON_TXT_CANCEL");
                        }

                        // The selection is passed as the message box state, so the close handler
                        // scrolls to the row that was selected when the command was clicked.
                        GTPUMessageBox.Show(this,
                            new MessageBoxEventHandler(this.OnModPosPositionNotVisible_Closed),
                            Resources.Manager.GetString("VIEWRCO_TXT_NOVISMODPOS"),
                            Resources.Manager.GetString("VIEWRCO_TXT_NOVISMODPOSCAP"),
                            MessageBoxIcon.Exclamation,
                            this._strArrScrollCancel, new object[1] {selectedText});
                    }
                }
                else
                {
                    // With no selection, an error box is shown and nothing is modified.
                    GTPUMessageBox.Show(this,
                        new MessageBoxEventHandler(this.MessageBox_Closed),
                        Resources.Manager.GetString("VIEWRCO_TXT_ERRMODPOS"),
                        Resources.Manager.GetString("VIEWRCO_TXT_ERRMODPOSCAPTION"),
                        MessageBoxIcon.Asterisk,
                        MessageBoxButtons.OK);
                }
            }
            catch (Exception ex)
            {
                // Being an event handler, it hands exceptions to HandleException rather than
                // rethrowing them to the UI loop.
                ExceptionHelp.HandleException(this, "CmdBarItemModPos_Click", ex);
            }
        }

        /// <summary>
        /// Opens the ModPos dialog and if there are something that 
        /// can be ModPosed it will be submitted to the dialog.
        /// </summary>
        /// <param name="selectedText">Position of the text to ModPos</param>
        private void OpenModPosDlg(TextPos selectedText)
        {
            try
            {
                // Rebuilds the position against the current module's Info, keeping the same start
                // and end rows and columns, so the module queries below resolve against that
                // module.
                selectedText = new TextPos(this.CtrlServer.Module.Info,
                    selectedText.StartRow, selectedText.StartColumn, selectedText.EndRow,
                    selectedText.EndColumn);
                // There are three paths. A range with ModPos objects gets the position dialog
                // (else branch). A constant declaration gets a target-string or symbol dialog. Any
                // other declaration goes to the array-element editor, or to an error box if it is
                // not an array.
                if (!this.CtrlServer.Module.ContainsModPosObjects(selectedText))
                {
                    if (CtrlServer.Module.GetObject(
                        this._tpsCtrlRapidEditor.SelectedText,
                        ObjectDestination.DestinationOnDeclaration).Type ==
                        ObjectType.Constant)
                    {
                        // For an aggregate constant, the value is written inline as a literal, so
                        // the dialog works on a target string fetched from the task instead of on
                        // a symbol.
                        if (this._tpsCtrlRapidEditor.SelectedObject.ExpressionType ==
                            ObjectExpType.Aggregate)
                        {
                            var targetString = string.Empty;

                            // A jointtarget gets the joint-target string; every other data type,
                            // robtarget in the cases ModPosEnabled allows, gets the robtarget
                            // string.
                            if (this._tpsCtrlRapidEditor.SelectedObject.DataType == "jointtarget")
                            {
                                targetString = CtrlServer.Task.GetJointTargetString();
                            }
                            else
                            {
                                targetString = CtrlServer.Task.GetRobTargetString();
                            }

                            // The dialog is built from the selection together with the stored tool
                            // and work-object fields.
                            this._tpsCtrlModPos =
                                new TpsCtrlModPos(selectedText,
                                    this._modPosTool,
                                    this._modPosWobj);

                            this._tpsCtrlModPos.AllowDeactivatedTask = true;
                            this._tpsCtrlModPos.ActiveRapidScope(
                                CtrlServer.Task.Info,
                                CtrlServer.Module.Info,
                                CtrlServer.RoutineInfo);

                            // Exactly one of the two close handlers is subscribed. Both read the
                            // error code, dispose the dialog and null _tpsCtrlModPos, so the field
                            // is released when the dialog closes.
                            if (this.makeModPosWithoutConfirm)
                            {
                                this._tpsCtrlModPos.Closed +=
                                    this.tpsCtrlModPos_ClosedWithoutConfirm;
                            }
                            else
                            {
                                this._tpsCtrlModPos.Closed +=
                                    this.tpsCtrlModPos_Closed;
                            }

                            // The last argument asks for confirmation only when without-confirm
                            // mode is off.
                            this._tpsCtrlModPos.ModPosOnTargetString(this.Parent,
                                targetString,
                                !this.makeModPosWithoutConfirm);
                        }
                        else
                        {
                            // A non-aggregate constant is addressed through the symbol URL of the
                            // selection, so the dialog modifies the declared symbol.
                            this._tpsCtrlModPos =
                                new TpsCtrlModPos(
                                    CtrlServer.Module.GetSymbol(selectedText).SymbolUrl);

                            this._tpsCtrlModPos.ActiveRapidScope(
                                CtrlServer.Task.Info,
                                CtrlServer.Module.Info,
                                CtrlServer.RoutineInfo);

                            this._tpsCtrlModPos.AllowDeactivatedTask = true;
                            if (this.makeModPosWithoutConfirm)
                            {
                                this._tpsCtrlModPos.Closed +=
                                    this.tpsCtrlModPos_ClosedWithoutConfirm;
                            }
                            else
                            {
                                this._tpsCtrlModPos.Closed += this.tpsCtrlModPos_Closed;
                            }

                            this._tpsCtrlModPos.ModPosOnSymbolUrl(Parent, 
                                !this.makeModPosWithoutConfirm);
                        }
                    }
                    else
                    {
                        // A declaration that is not a constant is handled only if it is an array;
                        // a scalar gets the same error box as a missing selection.
                        var info =
                            new RapidDataInfo(
                                CtrlServer.Module.GetSymbol(selectedText));

                        if (info.IsArray)
                        {
                            // Any previous array-element editor is disposed before the new one
                            // replaces it, so the field never holds two instances.
                            if (this.rdArrElements != null)
                            {
                                this.rdArrElements.Dispose();
                                this.rdArrElements = null;
                            }

                            this.rdArrElements = new TpsCtrlRapidDataArrayElements();
                            // The close handler is subscribed before Init and ShowMe, so
                            // rdArrElements_Closed can refresh the program and release the field
                            // when the editor closes.
                            this.rdArrElements.Closed += new EventHandler(this.rdArrElements_Closed);
                            rdArrElements.Init(info);
                            rdArrElements.ShowMe(this.Parent);
                        }
                        else
                        {
                            GTPUMessageBox.Show(this,
                                new MessageBoxEventHandler(this.MessageBox_Closed),
                                Resources.Manager.GetString("VIEWRCO_TXT_ERRMODPOS"),
                                Resources.Manager.GetString("VIEWRCO_TXT_ERRMODPOSCAPTION"),
                                MessageBoxIcon.Asterisk,
                                MessageBoxButtons.OK);
                        }
                    }
                }
                else
                {
                    // The selected range contains ModPos objects, so the position dialog works on
                    // the range with the stored tool and work object.
                    this._tpsCtrlModPos =
                        new TpsCtrlModPos(selectedText,
                            this._modPosTool,
                            this._modPosWobj);

                    this._tpsCtrlModPos.ActiveRapidScope(
                        CtrlServer.Task.Info,
                        CtrlServer.Module.Info,
                        CtrlServer.RoutineInfo);

                    this._tpsCtrlModPos.AllowDeactivatedTask = true;
                    // While the task's motion pointer state is Forward, the dialog's ModPos-all
                    // option is turned off.
                    if (CtrlServer.Task.MotionPointerState == TaskMotionState.Forward)
                    {
                        this._tpsCtrlModPos.AllowModPosAll = false;
                    }

                    // Without confirmation, ModPosWithOutConfirm applies the change directly;
                    // otherwise ShowMe displays the dialog and the user confirms.
                    if (this.makeModPosWithoutConfirm)
                    {
                        this._tpsCtrlModPos.Closed +=
                            this.tpsCtrlModPos_ClosedWithoutConfirm;
                        this._tpsCtrlModPos.ModPosWithOutConfirm(Parent);
                    }
                    else
                    {
                        this._tpsCtrlModPos.Closed += this.tpsCtrlModPos_Closed;
                        this._tpsCtrlModPos.ShowMe(Parent);
                    }
                }
            }
            catch (GeneralException ex)
            {
                // On failure, any partly set-up dialog is disposed and the field cleared, so a
                // later close handler or call does not act on a half-initialised instance.
                if (this._tpsCtrlModPos != null)
                {
                    this._tpsCtrlModPos.Dispose();
                }

                this._tpsCtrlModPos = null;
                ExceptionHelp.ReThrowException(this, "OpenModPosDlg", ex);
            }
            catch (Exception ex2)
            {
                if (this._tpsCtrlModPos != null)
                {
                    this._tpsCtrlModPos.Dispose();
                }

                this._tpsCtrlModPos = null;
                ExceptionHelp.GenerateException(this, "OpenModPosDlg", ex2);
            }
        }

        /// <summary>
        /// Runs when the array-element editor closes. It reloads the program view, clears
        /// UpdatedNeeded, reselects the object at its start row and column so the editor shows the
        /// changed data, and then releases the editor.
        /// </summary>
        void rdArrElements_Closed(object sender, EventArgs e)
        {
            try
            {
                // OnProgramChanged is called directly with null arguments, and UpdatedNeeded is
                // cleared after it.
                this.OnProgramChanged(null, null);
                this.CtrlServer.UpdatedNeeded = false;
                this._tpsCtrlRapidEditor.SelectRapidObject(
                    this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow,
                    this._tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);

                this.rdArrElements.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "rdArrElements_Closed", ex);
            }
            finally
            {
                // The finally block runs on both success and failure, so the field is always null
                // when the handler returns.
                if (this.rdArrElements != null)
                {
                    this.rdArrElements.Dispose();
                }

                this.rdArrElements = null;
            }
        }

        /// <summary>ModPos without any confirmation</summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tpsCtrlModPos_ClosedWithoutConfirm(object sender, EventArgs e)
        {
            try
            {
                // The same refresh sequence as after a confirmed ModPos, but run unconditionally
                // because no dialog result is offered in this mode.
                this.OnProgramChanged(null, null);
                this.CtrlServer.UpdatedNeeded = false;
                this._tpsCtrlRapidEditor.SelectRapidObject(
                    this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow,
                    this._tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);

                // The error code is read before Dispose, because the dialog is not touched once it
                // is disposed.
                int errorcode = this._tpsCtrlModPos.ModPosErrorCode;
                this._tpsCtrlModPos.Dispose();

                // The first of these two codes makes the instruction's tooldata argument be
                // replaced with the active tool, and the second its wobjdata argument with the
                // active work object; any other code causes no rewrite.
                if (errorcode == unchecked((int)0xC004A800))
                {
                    replaceInstructionData("tooldata");
                }
                else if (errorcode == unchecked((int)0xC004A801))
                {
                    replaceInstructionData("wobjdata");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "tpsCtrlModPos_ClosedWithoutConfirm", ex);
            }
            finally
            {
                // Clears the shared field on every exit, so the next OpenModPosDlg starts from
                // null.
                if (this._tpsCtrlModPos != null)
                {
                    this._tpsCtrlModPos.Dispose();
                }

                this._tpsCtrlModPos = null;
            }
        }


        /// <summary>Called after the closing of the TpsCtrlModPos dialog.</summary>
        /// <remarks>Used to update the UI (Programeditor).</remarks>
        /// <param name="sender">Who sended the event.</param>
        /// <param name="e">Eventhandler.</param>
        private void tpsCtrlModPos_Closed(object sender, EventArgs e)
        {
            try
            {
                // The program view is refreshed only when the dialog closed with OK; on any other
                // result the editor is left as it was.
                if (this._tpsCtrlModPos.DialogResult == DialogResult.OK)
                {
                    this.OnProgramChanged(null, null);
                    this.CtrlServer.UpdatedNeeded = false;
                    this._tpsCtrlRapidEditor.SelectRapidObject(
                        this._tpsCtrlRapidEditor.SelectedObject.Position.StartRow,
                        this._tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);
                    // The dialog's check mark becomes the new makeModPosWithoutConfirm value, so
                    // when it is set the next ModPos in this control skips the dialog and uses
                    // tpsCtrlModPos_ClosedWithoutConfirm.
                    this.makeModPosWithoutConfirm = this._tpsCtrlModPos.CheckMark;
                }

                // The error code is checked whatever the dialog result was, so the argument
                // rewrite and the check-mark update also happen after a non-OK close.
                int errorcode = this._tpsCtrlModPos.ModPosErrorCode;

                if (errorcode == unchecked((int)0xC004A800))
                {
                    replaceInstructionData("tooldata");
                    this.makeModPosWithoutConfirm = this._tpsCtrlModPos.CheckMark;
                }
                else if (errorcode == unchecked((int)0xC004A801))
                {
                    replaceInstructionData("wobjdata");
                    this.makeModPosWithoutConfirm = this._tpsCtrlModPos.CheckMark;
                }

                // Dispose here and again in finally; the finally block also nulls the field, even
                // when an exception skipped this line.
                this._tpsCtrlModPos.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "tpsCtrlModPos_Closed", ex);
            }
            finally
            {
                if (this._tpsCtrlModPos != null)
                {
                    this._tpsCtrlModPos.Dispose();
                }

                this._tpsCtrlModPos = null;
            }
        }
        
        /// <summary>Called when the scroll button is pressed on the not position not visible dialog.</summary>
        /// <param name="sender">Who sended the event.</param>
        /// <param name="e">Messageboxhandler.</param>
        private void OnModPosPositionNotVisible_Closed(object sender, MessageBoxEventArgs e)
        {
            try
            {
                // The pressed button is identified by comparing its caption with the cached Scroll
                // caption; Cancel or any other button does nothing.
                if (e.ButtonText == this._strArrScrollCancel[0])
                {
                    TextPos toScrollToPos = null;
                    // The state set in CmdBarItemModPos_Click is used when present; otherwise the
                    // editor's current selection is used.
                    if (e.State is TextPos)
                    {
                        toScrollToPos = e.State as TextPos;
                    }
                    else
                    {
                        toScrollToPos = this._tpsCtrlRapidEditor.SelectedText;
                    }

                    // Only the start row is scrolled into view; the user then issues ModPos again
                    // to open the dialog.
                    this._tpsCtrlRapidEditor.ScrollToRow(toScrollToPos.StartRow);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "OnModPosPositionNotVisible_Closed", ex);
            }
        }
        
        #region replaceToolData
        /// <summary>
        /// Called from tpsCtrlModPos_Closed().
        /// This method will replace the tool data in the selected object
        /// with the active tool. Doesn't support
        /// modules with alternative parameters.
        /// </summary>
        /// <param name="instrDataType"> There are two data types that will work for this method.
        /// "tooldata" and "wobjdata".
        /// </param>
        private void replaceInstructionData(string instrDataType)
        {
            try
            {
                // Defaults to 0, so if no parameter matches instrDataType, the first parameter's
                // argument position is the one replaced.
                int argNoWithAlternativeArguments = 0; // is where "ToolData_object" is located
                TextPos changeArgPos;                  // is where we shall replace Objectstring.
                bool withAlt = false;

                // bring back the changed code to the rapid editor.
                _tpsCtrlRapidEditor.SelectRapidObject(
                    _tpsCtrlRapidEditor.SelectedObject.Position.StartRow,
                    _tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);

                // Fetches the whole statement that holds the selected object, so the instruction
                // and its parameter list can be read from that position.
                ObjectInfo selectedObjectInfo = _commandInterface.GetSelectedObjectStatement(
                    _tpsCtrlRapidEditor.SelectedObject);

                Instruction selectedInstruction = new Instruction(
                    CtrlServer.Module.Info.Url,
                    selectedObjectInfo.Position,
                    CtrlServer.Module);

                //examine if there are alternative arguments in the instruction parameter
                ArgNoMapping[] argNoMappings =
                    new ArgNoMapping[selectedInstruction.Info.Parameters.Length];

                // Counts argument numbers in the way GetTextPosFromArgumentNr sees them. Each
                // parameter takes the current count, and the count advances only if its
                // AlternativeParNo is 0 or 1, so a parameter after an alternative numbered 2 or
                // more shares that alternative's number. For example, alternative numbers 0, 1, 2,
                // 0 give argument numbers 1, 2, 3, 3.
                int index = 1;
                // The loop stops at the first parameter whose data type matches the request.
                // withAlt records whether that parameter belongs to an alternative group
                // (AlternativeParNo of 1 or more); mapping entries after the break are left at
                // their defaults.
                for (int i = 0; i < selectedInstruction.Info.Parameters.Length; i++)
                {
                    argNoMappings[i].argNo = index;
                    argNoMappings[i].dataType =
                        selectedInstruction.Info.Parameters[i].DataType;
                    if (selectedInstruction.Info.Parameters[i].AlternativeParNo <= 1)
                    {
                        index++;
                    }

                    if (selectedInstruction.Info.Parameters[i].DataType == instrDataType)
                    {
                        argNoWithAlternativeArguments = i;
                        if (selectedInstruction.Info.Parameters[i].AlternativeParNo >= 1)
                        {
                            withAlt = true;
                            break;
                        }

                        withAlt = false;
                        break;
                    }
                }

                //Caution!!! Alternative arguments will mess up Changing Argument numbers
                changeArgPos = CtrlServer.Module.GetTextPosFromArgumentNr(
                    _tpsCtrlRapidEditor.SelectedObject.Position,
                    argNoMappings[argNoWithAlternativeArguments].argNo);

                // The jogging object is created only to read the active tool or work object name,
                // and the using block disposes it once the text is replaced.
                using (Jogging jc = Jogging.CreateDclJogging())
                {
                    // replace data
                    if (instrDataType == "tooldata")
                    {
                        // Silently replaces the whole argument text with the active tool name,
                        // with no query to the user.
                        CtrlServer.Module.SetText(
                            changeArgPos,
                            jc.ActiveTool,
                            ReplaceMode.Replace,
                            QueryMode.Silent);
                    }
                    else if (instrDataType == "wobjdata")
                    {
                        //When the tv is visible the third argument  "tv" comes in after
                        //First argument "wobj".  Example MoveL p10,v1000,WOBJ,fine,tool;
                        //Here the "wobj" -> WOBJ is the third argument due to the alternative eg "tv"
                        //But GetTextPosFromArgumentNr() will think it's the fifth argument 
                        //This is why we need to do some patching when replacing "wobj" if tv is visible
                        if (withAlt)
                        {
                            // Only the start column is shifted; the start row, end row and end
                            // column of the located argument are kept.
                            CtrlServer.Module.SetText(
                                new TextPos(
                                changeArgPos.StartRow,
                                changeArgPos.StartColumn + 6,
                                changeArgPos.EndRow,
                                changeArgPos.EndColumn),
                                jc.ActiveWorkObject,
                                ReplaceMode.Replace,
                                QueryMode.Silent);
                        }
                        else
                        {
                            CtrlServer.Module.SetText(
                                changeArgPos,
                                jc.ActiveWorkObject,
                                ReplaceMode.Replace,
                                QueryMode.Silent);
                        }
                    }
                }

                // Reselects the object so the editor's selection matches the rewritten text before
                // the program-changed notification.
                _tpsCtrlRapidEditor.SelectRapidObject(
                    _tpsCtrlRapidEditor.SelectedObject.Position.StartRow,
                    _tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);
                OnProgramChanged(null, null);
                // The menu item is disabled first and then re-evaluated against the new text, so
                // it stays off whenever ModPosEnabled returns false or fails.
                _miModPos.Enabled = false;
                _miModPos.Enabled = ModPosEnabled();
            }
            catch (GeneralException ex)
            {
                // Rethrows with this method's name, so the close handler that called it reports
                // the failure through HandleException.
                ExceptionHelp.ReThrowException(this, "replaceInstructionData", ex);
            }
            catch (Exception ex2)
            {
                ExceptionHelp.GenerateException(this, "replaceInstructionData", ex2);
            }
        }

        #endregion

        /// <summary>
        /// Changes text in hideDecl cmdBarItem.
        /// </summary>
        /// <param name="bUpdateRapidEditor">If true call _tpsCtrlRapidEditor.ProgramChanged();</param>
        private void UpdateHideDeclCmdBarItem(bool bUpdateRapidEditor)
        {
            // Tracks whether the caption actually changes, so the editor is refreshed only on a
            // real switch and not on every call.
            bool bCallRefreshEditor = false;

            try
            {
                // When text is hidden, the item offers the show-declarations caption; otherwise it
                // offers the hide-declarations caption.
                if (this._tpsCtrlRapidEditor.TextBoxSettings.HideText)
                {
                    if (this._miDecl.Text !=
                        Resources.Manager.GetString("VIEWRCO_TXT_CMDSHOWDECL"))
                    {
                        bCallRefreshEditor = true;
                    }

                    //Changes text in launch bar.
                    this._miDecl.Text =
                        Resources.Manager.GetString("VIEWRCO_TXT_CMDSHOWDECL");
                }
                else
                {
                    if (this._miDecl.Text !=
                        Resources.Manager.GetString("VIEWRCO_TXT_CMDHIDEDECL"))
                    {
                        bCallRefreshEditor = true;
                    }

                    //Changes text in launch bar.
                    this._miDecl.Text =
                        Resources.Manager.GetString("VIEWRCO_TXT_CMDHIDEDECL");
                }

                // The editor is refreshed only if the caller asked for it, the caption changed,
                // and no service routine is executing.
                if (bUpdateRapidEditor)
                {
                    if (bCallRefreshEditor && !CtrlServer.ExecuteServiceRoutine)
                    {
                        this._tpsCtrlRapidEditor.ProgramChanged(null, null);
                    }
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "UpdateHideDeclCmdBarItem", ex);
            }
            catch (Exception ex2)
            {
                ExceptionHelp.GenerateException(this, "UpdateHideDeclCmdBarItem", ex2);
            }
        }

        /// <summary>cmdBarItemHotEdit_Click</summary>
        /// <param name="sender">Who sended the event</param>
        /// <param name="e">The click event</param>
        private void CmdBarItemHotEdit_Click(object sender, EventArgs e)
        {
            try
            {
                // Flips the editor's HideText setting, then lets UpdateHideDeclCmdBarItem change
                // the caption and refresh the editor if it changed.
                this._tpsCtrlRapidEditor.TextBoxSettings.HideText =
                    !this._tpsCtrlRapidEditor.TextBoxSettings.HideText;
                UpdateHideDeclCmdBarItem(true);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "CmdBarItemHotEdit_Click", ex);
            }
        }
        #region Templates

        /// <summary>Adds a PROCALL template from the ProcCall wizard.</summary>
        /// <param name="tp">The textposition get from RAPID after the template was added to the program.</param>
        private void AddProcCall(TextPos tp)
        {
            // Kept in a local so the catch blocks can dispose a partly built wizard; after a
            // successful ShowMe, the wizard's lifetime is left to ProcCallWiz_Closed.
            TpsCtrlProcCallWizard tpcw = null;

            try
            {
                tpcw = new TpsCtrlProcCallWizard(CtrlServer.Rapid, CtrlServer.Module, tp);
                tpcw.Init();
                tpcw.Closed += new EventHandler(ProcCallWiz_Closed);
                tpcw.ShowMe(this);
            }
            catch (GeneralException ex)
            {
                if (tpcw != null)
                {
                    tpcw.Dispose();
                }

                tpcw = null;
                
                ExceptionHelp.ReThrowException(
                    this,
                    "ShowProcCallWizard",
                    ex);
            }
            catch (Exception ex2)
            {
                if (tpcw != null)
                {
                    tpcw.Dispose();
                }

                tpcw = null;
                
                ExceptionHelp.GenerateException(
                    this,
                    "ShowProcCallWizard",
                    ex2);
            }
        }

        /// <summary>Adds an ASSIGNMENT rapid statement templates</summary>
        /// <param name="tp">The textposition get from RAPID after the template was added to the program.</param>
        private void AddAssigment(TextPos tp)
        {
            try
            {
                // Describes assignment as a pseudo-instruction with a single num parameter and the
                // template "<VAR>:= <EXP>;", which the change-instruction dialog fills in.
                InstructionInfo assignmentInfo = new InstructionInfo();
                assignmentInfo.Name = ":=";
                assignmentInfo.Parameters = new InstructionParameter[1];
                assignmentInfo.Parameters[0] = new InstructionParameter("", true, "num", "<VAR>:= <EXP>;", 0, "RAPID/num");

                // Stored in the shared _changeInstructionDialog field, which the RETURN and RAISE
                // dialogs also use with the same close handler, so only one such dialog is tracked
                // at a time.
                _changeInstructionDialog = new TpsCtrlChangeInstruction(assignmentInfo, tp, 
                    CtrlServer.Module.Info, 0);
                _changeInstructionDialog.Closed += new EventHandler(ChangeInstructionDialog2_Closed);
                _changeInstructionDialog.ShowMe(this);

                // The dialog becomes the server's active control, and UpdatedNeeded is cleared
                // while it is open.
                CtrlServer.ActiveControl = _changeInstructionDialog;
                CtrlServer.UpdatedNeeded = false;
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(this, "AddAssigment", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "AddAssigment", ex);
            }
        }

        /// <summary>
        /// Return statement, only available in functions.
        /// If the data type is empty use the keyword template.
        /// The dialog wont work if data type is void.
        /// </summary>
        /// <param name="tp">
        /// The textposition get from RAPID after the template was added to the program.
        /// </param>
        private void AddReturnStatement(TextPos tp)
        {
            Routine routine = null;

            try
            {
                // A RoutineInfo is rebuilt from the current routine URL and wrapped in a Routine,
                // which the finally block disposes whatever path is taken.
                RoutineInfo ri =
                    RoutineInfo.CreateFromUrl(this.CtrlServer.RoutineInfo.Url);
                routine = new Routine(ri, CtrlServer.Module);

                // A null or empty data type means the routine returns nothing, so a plain RETURN
                // keyword template is inserted at the selected object instead of opening the
                // dialog.
                if (routine.Properties.DataType == null ||
                    routine.Properties.DataType == string.Empty)
                {
                    TextCollection tc = _commandInterface.GenerateKeywordTemplate("RETURN",
                        _tpsCtrlRapidEditor.SelectedObject.Position);

                    InsertInstruction(ReplaceMode.AtPosition, tc);
                }
                else
                {
                    InstructionInfo returnInfo = new InstructionInfo();
                    returnInfo.Name = "RETURN";
                    returnInfo.Parameters = new InstructionParameter[1];
                    // The parameter type and its "RAPID/" URL come from the routine's data type;
                    // for example, a num function gives "num" and "RAPID/num".
                    returnInfo.Parameters[0] = new InstructionParameter("RETURN", true, routine.Properties.DataType, "RETURN <EXP>;", 0, "RAPID/" + routine.Properties.DataType);

                    _changeInstructionDialog = new TpsCtrlChangeInstruction(returnInfo, tp,
                        this.CtrlServer.Module.Info, 0);
                    _changeInstructionDialog.Closed += new EventHandler(ChangeInstructionDialog2_Closed);
                    _changeInstructionDialog.ShowMe(this);

                    CtrlServer.ActiveControl = _changeInstructionDialog;
                    CtrlServer.UpdatedNeeded = false;
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(
                    this, "AddReturnStatement", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(
                    this, "AddReturnStatement", ex);
            }
            finally
            {
                if (routine != null)
                {
                    routine.Dispose();
                }

                routine = null;
            }
        }

        /// <summary>
        /// Raise statement.
        /// If the position is inside the error handler the raise keyword is added,
        /// otherwise the dialog asks for the error number.
        /// </summary>
        /// <param name="tp">
        /// The textposition get from RAPID after the template was added to the program.
        /// </param>
        private void AddRaiseStatement(TextPos tp)
        {
            // Defaults to true; if the error-handler lookup fails with the one tolerated code,
            // this value stands and the dialog asking for an error number is shown.
            bool bHasError = true;

            try
            {
                TextPos errorHandlerPos = null;
                try
                {
                    // Looks up where the current routine's error handler starts, returned through
                    // errorHandlerPos.
                    CtrlServer.Module.GetObjectListExt(CtrlServer.RoutineInfo.Url,
                        RobObjectListType.RoutineErrorHandler,
                        out errorHandlerPos);
                    // True only when an error handler exists and the template row is above it. For
                    // example, with the handler at row 40, a template at row 25 opens the dialog,
                    // while one at row 45, or one in a routine whose lookup returned no position,
                    // gets the bare RAISE keyword.
                    bHasError = (errorHandlerPos != null && tp.StartRow < errorHandlerPos.StartRow);
                }
                catch (GeneralException ex)
                {
                    // Every other GeneralException from the lookup is rethrown with an added
                    // message; the matching code is swallowed.
                    if (ex.HResult != unchecked((int)0xC0048405))
                    {
                        ExceptionHelp.ReThrowException(
                            this, "AddRaiseStatement", ex, "Could not get position of ERROR handler!");
                    }
                }

                if (bHasError)
                {
                    // The RAISE pseudo-instruction takes one errnum expression using the template
                    // "RAISE <EXP>;".
                    InstructionInfo raiseInfo = new InstructionInfo();
                    raiseInfo.Name = "RAISE";
                    raiseInfo.Parameters = new InstructionParameter[1];
                    raiseInfo.Parameters[0] = new InstructionParameter("RAISE", true, "errnum", "RAISE <EXP>;", 0, "RAPID/errnum");

                    _changeInstructionDialog = new TpsCtrlChangeInstruction(raiseInfo, tp, 
                        this.CtrlServer.Module.Info, 0);
                    _changeInstructionDialog.Closed += new EventHandler(ChangeInstructionDialog2_Closed);
                    _changeInstructionDialog.ShowMe(this);

                    CtrlServer.ActiveControl = _changeInstructionDialog;
                    CtrlServer.UpdatedNeeded = false;
                }
                else
                {
                    // Inside an error handler (or with no handler position), RAISE is added as a
                    // bare keyword with no argument.
                    AddKeyWordStatement("RAISE");
                }
            }
            catch (GeneralException ex)
            {
                ExceptionHelp.ReThrowException(
                    this, "AddRaiseStatement", ex);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(
                    this, "AddRaiseStatement", ex);
            }
        }

        #endregion

        /// <summary>
        /// Loads the Above, Below and Cancel captions once into _strArrAboveOrBelow; later calls
        /// keep the cached array, so the captions are not re-read from resources.
        /// </summary>
        private void LoadButtonsText()
        {
            try
            {
                if (this._strArrAboveOrBelow == null)
                {
                    this._strArrAboveOrBelow = new string[3];
                    this._strArrAboveOrBelow[0] =
                        Resources.Manager.GetString("COMMON_TXT_ABOVE");
                    this._strArrAboveOrBelow[1] =
                        Resources.Manager.GetString("COMMON_TXT_BELOW");
                    this._strArrAboveOrBelow[2] =
                        Resources.Manager.GetString("COMMON_TXT_CANCEL");
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(
                    this, "LoadButtonsText", ex);
            }
        }
    }
}
