/*
 * Inserts RAPID statements picked from an instruction picklist into the program shown in the
 * editor. A button click is routed by name to procedure-call, assignment, return, raise or keyword
 * handling; otherwise a template is built from the instruction data. A template that still holds
 * <ARG> or <EXP> placeholders opens a change-instruction dialog, and the dialog's close handler
 * assembles the final text plus any declarations. When the selection is a first statement that is
 * not an argument, symbol, keyword or instruction, a message box asks where the new code goes, and
 * its handler does the insertion. The insertions shown here go through InsertInstruction, which
 * reads the shared _argumentSelectIndex to place the cursor and then resets it to -1.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.GTPU.Windows;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.RW.Controls.RapidTextBox;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Collections;
using CultureInfo = System.Globalization.CultureInfo;
using System.Windows.Forms;
namespace DRAVEVIO.Robotics.Tps.Controls {
	public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects {
		/// <summary>
		/// Inserts the template for a keyword statement at the selection, or defers the insertion
		/// to the placement prompt.
		/// </summary>
		private void AddKeyWordStatement(string stName) {
			try {
				// The check is true when either the selected object or the statement that encloses
				// it reports First.
				bool first = _tpsCtrlRapidEditor.SelectedObject.First || _commandInterface.GetSelectedObjectStatement(_tpsCtrlRapidEditor.SelectedObject).First;
				// In this case nothing is inserted yet. The keyword name is passed as the
				// message-box state, and MsgBox_AddKeyword regenerates the template once the user
				// picks a button.
				if (first && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.InstructionArgument && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Symbol && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Keyword && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Instruction) {
					// Runs before each placement prompt that receives _strArrAboveOrBelow. The
					// prompt handlers compare the pressed button against entries of that same
					// array.
					LoadButtonsText();
					GTPUMessageBox.Show(this, MsgBox_AddKeyword, Resources.Manager.GetString("VIEWRCO_TXT_ADDINSTRABOVE"), Resources.Manager.GetString("VIEWRCO_TXT_CMDADDINSTR"), Resources.Manager.GetImage("tpu-information32.png"), _strArrAboveOrBelow, out CtrlServer.MsgBox, stName);
					return;
				}
				// Otherwise the generated template replaces the current selection directly.
				TextCollection instructionText = _commandInterface.GenerateKeywordTemplate(stName, _tpsCtrlRapidEditor.SelectedObject.Position);
				InsertInstruction(ReplaceMode.Replace, instructionText);
				// Uses an invariant-culture lowercase comparison, so for example "IF" and "If"
				// both take the branch below.
				string lowerStName = stName.ToLower(CultureInfo.InvariantCulture);
				TextPos endPosition = null;
				// After an IF is inserted, the children of the object at the selected position are
				// asked for the condition expression so the cursor can move onto it.
				if (lowerStName == "if") {
					try {
						endPosition = ((ObjectChildrenIfStatement)CtrlServer.Module.GetObjectChildren(_tpsCtrlRapidEditor.SelectedObject.Position)).GetExpression();
					} catch (Exception ex) {
						// An InvalidOperationException is only traced. endPosition then stays null
						// and the cursor is left where insertion put it.
						if (ex is InvalidOperationException) {
							ExceptionHelp.TraceHandledSystemExceptions(this, "AddKeyWordStatement", ex);
						} else {
							ExceptionHelp.GenerateException(this, "AddKeyWordStatement", ex);
						}
					}
				} else if (lowerStName == "compact if") {
					try {
						endPosition = ((ObjectChildren)CtrlServer.Module.GetObjectChildren(_tpsCtrlRapidEditor.SelectedObject.Position)).GetExpression();
					} catch (Exception ex2) {
						if (ex2 is InvalidOperationException) {
							ExceptionHelp.TraceHandledSystemExceptions(this, "AddKeyWordStatement", ex2);
						} else {
							ExceptionHelp.GenerateException(this, "AddKeyWordStatement", ex2);
						}
					}
				}
				// Both null and TextPos.Empty mean there is no expression to select.
				if (endPosition != null && endPosition != TextPos.Empty) {
					_tpsCtrlRapidEditor.SelectRapidObject(endPosition.StartRow, endPosition.StartColumn, true);
					// Passes the type of the newly selected expression to ChangeInstruction, so
					// editing continues on the condition.
					ChangeInstruction(_tpsCtrlRapidEditor.SelectedObject.Type);
				}
			} catch (GeneralException ex3) {
				// GeneralException is rethrown through the helper; any other exception is wrapped
				// by GenerateException, the same pattern as the other private helpers here.
				ExceptionHelp.ReThrowException(this, "AddKeyWordStatement", ex3);
			} catch (Exception ex4) {
				ExceptionHelp.GenerateException(this, "AddKeyWordStatement", ex4);
			}
		}

		/// <summary>
		/// Click handler for a picklist button. It dispatches on the instruction name, and errors
		/// are shown to the user rather than propagated.
		/// </summary>
		private void AddInstrPicklistButtonClicked(object sender, EventArgs EventArgs) {
			// Set before the try block so the catch blocks can name the instruction. It is still
			// empty if the failure happens before the name is read.
			string text = string.Empty;
			try {
				// Every insertion path uses the selected object's position, so with no selection
				// the user only gets a notice.
				if (_tpsCtrlRapidEditor.SelectedObject == null) {
					GTPUMessageBox.Show(this, MessageBox_Closed, Resources.Manager.GetString("VIEWRCO_TXT_NOSELECTION"), Resources.Manager.GetString("VIEWRCO_TXT_INSERTCAPTION"), MessageBoxIcon.Asterisk, MessageBoxButtons.OK);
					return;
				}
				// Stores the statement-list extent from before the change.
				// ChangeInstructionDialog2_Closed compares it with the new extent to shift the
				// selection's rows.
				CtrlServer.PrevSmtListExtension = _commandInterface.GetStatementListExtension();
				// sender must be a PicklistButton whose Tag is a ButtonInfo. Otherwise the cast
				// throws and the generic insert-error message is shown.
				PicklistButton obj = (PicklistButton)sender;
				ButtonInfo buttonInfo = (ButtonInfo)obj.Tag;
				PickListInstruction instructionData = buttonInfo.InstructionData;
				text = instructionData.Name;
				string lowerCaseName = instructionData.Name.ToLower(CultureInfo.InvariantCulture);
				// A procedure call is checked before the KeyWord flag, so it takes the wizard path
				// whatever that flag says.
				if (lowerCaseName == "proccall") {
					AddProcCall(_tpsCtrlRapidEditor.SelectedObject.Position);
					return;
				}
				// Keyword entries are dispatched by lowercase name. Unknown names fall back to
				// AddKeyWordStatement with the original casing.
				if (instructionData.KeyWord) {
					switch (lowerCaseName) {
					case ":=":
						AddAssigment(_tpsCtrlRapidEditor.SelectedObject.Position);
						break;
					case "return":
						AddReturnStatement(_tpsCtrlRapidEditor.SelectedObject.Position);
						break;
					case "raise":
						AddRaiseStatement(_tpsCtrlRapidEditor.SelectedObject.Position);
						break;
					default:
						AddKeyWordStatement(instructionData.Name);
						break;
					}
					return;
				}
				// Reset before template generation, which may set it by ref to an argument index.
				// SelectArgumentOfIndex only moves the cursor when the value is greater than 0.
				_argumentSelectIndex = -1;
				TextCollection instructionText = CtrlServer.Module.GenerateInstructionTemplate(instructionData, _tpsCtrlRapidEditor.SelectedObject.Position, ref _argumentSelectIndex);
				CheckInstructionTextForEmptyArguments(instructionText, instructionData, _tpsCtrlRapidEditor.SelectedObject);
			} catch (GeneralException ex) {
				// One specific HResult selects its own message. Any other error formats the
				// generic message with the instruction name, for example "" if the name was never
				// read.
				string errorText = ((ex.HResult == -1073436650) ? Resources.Manager.GetString("VIEWRCO_TXT_ERRINSERTNOTCALIB") : string.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRINSERT"), text));
				GTPUMessageBox.Show(this, MessageBox_Closed, errorText, Resources.Manager.GetString("VIEWRCO_TXT_INSERTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "AddInstrPicklistButtonClicked", ex);
			} catch (Exception e) {
				string errorText = string.Format(Resources.Manager.GetString("VIEWRCO_TXT_ERRINSERT"), text);
				GTPUMessageBox.Show(this, MessageBox_Closed, errorText, Resources.Manager.GetString("VIEWRCO_TXT_INSERTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
				ExceptionHelp.HandleException(this, "AddInstrPicklistButtonClicked", e);
			}
		}

		/// <summary>
		/// Returns the dimension of one parameter of the procedure `name`, or 0 when the procedure
		/// or parameter can't be resolved. It first searches BaseLocal under "/RAPID", then does a
		/// GlobalForChecking search scoped to the module's own URL.
		/// </summary>
		private int GetArgumentDimension(string name, RapidRulesArgument arg) {
			int dim = 0;
			try {
				SearchPropertiesLimited sp = default(SearchPropertiesLimited);
				SearchPropertiesLimited.ResetSearchProperties(out sp);
				sp.Method = SymbolSearchMethod.BaseLocal;
				sp.Types = SymbolType.Procedure;
				RobSymbolDynamic[] symbolArray = CtrlServer.Rapid.SearchSymbolsAndGetProperties(sp, string.Empty, name, "/RAPID");
				if (symbolArray.Length < 1) {
					sp.Method = SymbolSearchMethod.GlobalForChecking;
					// The scope keeps the module URL from "/RAPID" onward. For example,
					// "ctrl/RAPID/T1/M1" gives "/RAPID/T1/M1". If the URL has no "/RAPID", the
					// second search is skipped.
					int moduleEndPos = CtrlServer.Module.Info.Url.IndexOf("/RAPID");
					if (moduleEndPos != -1) {
						string objName = CtrlServer.Module.Info.Url.Substring(moduleEndPos);
						symbolArray = CtrlServer.Rapid.SearchSymbolsAndGetProperties(sp, string.Empty, name, objName);
					}
				}
				// Only an exact single match is used; zero or several matches leave dim at 0.
				// Appending "/" plus the argument name addresses the parameter symbol under the
				// procedure's URL.
				if (symbolArray.Length == 1) {
					string url = string.Format("{0}/{1}", symbolArray[0].Url, arg.ArgumentName);
					RobSymbolDynamic filledOutDynWithUrl = CtrlServer.Rapid.GetRobSymbolDynamic(url);
					dim = RobSymbolDynamic.GetDimension(filledOutDynWithUrl);
				}
			} catch (GeneralException ex) {
				ExceptionHelp.ReThrowException(this, "GetArgumentDimension", ex);
			} catch (Exception ex2) {
				ExceptionHelp.GenerateException(this, "GetArgumentDimension", ex2);
			}
			return dim;
		}

		/// <summary>
		/// Looks up a data type by name in the task's "#SYS" scope and returns the first match. It
		/// returns null when nothing is found and also when the search throws, so callers must
		/// handle null instead of catching.
		/// </summary>
		private RobSymbolDynamic GetDatatypeInfo(string datatypeName) {
			RobSymbolDynamic sym = null;
			try {
				SearchPropertiesLimited sp = default(SearchPropertiesLimited);
				SearchPropertiesLimited.ResetSearchProperties(out sp);
				sp.Method = SymbolSearchMethod.BaseLocal;
				sp.AliasEqualToBase = false;
				sp.OnlyUsed = false;
				sp.Types = SymbolType.Typedata;
				RobSymbolDynamic[] symbolArray = CtrlServer.Rapid.SearchSymbolsAndGetProperties(sp, string.Empty, datatypeName, string.Format("{0}/#SYS", CtrlServer.Module.Info.TaskInfo.Url));
				if (symbolArray.Length > 0) {
					sym = symbolArray[0];
				} else {
					NetTrace.Write(string.Format("[TpsCtrlRapidBase].GetDatatypeInfo Could not find RobSymbolDynamic for datatype '{0}'!\n", datatypeName));
				}
			} catch (GeneralException e) {
				ExceptionHelp.TraceHandledSystemExceptions(this, "GetDatatypeInfo", e, string.Format(" Failed to get info for '{0}'. null is returned.", datatypeName));
				return null;
			} catch (Exception exception) {
				ExceptionHelp.TraceHandledSystemExceptions(this, "GetDatatypeInfo", exception, string.Format(" Failed to get info for '{0}'. null is returned.", datatypeName));
				return null;
			}
			return sym;
		}

		/// <summary>
		/// Decides how a generated template gets inserted. Templates with placeholder text open a
		/// change-instruction dialog built from the instruction's argument rules; complete
		/// templates are inserted directly or after the placement prompt.
		/// </summary>
		private void CheckInstructionTextForEmptyArguments(TextCollection instructionText, PickListInstruction picInstr, ObjectInfo selectedObjectInfo) {
			try {
				bool tempArg = false;
				bool tempExp = false;
				// Scans every line of the template, so a placeholder on any line, including
				// declaration lines, triggers the dialog.
				foreach (TextInfo item in instructionText) {
					if (item.Text.IndexOf("<ARG>") >= 0) {
						tempArg = true;
					}
					if (item.Text.IndexOf("<EXP>") >= 0) {
						tempExp = true;
					}
				}
				if (tempArg || tempExp) {
					int defaultArgument = 0;
					string instName = picInstr.InstructionName;
					// Only the part before the first backslash is used as the name for rule
					// generation, so "Abc\Def" becomes "Abc".
					int backslashIndex = picInstr.InstructionName.IndexOf("\\");
					if (backslashIndex > -1) {
						instName = picInstr.InstructionName.Substring(0, backslashIndex);
					}
					RapidRulesArgument[] array = CtrlServer.Module.GenerateInstruction(instName, picInstr.ParameterNumber, picInstr.AlternativeNumber, selectedObjectInfo.Position);
					// defaultArgument counts the arguments before the first one whose symbol name
					// holds a placeholder. That argument gets the placeholder as its DataValue,
					// and the scan stops there.
					foreach (RapidRulesArgument ra in array) {
						if (ra.ArgumentSymbolName.IndexOf("<ARG>") >= 0) {
							ra.DataValue = ra.ArgumentSymbolName;
							break;
						}
						if (ra.ArgumentSymbolName.IndexOf("<EXP>") >= 0) {
							ra.DataValue = ra.ArgumentSymbolName;
							break;
						}
						defaultArgument++;
					}
					InstructionInfo ii = default(InstructionInfo);
					RobSymbolDynamic rsd = null;
					string url = string.Empty;
					ii.Name = instName;
					ii.Parameters = new InstructionParameter[array.Length];
					// The URL falls back to the plain data-type name when GetDatatypeInfo returns
					// null.
					for (int i = 0; i < array.Length; i++) {
						url = array[i].DataType;
						rsd = GetDatatypeInfo(array[i].DataType);
						if (rsd != null) {
							url = rsd.Url;
						}
						ii.Parameters[i] = new InstructionParameter(array[i].ArgumentName, array[i].Required, array[i].DataType, array[i].DataValue, i, url);
						ii.Parameters[i].Visible = true;
						// The dimension lookup receives picInstr.InstructionName, including any
						// backslash suffix, not instName.
						ii.Parameters[i].Dimension = GetArgumentDimension(picInstr.InstructionName, array[i]);
						// A non-empty symbol name replaces the value built from DataValue.
						if (array[i].ArgumentSymbolName != string.Empty) {
							ii.Parameters[i].Value = array[i].ArgumentSymbolName;
						}
					}
					// The dialog receives the value of the parameter found by the placeholder scan
					// above.
					_changeInstructionDialog = new TpsCtrlChangeInstruction(ii, selectedObjectInfo.Position, CtrlServer.Module.Info, ii.Parameters[defaultArgument].Value);
					_changeInstructionDialog.Closed += ChangeInstructionDialog2_Closed;
					// With more than one text line, the collection is passed along with Count - 2;
					// for three lines that is 1.
					if (instructionText.Count > 1) {
						_changeInstructionDialog.SetVariablesToDeclare(instructionText, instructionText.Count - 2);
					}
					_changeInstructionDialog.ShowMe(this);
					CtrlServer.ActiveControl = _changeInstructionDialog;
					// Cleared while the dialog is open. The close handler reads it to decide
					// whether to clear undo/redo or refresh the program, and then clears it again.
					CtrlServer.UpdatedNeeded = false;
				} else {
					bool first = _tpsCtrlRapidEditor.SelectedObject.First || _commandInterface.GetSelectedObjectStatement(_tpsCtrlRapidEditor.SelectedObject).First;
					if (first && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.InstructionArgument && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Symbol && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Keyword && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Instruction) {
						// Kept in _textCollection while the placement prompt is open, because the
						// prompt's handler runs after this method returns.
						_textCollection = instructionText;
						LoadButtonsText();
						GTPUMessageBox.Show(this, MsgBox_AddInstruction, Resources.Manager.GetString("VIEWRCO_TXT_ADDINSTRABOVE"), Resources.Manager.GetString("VIEWRCO_TXT_CMDADDINSTR"), Resources.Manager.GetImage("tpu-information32.png"), _strArrAboveOrBelow, out CtrlServer.MsgBox);
					} else {
						InsertInstruction(ReplaceMode.Replace, instructionText);
					}
				}
			} catch (GeneralException ex) {
				ExceptionHelp.ReThrowException(this, "CheckInstructionTextForEmptyArguments", ex);
			} catch (Exception ex2) {
				ExceptionHelp.GenerateException(this, "CheckInstructionTextForEmptyArguments", ex2);
			}
		}

		/// <summary>
		/// When the procedure-call wizard closes with OK, its statement is wrapped as a one-line
		/// template at the selection and goes through the same placeholder check as picklist
		/// instructions.
		/// </summary>
		private void ProcCallWiz_Closed(object sender, EventArgs e) {
			TpsCtrlProcCallWizard obj = sender as TpsCtrlProcCallWizard;
			try {
				if (obj != null && obj.DialogResult == DialogResult.OK) {
					TextCollection textCollection = new TextCollection();
					TextInfo token = new TextInfo(obj.StatementText, _tpsCtrlRapidEditor.SelectedObject.Position);
					textCollection.Add(token);
					// The name is the text before the first space. For example, "Proc1 a, b;"
					// gives "Proc1". With no space, or a space at index 0, the whole text is used.
					int firstSpace = token.Text.TrimStart(new char[0]).IndexOf(" ");
					string name;
					if (firstSpace > 0) {
						name = token.Text.Substring(0, firstSpace);
					} else {
						name = token.Text;
					}
					// Built with parameter and alternative number 0 and marked as not a keyword,
					// so only the name drives rule generation.
					PickListInstruction picInstr = new PickListInstruction(name, name, 0, 0, keyword: false);
					CheckInstructionTextForEmptyArguments(textCollection, picInstr, _tpsCtrlRapidEditor.SelectedObject);
				}
			} catch (Exception e2) {
				ExceptionHelp.HandleException(this, "ProcCallWiz_Closed", e2);
			} finally {
				// The wizard is disposed whatever the dialog result was.
				obj?.Dispose();
				obj = null;
			}
		}

		/// <summary>
		/// Completes the change-instruction flow. On OK it builds the text collection (variables,
		/// declarations, then the instruction) and inserts it or asks where to place it. On cancel
		/// it only refreshes when the program changed meanwhile.
		/// </summary>
		private void ChangeInstructionDialog2_Closed(object sender, EventArgs e) {
			try {
				CtrlServer.ActiveControl = this;
				if (CtrlServer.UpdatedNeeded) {
					// Undo and redo are dropped once the program was updated while the dialog was
					// open.
					_commandInterface.ClearUndoAndRedoStack();
				}
				TextPos newSmlEx = _commandInterface.GetStatementListExtension();
				// The selection is shifted by the row difference that GetDifference reports
				// between the current extent and the one stored when the button was clicked.
				int dif = _commandInterface.GetDifference(newSmlEx, CtrlServer.PrevSmtListExtension);
				_tpsCtrlRapidEditor.SelectedObject.Position.StartRow += dif;
				_tpsCtrlRapidEditor.SelectedObject.Position.EndRow += dif;
				_changeInstructionDialog = (sender as TpsCtrlChangeInstruction);
				if (_changeInstructionDialog.DialogResult == DialogResult.OK) {
					string instructionText = _changeInstructionDialog.InstructionText;
					// Declarations are placed at the data-declaration list extent. The instruction
					// itself is added last, at the (shifted) selection.
					_textCollection = _changeInstructionDialog.GetVariablesToDeclare();
					if (_changeInstructionDialog.DeclarationsNeeded) {
						TextPos declPos = _commandInterface.GetDataDeclListExtension();
						string[] declarationTexts = _changeInstructionDialog.DeclarationTexts;
						foreach (string str in declarationTexts) {
							TextInfo token = new TextInfo(str, declPos);
							_textCollection.Add(token);
						}
					}
					TextInfo token2 = new TextInfo(instructionText, _tpsCtrlRapidEditor.SelectedObject.Position);
					_textCollection.Add(token2);
					bool first = _tpsCtrlRapidEditor.SelectedObject.First || _commandInterface.GetSelectedObjectStatement(_tpsCtrlRapidEditor.SelectedObject).First;
					if (first && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.InstructionArgument && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Symbol && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Keyword && _tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.Instruction) {
						LoadButtonsText();
						GTPUMessageBox.Show(this, MsgBox_AddInstruction, Resources.Manager.GetString("VIEWRCO_TXT_ADDINSTRABOVE"), Resources.Manager.GetString("VIEWRCO_TXT_CMDADDINSTR"), Resources.Manager.GetImage("tpu-information32.png"), _strArrAboveOrBelow, out CtrlServer.MsgBox);
					} else {
						try {
							InsertInstruction(ReplaceMode.Replace, _textCollection);
						} catch (GeneralException ex) {
							// A parsing error only shows a syntax message. Any other failure is
							// rethrown and reaches the outer handler.
							if (ex.HResult == (int)ReturnCodeRobAPI.TBasicParsingError) {
								GTPUMessageBox.Show(this, null, Resources.Manager.GetString("VIEWRCO_TXT_ADDINSTRSYNTAXERR"), Resources.Manager.GetString("VIEWRCO_TXT_INSERTCAPTION"), MessageBoxIcon.Hand, MessageBoxButtons.OK);
							} else {
								ExceptionHelp.ReThrowException(this, "ChangeInstructionDialog2_Closed", ex, " Could not insert instruction! ");
							}
						}
					}
				} else if (CtrlServer.UpdatedNeeded) {
					// Cancelled, but the program changed while the dialog was open, so the view is
					// refreshed.
					OnProgramChanged(null, null);
				}
			} catch (Exception e2) {
				ExceptionHelp.HandleException(this, "ChangeInstructionDialog2_Closed", e2);
			} finally {
				// Always resets the flag and disposes the dialog, so a new dialog starts from a
				// clean state.
				CtrlServer.UpdatedNeeded = false;
				_changeInstructionDialog?.Dispose();
				_changeInstructionDialog = null;
			}
		}

		/// <summary>
		/// Handles the placement prompt for keywords. The third button text inserts nothing, the
		/// first inserts with ReplaceMode.Previous, and any other button uses Replace. The template
		/// is regenerated from the keyword name carried in e.State.
		/// </summary>
		private void MsgBox_AddKeyword(object sender, MessageBoxEventArgs e) {
			try {
				CtrlServer.MsgBox = null;
				if (e.ButtonText != _strArrAboveOrBelow[2]) {
					string keywordName = (string)e.State;
					ReplaceMode pstn = ReplaceMode.Replace;
					if (e.ButtonText == _strArrAboveOrBelow[0]) {
						pstn = ReplaceMode.Previous;
					}
					TextCollection instructionText = _commandInterface.GenerateKeywordTemplate(keywordName, _tpsCtrlRapidEditor.SelectedObject.Position);
					InsertInstruction(pstn, instructionText);
				}
			} catch (Exception e2) {
				ExceptionHelp.HandleException(this, "MsgBox_AddKeyword", e2);
			}
		}

		/// <summary>
		/// Handles the OK/Cancel prompt for forced insertion; InsertInstruction also calls it
		/// directly with OK on a syntax warning. On OK, the pending text is forced in and the
		/// position passed as state is selected.
		/// </summary>
		private void AddInstrForceMessageBoxEventHandler(object sender, MessageBoxEventArgs e) {
			try {
				CtrlServer.MsgBox = null;
				if (e.DialogResult == DialogResult.OK) {
					_commandInterface.AddTextInTextInfoStack(QueryMode.Force, true);
					TextPos position = e.State as TextPos;
					if (position != null) {
						_tpsCtrlRapidEditor.SelectRapidObject(position.StartRow, position.StartColumn, true, true);
					}
				}
			} catch (Exception e2) {
				ExceptionHelp.HandleException(this, "AddInstrForceMessageBoxEventHandler", e2);
			} finally {
				// Clears the pending text stack whether OK or Cancel was chosen, so cancelled text
				// is discarded.
				_commandInterface.ClearTextInfoExStack();
			}
		}

		/// <summary>
		/// Inserts the collection through the command interface. temp receives the inserted
		/// position, which is used for argument selection and passed to the force prompt.
		/// </summary>
		private void InsertInstruction(ReplaceMode rplcMode, TextCollection tc) {
			TextPos temp = null;
			try {
				_commandInterface.InsertRapidInstruction(tc, rplcMode, out temp);
				try {
					// A failure while selecting is only traced, so the insertion itself still
					// counts as done.
					SelectArgumentOfIndex(temp, _argumentSelectIndex);
					_argumentSelectIndex = -1;
				} catch (Exception e) {
					ExceptionHelp.TraceHandledSystemExceptions(this, "InsertRapidInstruction", e);
				}
			} catch (GeneralException e2) {
				switch ((ReturnCodeRobAPI)e2.HResult) {
				// A syntax warning is forced in without asking, then handled like a normal
				// insertion plus an error report.
				case ReturnCodeRobAPI.SyntaxWarning:
					AddInstrForceMessageBoxEventHandler(this, new MessageBoxEventArgs(DialogResult.OK, string.Empty, temp));
					try {
						SelectArgumentOfIndex(temp, _argumentSelectIndex);
						_argumentSelectIndex = -1;
					} catch (Exception e3) {
						ExceptionHelp.TraceHandledSystemExceptions(this, "InsertRapidInstruction", e3);
					}
					ExceptionHelp.HandleException(this, "InsertRapidInstruction", e2);
					break;
				case ReturnCodeRobAPI.DataLossPP:
					// Possible loss of the program pointer asks the user first. Forcing happens
					// only if AddInstrForceMessageBoxEventHandler receives OK.
					GTPUMessageBox.Show(this, AddInstrForceMessageBoxEventHandler, Resources.Manager.GetString("RAPIDEDIT_TXT_PPWILLBELOST"), Resources.Manager.GetString("VIEWRCO_TXT_CMDADDINSTR"), MessageBoxIcon.Question, MessageBoxButtons.OKCancel, out CtrlServer.MsgBox, temp);
					ExceptionHelp.HandleException(this, "InsertRapidInstruction", e2);
					break;
				default:
					ExceptionHelp.ReThrowException(this, "InsertRapidInstruction", e2);
					break;
				}
			} catch (Exception e4) {
				ExceptionHelp.GenerateException(this, "InsertInstruction", e4);
			} finally {
				// Commands are refreshed after every attempt, including failed ones.
				UpdateCommands(null, null);
			}
		}

		/// <summary>
		/// Selects the inserted statement, or one of its arguments. An index of 0 or -1 keeps the
		/// start column. A positive index moves tp.StartColumn to that argument's column, which
		/// changes the caller's TextPos in place.
		/// </summary>
		private void SelectArgumentOfIndex(TextPos tp, int index) {
			try {
				if (index > 0) {
					tp.StartColumn = CtrlServer.Module.GetTextPosFromArgumentNr(tp, index).StartColumn;
				}
				_tpsCtrlRapidEditor.SelectRapidObject(tp.StartRow, tp.StartColumn, true, true);
			} catch (GeneralException ex) {
				ExceptionHelp.ReThrowException(this, "SelectArgumentOfIndex", ex);
			} catch (Exception ex2) {
				ExceptionHelp.GenerateException(this, "SelectArgumentOfIndex", ex2);
			}
		}
	}
}
