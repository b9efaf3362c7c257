/*
 * Builds, shows and hides three side panels (add-instruction, edit and debug picklists) that sit
 * to the right of the RAPID editor inside this control, and handles framework reflection messages.
 * Each Create method places a picklist at the control's right edge with the editor's height, fills
 * it, adds it to Controls and leaves it hidden. Each Show method narrows the editor by the panel
 * width, switches the editor to small-view watermarks and sets its _showing flag; each Hide method
 * restores full width and large-view watermarks and clears the flag. Which debug buttons get real
 * handlers depends on the grant fields and on the UAS view level, which UpdateUASShowMessage
 * rereads before rebuilding the debug picklist and the menu handlers.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Taf.Base;

using DRAVEVIO.Robotics.Tps.Settings;




namespace DRAVEVIO.Robotics.Tps.Controls 
{
	/// <summary>
	/// Represents a rapid base control
	/// </summary>
	public partial class TpsCtrlRapidBase : DRAVEVIO.Robotics.Tps.Windows.Forms.TpsControl, IPendingEventHandlerObjects
	{
		#region Rapid Editor Functions
		/// <summary>
		/// Creates the add-instruction panel. x is the control's Right minus the picklist's own
		/// width, so it hugs the right edge: with Right 640 and width 160 the panel starts at x
		/// 480, one pixel below the editor's top.
		/// </summary>
		private void CreateAddInstructionPicklist() {
			try {
				_tpsCtrlPicklistAddInstruction = new TpsCtrlPicklist(CtrlServer);
				int iPanelHeight = _tpsCtrlRapidEditor.Height;
				int x = this.Right - _tpsCtrlPicklistAddInstruction.Width;
				int y = _tpsCtrlRapidEditor.Top + 1;
				_tpsCtrlPicklistAddInstruction.Location = new Point(x, y);
				// The panel is made 2 pixels narrower than its default and exactly as tall as the
				// editor.
				_tpsCtrlPicklistAddInstruction.Size = new Size(_tpsCtrlPicklistAddInstruction.Width - 2, iPanelHeight);

				// Categories come from the controller's current task; clicks on any category item
				// go to AddInstrPicklistButtonClicked.
				PickListCategory[] pickListCategories =  CtrlServer.Task.PickListCategories;
				_tpsCtrlPicklistAddInstruction.PickListCategories = pickListCategories;
				_tpsCtrlPicklistAddInstruction.ItemClick += new EventHandler(AddInstrPicklistButtonClicked);
				// UpdateAll runs after the categories and handler are set, so the panel is built
				// from them.
				_tpsCtrlPicklistAddInstruction.UpdateAll();

				// Added hidden; it only becomes visible through ShowAddInstrPicklist.
				Controls.Add(_tpsCtrlPicklistAddInstruction);
				_tpsCtrlPicklistAddInstruction.Hide();
			}
			catch(GeneralException ge) {
				// GeneralException goes to ReThrowException while anything else goes to
				// GenerateException, each tagged with this method's name.
				ExceptionHelp.ReThrowException(this, "CreateAddInstructionPicklist", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "CreateAddInstructionPicklist", exc);
			}
		}

		/// <summary>
		/// The add-instruction picklist must already exist, because its Width is read before
		/// anything else touches it.
		/// </summary>
		private void ShowAddInstrPicklist() {
			try {
				_tpsCtrlRapidEditor.SetSmallViewWaterMarks();
				// The editor gives up the panel's width: with a control width of 640 and a panel
				// of 160 the editor becomes 480 wide.
				_tpsCtrlRapidEditor.Width = this.Width - _tpsCtrlPicklistAddInstruction.Width;
				_tpsCtrlPicklistAddInstruction.Show();
				_showingAddInstrPicklist = true;

				if(_tpsCtrlPicklistAddInstruction != null)
				{
					// Button enabling follows whatever object is currently selected in the editor.
					EnableAddInstructionButtons(_tpsCtrlRapidEditor.SelectedObject);
				}
			}
			catch(GeneralException ge) {	
				ExceptionHelp.ReThrowException(this, "ShowAddInstrPicklist", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "ShowAddInstrPicklist", exc);
			}
		}

		/// <summary>
		/// Reverses ShowAddInstrPicklist: editor back to full width and large-view watermarks,
		/// panel hidden, flag cleared.
		/// </summary>
		private void HideAddInstrPicklist() {
			try {
				_tpsCtrlRapidEditor.SetLargeViewWaterMarks();
				_tpsCtrlRapidEditor.Width = this.Width;
				if(_tpsCtrlPicklistAddInstruction != null)
				{
					_tpsCtrlPicklistAddInstruction.Hide();
				}
				_showingAddInstrPicklist = false;
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "HideAddInstrPicklist", exc);
			}
		}

		/// <summary>
		/// Creates the edit panel with the same placement rule as the add-instruction panel, then
		/// fills it with command buttons in the order they are added.
		/// </summary>
		private void CreateEditPicklist() {
			try {
				_tpsCtrlPicklistEdit = new TpsCtrlPicklist(CtrlServer);

				int iPanelHeight = _tpsCtrlRapidEditor.Height;
				int x = this.Right - _tpsCtrlPicklistEdit.Width;
				int y = _tpsCtrlRapidEditor.Top + 1;
				_tpsCtrlPicklistEdit.Location = new Point(x, y);
				_tpsCtrlPicklistEdit.Size = new Size(_tpsCtrlPicklistEdit.Width - 2, iPanelHeight);

				// Each AddButton call returns the button, kept in a field so it can later be
				// enabled, disabled or named; the third argument is passed as given per button.
				_pbCut = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCUT"), new EventHandler(EditPicklistCutButtonClicked), true);
				_pbGoToTop = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDGOT"), new EventHandler(EditPicklistGotoTopButtonClicked), false);
				_pbCopy = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCOPY"), new EventHandler(EditPicklistCopyButtonClicked), true);
				_pbGoToBottom = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDGOB"), new EventHandler(EditPicklistGotoBottomButtonClicked), false);
				// Paste and paste-above share the same click handler,
				// EditPicklistPasteButtonClicked.
				_pbPaste = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPASTE"), new EventHandler(EditPicklistPasteButtonClicked), true);
				_pbPasteAbove = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPASTEABOVE"), new EventHandler(EditPicklistPasteButtonClicked), true);
				_pbChangeSelected = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCHANGESEL"), new EventHandler(EditPicklistChangeSelectedButtonClicked), true);
				_pbDelete = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDDEL"), new EventHandler(EditPicklistDeleteButtonClicked), true);
				_pbABC = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("COMMON_TXT_FDLGABC"), new EventHandler(EditPicklistABCButtonClicked), true);
				_pbMirror = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDMIRROR"), new EventHandler(EditPicklistMirrorClicked), false);
				_pbChangeMoveType = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_CHANGEINSTRTYPE"), new EventHandler(EditPicklistChangeMoveTypeClicked), false);
				_pbCommentText = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_COMMENTROWS"), new EventHandler(EditPicklistCommentClicked), false);
				_pbUndo = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDUNDO"), new EventHandler(EditPicklistUndoButtonClicked), false);
				_pbRedo = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDREDO"), new EventHandler(EditPicklistRedoButtonClicked), false);

				_pbSelectRange = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDSELECTRANGE"), new EventHandler(EditPickListSelectRangeClicked), true);
				_pbSelectSingle = _tpsCtrlPicklistEdit.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDSELECTSINGLE"), new EventHandler(EditPickListSelectSingleClicked), true);
				// Range selection starts enabled and single selection disabled, so only one of the
				// two selection modes is offered at first.
				_pbSelectSingle.Enabled = false;
				// UpdateAll runs once after every button is added.
				_tpsCtrlPicklistEdit.UpdateAll();

				//TAF
				_pbCut.Name = "PrgEdCmdCutBtn";
				// Fixed Name values identify each button by name; changing them changes how that
				// button is found.
				_pbGoToTop.Name = "PrgEdGTTopBtn";
				_pbCopy.Name = "PrgEdCmdCopyBtn";
				_pbGoToBottom.Name = "PrgEdCmdGTBottomBtn";
				_pbPaste.Name = "PrgEdCmdPasteBtn";
				_pbPasteAbove.Name = "PrgEdCmdPasteAboveBtn";
				_pbChangeSelected.Name = "PrgEdCmdChangeSelBtn";
				_pbDelete.Name = "PrgEdCmdDeleteBtn";
				_pbABC.Name = "PrgEdCmdABCBtn";
				_pbMirror.Name = "PrgEdCmdMirrorBtn";
				_pbChangeMoveType.Name = "PrgEdCmdCtLinBtn";
				_pbCommentText.Name = "PrgEdCmdComRowBtn";
				_pbUndo.Name = "PrgEdCmdUndoBtn";
				_pbRedo.Name = "PrgEdCmdRedoBtn";

				_pbSelectRange.Name = "PrgEdCmdSelRangeBtn";
				_pbSelectSingle.Name = "PrgEdCmdSelSingleBtn";

				// Added hidden; ShowEditPicklist makes it visible.
				Controls.Add(_tpsCtrlPicklistEdit);
				_tpsCtrlPicklistEdit.Hide();

			}
			catch( Exception exc) {
				// This method has no separate GeneralException branch, so every exception goes to
				// GenerateException.
				ExceptionHelp.GenerateException(this, "CreateEditPicklist", exc);
			}
		}

		/// <summary>
		/// Shows the edit panel beside a narrowed editor and then refreshes its buttons for the
		/// editor's current selection.
		/// </summary>
		private void ShowEditPicklist() {
			try {
				_tpsCtrlRapidEditor.SetSmallViewWaterMarks();
				_tpsCtrlRapidEditor.Width = this.Width - _tpsCtrlPicklistEdit.Width;
				_tpsCtrlPicklistEdit.Show();
				_showingEditPicklist = true;
				if(_tpsCtrlPicklistEdit != null) {
					UpdateEditPickList(_tpsCtrlRapidEditor.SelectedObject);
				}
			}
			catch(GeneralException ge) {	
				ExceptionHelp.ReThrowException(this, "ShowEditPicklist", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "ShowEditPicklist", exc);
			}
		}

		/// <summary>
		/// Restores the editor to the full control width and hides the edit panel, then clears the
		/// flag.
		/// </summary>
		private void HideEditPickList() {
			try {
				_tpsCtrlRapidEditor.SetLargeViewWaterMarks();
				if(_tpsCtrlRapidEditor != null) {
					_tpsCtrlRapidEditor.Width = this.Width;
				}
				if(_tpsCtrlPicklistEdit != null) {
						_tpsCtrlPicklistEdit.Hide();
				}	
				_showingEditPicklist = false;
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "HideEditPickList", exc);
			}
		}

		#endregion

		#region UAS functions

		/// <summary>
		/// Returns true when no view level is stored (null or empty); otherwise true only when the
		/// level equals the name of UASViewLevelTypes.Standard, compared case-sensitively. Any
		/// other stored string gives false.
		/// </summary>
		private bool _uasShowMsg () {
			bool bResult = true;
			try {
				if(_uasViewLevel != null && _uasViewLevel != string.Empty ) {
					bResult = _uasViewLevel.Equals( UASViewLevelTypes.Standard.ToString());
				}
			}
			catch(GeneralException ge) {
				ExceptionHelp.ReThrowException(this, "_uasShowMsg", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "_uasShowMsg", exc);
			}
			return bResult;
		}

		/// <summary>
		/// Rereads the UAS view level from system settings and applies it to the debug picklist and
		/// to the menu items that lack a grant.
		/// </summary>
		private void UpdateUASShowMessage() {
			try {
				_uasViewLevel = fpSystemSetting.GetProperty("UASViewLevel", "level");

				// The debug picklist is rebuilt only if it already exists, so its buttons reflect
				// the new level; it is hidden first (which also unpresses _miDebug) and is left
				// hidden after rebuilding.
				if(_tpsCtrlPicklistDebug != null) {
					if(_showingDebugPicklist) {
						HideDebugPicklist();
					}
					_tpsCtrlPicklistDebug.Dispose();
					_tpsCtrlPicklistDebug = null;
					CreateDebugPicklist();
				}

				// Without an edit grant, the menu items either carry text and a uas_click handler
				// or are blanked, depending on _uasShowMsg.
				if(_grantEDIT == null) {
					// The handler is removed before it may be added again, so repeated calls never
					// attach uas_click twice; removing an equal delegate works because delegates
					// compare by target and method.
					_miAddInstruction.Click -= new EventHandler(uas_click);
					_miEdit.Click -= new EventHandler(uas_click);
					if(_uasShowMsg()) {
						_miAddInstruction.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDADDINSTR");
						_miEdit.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDEDIT");
						_miAddInstruction.Click += new EventHandler(uas_click);
						_miEdit.Click += new EventHandler(uas_click);
					}
					else {
						// Blank text with no handler leaves the item without a caption or click
						// action.
						_miAddInstruction.Text = "";
						_miEdit.Text = "";
					}
				}

				// Same pattern for the position-modify item when there is no modify grant.
				if(_grantMOD == null) {
					_miModPos.Click -= new EventHandler(uas_click);
					if(_uasShowMsg()) {
						_miModPos.Text = Resources.Manager.GetString("VIEWRCO_TXT_CMDMODPOS");
						_miModPos.Click += new EventHandler(uas_click);
					}
					else {
						_miModPos.Text = "";
					}
				}			
			}
			catch(GeneralException ge) {
				ExceptionHelp.ReThrowException(this, "UpdateUASShowMessage", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "UpdateUASShowMessage", exc);
			}
		}

		#endregion

		/// <summary>
		/// Dispatches on message text first and category second, so a UAS_MESSAGE or
		/// NONMOTIONEXECUTION_CHANGED message is handled by its own branch whatever its category.
		/// Exceptions go to HandleException rather than being rethrown.
		/// </summary>
		private void TafReflector_Message(object sender, DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflectionMessage e)
		{
		    try
		    {
		        if (e.Message == "UAS_MESSAGE")
		        {
		            // Only a flag is set here; the view-level change itself is applied elsewhere.
		            _bUASShowMessageChanged = true;
		        }
		        else if (e.Message == "NONMOTIONEXECUTION_CHANGED")
		        {
		            // Reads the current non-motion execution mode, then reapplies the controller
		            // state so the control reflects it.
		            _NonMotionExecution = _ctrlServer.Motion.RobNonMotionExecutionMode;
		            UpdateState(_ctrlServer.State);
		        }
		        else if (e.Category == "ROBCALPROGRAMEDITOR")
		        {
		            // With no current task, the sender's name is used to pick one before the name
		            // comparison below.
		            if (CtrlServer.Task == null)
		            {
		                ChangeCtrlTask(e); // Work-arround
		            }
		            // Service-routine messages act only when the sender names the current task.
		            if (CtrlServer.Task != null
		                && e.Sender.ToString().Equals(CtrlServer.Task.Info.Name, StringComparison.OrdinalIgnoreCase))
		            {	// Use OrdinalIgnoreCase istället för ToLower på båda två
		                if (e.Message == "NEWROBCALSERVICEROUTINE")
		                {
		                    if (!_showingDebugPicklist)
		                    {
		                        // Opens the debug panel by calling the toolbar handler directly
		                        // with null arguments, then marks the debug button pressed to
		                        // match.
		                        CmdBarItemDebug_Click(null, null);
		                        _miDebug.Pressed = true;
		                    }
		                }
		                else if (e.Message == "NEWROBCALSERVICEROUTINECANCEL")
		                {
		                    CancelCallRoutineClicked(null, null);
		                }
		                // This control becomes the active one whenever the sender matches,
		                // whatever the message.
		                CtrlServer.ActiveControl = this;

		            }
		            // Selection is cleared for every message in this category, matching sender or
		            // not.
		            _tpsCtrlRapidEditor.ClearSelection();
		        }
		        else if (e.Message == "UPDATEMODPOSSETTINGS")
		        {
		            // Tool and work-object names for position modification are reread from system
		            // settings.
		            _modPosTool = fpSystemSetting.GetProperty("ModPosSettings", "tool");
		            _modPosWobj = fpSystemSetting.GetProperty("ModPosSettings", "wobj");
		        }
		    }
		    catch (Exception ex)
		    {
		        ExceptionHelp.HandleException(this, "TafReflector_Message", ex);
		    }
		}

		/// <summary>
		/// Finds the task whose name equals the sender's text ignoring case, via ToLower on both.
		/// The loop does not stop at a match, so each match is acted on; with no match nothing
		/// changes.
		/// </summary>
		private void ChangeCtrlTask(DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime.TafReflectionMessage e) {
			Dcl.Rapid.TaskInfo[] oRapidTasks = CtrlServer.Tasks;
			for(int idx = 0; idx < oRapidTasks.Length; idx++) {
				if( oRapidTasks[idx].Name.ToLower().Equals(e.Sender.ToString().ToLower())) {
					// When the task dialog exists the choice goes through it by setting its
					// selection and running its close handler; otherwise the task is set on the
					// controller directly.
					if(_tpsCtrlTaskOpenDialog != null) {
						_tpsCtrlTaskOpenDialog.SelectionIndex = idx;
						TaskOpenDialogClosed(null, null);
					}
					else {
						Dcl.Rapid.TaskInfo taskInfo = CtrlServer.Tasks[idx];
						CtrlServer.SetTask(taskInfo);
					}
				}
			}
		}

		/// <summary>
		/// Creates the debug panel. For most buttons a grant gives the real handler; without the
		/// grant, a showing UAS level gives a uas_click handler; otherwise a bare PicklistButton is
		/// made that is never added to the panel, so the field is not null and the Name assignments
		/// below still work.
		/// </summary>
		private void CreateDebugPicklist() {
			try {
				_tpsCtrlPicklistDebug = new TpsCtrlPicklist(CtrlServer);

				int iPanelHeight = _tpsCtrlRapidEditor.Height;
				int x = this.Right - _tpsCtrlPicklistDebug.Width ;
				int y = _tpsCtrlRapidEditor.Top + 1;
				_tpsCtrlPicklistDebug.Location = new Point(x, y);
				_tpsCtrlPicklistDebug.Size = new Size(_tpsCtrlPicklistDebug.Width - 2, iPanelHeight);				
				bool bShowMsg = _uasShowMsg();

				if(_grantEXECUTE != null) {
					_pbMvPpToMain = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPPMAIN"), new EventHandler(MovePPtoMainClicked), false);
				}
				else if (bShowMsg) {
					_pbMvPpToMain = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPPMAIN"), new EventHandler(uas_click), false);
				}
				else {
					_pbMvPpToMain = new PicklistButton();
				}

				// Example: with no debug grant, a showing level and an execute grant, the four
				// move buttons route to uas_click while go-to-position still gets
				// GoToPositionClicked.
				if(_grantDEBUG != null) {
					_pbMvPpToCursor = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPPCUR"), new EventHandler(MovePPtoCursorClicked), false);
					_pbMvPpToRoutine = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPPROUT"), new EventHandler(MovePPtoRoutineClicked), false);
					_pbMvCursorToPp = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCURPP"), new EventHandler(MoveCursorToPPClicked), false);
					_pbMvCursorToMp = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCURMP"), new EventHandler(MoveCursorToMPClicked), false);
					if(_grantEXECUTE != null) {
						_pbGoToPosition = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDGOTO"), new EventHandler(GoToPositionClicked), true);
					}
					else if (bShowMsg) {
						_pbGoToPosition = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDGOTO"), new EventHandler(uas_click), true);
					}
					else {
						_pbGoToPosition = new PicklistButton();
					}
				}
				else if (bShowMsg) {
					_pbMvPpToCursor = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPPCUR"), new EventHandler(uas_click), false);
					_pbMvPpToRoutine = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDPPROUT"), new EventHandler(uas_click), false);
					_pbMvCursorToPp = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCURPP"), new EventHandler(uas_click), false);
					_pbMvCursorToMp = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCURMP"), new EventHandler(uas_click), false);
					if(_grantEXECUTE != null) {
						_pbGoToPosition = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDGOTO"), new EventHandler(GoToPositionClicked), true);
					}
					else {
						_pbGoToPosition = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDGOTO"), new EventHandler(uas_click), true);
					}
				}
				else {
					_pbMvPpToCursor = new PicklistButton();
					_pbMvPpToRoutine = new PicklistButton();
					_pbMvCursorToPp = new PicklistButton();
					_pbMvCursorToMp= new PicklistButton();
					if(_grantEXECUTE != null) {
						_pbGoToPosition = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDGOTO"), new EventHandler(GoToPositionClicked), true);
					}
					else {
						_pbGoToPosition = new PicklistButton();
					}
				}

				// The call and cancel service-routine buttons are always added; without an execute
				// grant both route to uas_click whatever the view level.
				if(_grantEXECUTE != null){
					_pbCallServiceRoutine = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCALLSERVICE"), new EventHandler(CallServiceRoutineClicked), false);
					_pbCancelCallRoutine = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCANCELROUT"), new EventHandler(CancelCallRoutineClicked), false);
				}
				else {
					_pbCallServiceRoutine = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCALLSERVICE"), new EventHandler(uas_click), false);
					_pbCancelCallRoutine = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDCANCELROUT"), new EventHandler(uas_click), false);
				}

				// Either a modify grant or a current-value grant gives the real view-value
				// handler.
				if(_grantMOD != null) {
					_pbViewValue = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDVIEW"), new EventHandler(EditPicklistViewValueButtonClicked), true);
				}
				//Actual value, Update Values
				else if(_grantCURRVAL != null) {
					_pbViewValue = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDVIEW"), new EventHandler(EditPicklistViewValueButtonClicked), true);
				}
				else if (bShowMsg) {
					_pbViewValue = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("VIEWRCO_TXT_PICKLCMDVIEW"), new EventHandler(uas_click), true);
				}
				else {
					_pbViewValue = new PicklistButton();
				}

				// Build, system-data and search buttons are always added with their real handlers,
				// regardless of grants.
				_pbBuildPrg = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("RAPIDEDIT_TXT_BUILDPRG"), new EventHandler(EditPicklistBuildModuleClicked), false);
				_pbRapidSysData = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("RAPIDEDIT_TXT_BTN_RAPIDSYSTEMDAT"), new EventHandler(RapidSystemDataClicked), false);
				_pbSearchRaoutine = _tpsCtrlPicklistDebug.AddButton(Resources.Manager.GetString("RAPIDEDIT_TXT_SEARCHROUT"), new EventHandler(SearchRoutineClicked), false);
		
				Control panel = _tpsCtrlPicklistDebug.ButtonPanel;
				int w = _tpsCtrlPicklistDebug.Width - 10;
				// The message label is three button-heights tall: with a 40-pixel cancel button it
				// is 120 pixels high, and 10 pixels narrower than the panel.
				int h = 3 * _pbCancelCallRoutine.Height;
				_lblServiceRoutineMsg = new Label();
				_lblServiceRoutineMsg.Visible = false;
				_lblServiceRoutineMsg.Size = new Size(w, h);
				// The label sits at a fixed position inside the picklist and starts hidden.
				_lblServiceRoutineMsg.Location = new Point(6,243);
				_lblServiceRoutineMsg.Font = TpsFont.Font12b;
				// Its background is copied from the button panel so it matches the surrounding
				// area.
				_lblServiceRoutineMsg.BackColor = panel.BackColor;
				_lblServiceRoutineMsg.Text = Resources.Manager.GetString("VIEWRCO_TXT_STARTSERVROUTMSG");

				//TAF
			    _pbMvPpToMain.Name = "PrgEdCmdMvPpToMainBtn";
			    _pbMvPpToCursor.Name = "PrgEdCmdMvPpToCrsrBtn";
			    _pbMvPpToRoutine.Name = "PrgEdCmdMvPpToRtnBtn";
			    _pbMvCursorToPp.Name = "PrgEdCmdMvCrsrToPpBtn";
			    _pbMvCursorToMp.Name = "PrgEdCmdMvCrsrToMpBtn";
			    _pbCallServiceRoutine.Name = "PrgEdCmdCallSrvRtnBtn";
			    _pbCancelCallRoutine.Name = "PrgEdCmdCancelCallRtnBtn";
			    _pbGoToPosition.Name = "PrgEdCmdGoToPositionBtn";
			    _pbViewValue.Name = "PrgEdCmdViewValueBtn";
			    _pbBuildPrg.Name = "PrgEdCmdChkProgBtn";
			    _pbRapidSysData.Name = "PrgEdCmdRpSysDtBtn";
			    _pbSearchRaoutine.Name = "PrgEdCmdFindRoutine";

				// The label is added to the picklist itself rather than to ButtonPanel and brought
				// to front so it draws over the buttons.
				_tpsCtrlPicklistDebug.Controls.Add(_lblServiceRoutineMsg);
				_lblServiceRoutineMsg.BringToFront();

				// UpdateAll runs after every button and the label are in place.
				_tpsCtrlPicklistDebug.UpdateAll();

				Controls.Add(_tpsCtrlPicklistDebug);
				_tpsCtrlPicklistDebug.Hide();
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "CreateDebugPicklist", exc);
			}
		}

		/// <summary>
		/// The debug picklist must already exist, since its Width is read before it is shown; the
		/// flag is set before UpdateDebugPallette refreshes the buttons.
		/// </summary>
		private void ShowDebugPicklist() {
			try {
				_tpsCtrlRapidEditor.SetSmallViewWaterMarks();
				_tpsCtrlRapidEditor.Width = this.Width - _tpsCtrlPicklistDebug.Width;
				_tpsCtrlPicklistDebug.Show();
				_showingDebugPicklist = true;
				UpdateDebugPallette();
			}
			catch(GeneralException ge) {	
				ExceptionHelp.ReThrowException(this, "ShowDebugPicklist", ge);
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "ShowDebugPicklist", exc);
			}
		}

		/// <summary>
		/// Besides restoring the editor and hiding the panel, this also releases the pressed state
		/// of the debug menu button.
		/// </summary>
		private void HideDebugPicklist() {
			try {
				_tpsCtrlRapidEditor.SetLargeViewWaterMarks();
				_tpsCtrlRapidEditor.Width = this.Width;
				if(_tpsCtrlPicklistDebug != null) {
					_tpsCtrlPicklistDebug.Hide();
				}
				_showingDebugPicklist = false;
				_miDebug.Pressed = false;
			}
			catch(Exception exc) {
				ExceptionHelp.GenerateException(this, "HideDebugPicklist", exc);
			}
		}
	}
}
