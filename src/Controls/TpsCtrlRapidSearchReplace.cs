/*
 * A find-and-replace dialog keeps a find box and a replace box. The two buttons each open an
 * AlphaPad, and the pad's text is copied into the matching box only when it closes with OK. The
 * menu item switches between find-only and find-and-replace modes, which shows or hides the
 * replace controls and renames the action item. FindText and ReplaceText read and write the two
 * boxes directly.
 */
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System;
using System.Drawing;
using System.Windows.Forms;
using MenuItem = DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem;
using MainMenu = DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu;
using Label = System.Windows.Forms.Label;
using TextBox = System.Windows.Forms.TextBox;
using Button = System.Windows.Forms.Button;
using DialogResult = System.Windows.Forms.DialogResult;

namespace DRAVEVIO.Robotics.Tps.Controls {
public class TpsCtrlRapidSearchReplace:GTPUMasterDialog {

private MenuItem _miFindReplaceButton;
private Label _lbFind;
private Label _lbReplace;
private TextBox _tbFind;
private TextBox _tbReplace;
private Button _btFind;
private Button _btReplace;

/// <summary>
/// Starts true, so a new dialog opens in find-only mode with the replace row hidden.
/// </summary>
bool findMode = true;

public TpsCtrlRapidSearchReplace(){
InitializeComponent();
// This must follow InitializeComponent, because it touches the menu item and the replace controls
// that InitializeComponent creates.
SetFindReplaceMode();
this.Name = "PrgEdSchRpl";
}

public string FindText{
get {
return _tbFind.Text;
}
set {
_tbFind.Text = value;
}
}

public string ReplaceText{
get {
return _tbReplace.Text;
}
set {
_tbReplace.Text = value;
}
}
private void InitializeComponent(){

this._miFindReplaceButton=new MenuItem();
this._lbFind=new Label();
this._lbReplace=new Label();
this._tbFind=new TextBox();
this._tbReplace=new TextBox();
this._btFind=new Button();
this._btReplace=new Button();

this._miFindReplaceButton.Text =  Resources.Manager.GetString("VIEWRCO_TXT_FIND_REPLACEBTN");
this._miFindReplaceButton.Click +=new EventHandler(FindReplaceButtonPressed);  
this.Menu =new MainMenu();  
this.Menu.MenuItems.Add(this._miFindReplaceButton);  
this._lbFind.Location =new Point(64,96);  
this._lbFind.Text = Resources.Manager.GetString("VIEWRCO_TXT_FIND_FINDLABEL");  
this._lbReplace.Location =new Point(64,160);  
this._lbReplace.Text =Resources.Manager.GetString("VIEWRCO_TXT_FIND_REPLACELABEL"); 
this._tbFind.Location =new Point(168,96);  
this._tbFind.Size =new Size(232,22);
this._tbReplace.Location =new Point(168,160);
this._tbReplace.Size =new Size(232,22); 
this._btFind.Location =new Point(400,96);  
this._btFind.Size =new Size(48,22);
this._btFind.Text = Resources.Manager.GetString("COMMON_TXT_FDLGABC");  

this._btFind.Click +=new EventHandler(ButtonFindClick);  
this._btReplace.Location =new Point(400,160);  
this._btReplace.Size =new Size(48,22); 
this._btReplace.Text = Resources.Manager.GetString("COMMON_TXT_FDLGABC");

this._btReplace.Click +=new EventHandler(ButtonReplaceClick);  
this.Text = Resources.Manager.GetString("VIEWRCO_TXT_FIND_CAPTION");
this.Icon =Resources.RapidIcon;  

this.ActionItemEnabled =true;  
this.CancelItemEnabled =true;  
this.ActionItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_FIND_FINDOKBTN");

this.MainPanel.Controls.Add(this._lbFind);
this.MainPanel.Controls.Add(this._lbReplace);
this.MainPanel.Controls.Add(this._tbFind);
this.MainPanel.Controls.Add(this._tbReplace);
this.MainPanel.Controls.Add(this._btFind);
this.MainPanel.Controls.Add(this._btReplace); 
}// End of InitializeComponent

/// <summary>
/// Clean up any resources being used.
/// </summary>
protected override void Dispose(bool disposing) {
if (!this.IsDisposed) {
if (disposing) {
// Logs a trace message; base.Dispose below releases the dialog's resources.
NetTrace.Write("Class TpsCtrlRapidSearchReplace - We need to implement the Dispose() method!!!\n");
}
base.Dispose(disposing);
}
}

#region event methods
private void FindReplaceButtonPressed(object sender, EventArgs e){
// Flip the mode, then relabel the controls. Starting in find mode, the first press sets false,
// which shows the replace row and gives the menu item the find text.
findMode = !findMode;
SetFindReplaceMode();
}
void SetFindReplaceMode(){
if (!findMode) {
_miFindReplaceButton.Text = Resources.Manager.GetString("VIEWRCO_TXT_FIND_FINDBTN");
ActionItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_FIND_REPLACEOKBTN");
_lbReplace.Show();
_tbReplace.Show();
_btReplace.Show();
} else {
_miFindReplaceButton.Text = Resources.Manager.GetString("VIEWRCO_TXT_FIND_REPLACEBTN");
ActionItem.Text = Resources.Manager.GetString("VIEWRCO_TXT_FIND_FINDOKBTN");
_lbReplace.Hide();
_tbReplace.Hide();
_btReplace.Hide();
}
}
private void ButtonFindClick(object sender, EventArgs e){
AlphaPad alphaPad = new AlphaPad();
alphaPad.Closed+=new EventHandler(this.FindAlphapad_Closed);
alphaPad.ShowMe(this);
}
private void ButtonReplaceClick(object sender, EventArgs e){
AlphaPad alphaPad = new AlphaPad();
alphaPad.Closed+=new EventHandler(this.ReplaceAlphapad_Closed);
alphaPad.ShowMe(this);
}

private void FindAlphapad_Closed(object sender, EventArgs e)  {
AlphaPad alphaPad = null;
try {
// If the sender is not an AlphaPad this yields null, so the DialogResult read below throws into
// the catch and the finally skips Dispose.
alphaPad = (sender as AlphaPad);

  if (alphaPad.DialogResult == DialogResult.OK) {
    _tbFind.Text = alphaPad.SelectedText;
  }
}
catch(Exception ex) {
  ExceptionHelp.HandleException(this, "FindAlphapad_Closed", ex);
}
finally {
	// The pad is disposed whether it closed with OK or not.
	if(alphaPad != null) {
	   alphaPad.Dispose();
	}
  alphaPad = null;
}
}
 
private void ReplaceAlphapad_Closed(object sender, EventArgs e)  {
AlphaPad alphaPad = null;
try {
alphaPad = (sender as AlphaPad);
 if (alphaPad.DialogResult == DialogResult.OK) {
   _tbReplace.Text = alphaPad.SelectedText;
 }
}
catch(Exception ex) {
  ExceptionHelp.HandleException(this, "FindAlphapad_Closed", ex);
}
finally {
	if(alphaPad != null) {
	   alphaPad.Dispose();
	}
  alphaPad = null;
}
}
#endregion
}// End of class TpsCtrlRapidSearchReplace
}
