using System;
using System.Drawing;
using System.Security.Permissions;

using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
namespace DRAVEVIO.Robotics.Tps.Controls {
/// <summary>
/// TpsCtrlRapidNavigationbar
/// </summary>
class TpsCtrlRapidNavigationbar:TpsControl {
/// <summary>
/// Event is raised when the module button is clicked
/// </summary>
public event System.EventHandler ShowModuleClick;
/// <summary>
/// Event is raised when the routine button is clicked
/// </summary>
public event System.EventHandler ShowRoutineClick; 
/// <summary>
/// Event is raised when the Task program button is clicked
/// </summary>
public event System.EventHandler ShowTaskClick;   
/// <summary>
/// One command bar with three equal items of 212 pixels fills the 636-pixel width of the control.
/// </summary>
private DRAVEVIO.Robotics.Tps.Windows.Forms.CommandBar _cmdBar;
private MenuItem _miTaskProgram;
private MenuItem _miModule;
private MenuItem _miRoutine;
/// <summary>
/// Constructor
/// </summary>
public TpsCtrlRapidNavigationbar(){
try{
InitializeComponent();
ABBinit();
}catch(Exception e){
ExceptionHelp.GenerateException(this, "TpsCtrlRapidNavigationbar", e);
}
}// End of TpsCtrlRapidNavigationbar
/// <summary>
/// Clean up any resources being used.
/// </summary>
protected override void Dispose(bool disposing){
try{
// Guards against a second Dispose reaching the command bar or the base control again.
if (!IsDisposed){
if (disposing){
if(_cmdBar != null){
_cmdBar.Dispose();
}
_cmdBar=null;
}
base.Dispose(disposing);
}
}catch(Exception e){
ExceptionHelp.GenerateException(this, "Dispose", e);
}
}
/// <summary>
/// When the user clicked on the Task Program-button an event is raised  
/// </summary>
private void _bTaskProgram_Click(object sender, System.EventArgs e){
try{
if (ShowTaskClick != null){
// The task event passes null as its arguments, unlike the module and routine events, so handlers
// must not rely on e.
ShowTaskClick(this, null);
}
}catch(Exception err){
ExceptionHelp.HandleException(this, "_bTaskProgram_Click", err);
}
}
/// <summary>
/// When the user clicked on the module-button an event is raised
/// </summary>
private void _bModule_Click(object sender, System.EventArgs e){
try{
if (ShowModuleClick != null){
ShowModuleClick(this, new EventArgs());
}
}catch(Exception err){
ExceptionHelp.HandleException(this, "_bModule_Click", err);
}
}
/// <summary>
/// When the user clicked on the Routine-button an event is raised
/// </summary>
private void _bRoutine_Click(object sender, System.EventArgs e){
try{
if (ShowRoutineClick != null){
ShowRoutineClick(this, new EventArgs());
}
}catch(Exception err){
ExceptionHelp.HandleException(this, "_bRoutine_Click", err);
}
}
/// <summary>
/// InitializeComponent
/// </summary>
private void InitializeComponent(){
this._cmdBar = new DRAVEVIO.Robotics.Tps.Windows.Forms.CommandBar();
this._miTaskProgram=new MenuItem();
this._miModule=new MenuItem();
this._miRoutine=new MenuItem();
this._cmdBar.Menu= new MainMenu();
this._cmdBar.Menu.MenuItems.Add(this._miTaskProgram);
this._cmdBar.Menu.MenuItems.Add(this._miModule);
this._cmdBar.Menu.MenuItems.Add(this._miRoutine);
this._cmdBar.Size = new System.Drawing.Size(636, 30);
//------------------------------------------
this._cmdBar.Font = DRAVEVIO.Robotics.Tps.Windows.Forms.TpsFont.Font10b;
this._miTaskProgram.Text = Resources.Manager.GetString("VIEWRCO_TXT_NAVTASKPROGRAM");
this._miTaskProgram.Image = Resources.Manager.GetImage("TpsTMRButton.gif");
this._miTaskProgram.ImageSelected = Resources.Manager.GetImage("TpsTMRButtonSel.gif");
this._miTaskProgram.Width = 212;
this._miTaskProgram.Click +=new EventHandler(_bTaskProgram_Click);
this._miModule.Text = Resources.Manager.GetString("VIEWRCO_TXT_NAVMODULE");
this._miModule.Image = Resources.Manager.GetImage("TpsTMRButton.gif");
this._miModule.ImageSelected = Resources.Manager.GetImage("TpsTMRButtonSel.gif");
this._miModule.Width = 212;
this._miModule.Click +=new EventHandler(_bModule_Click);
this._miRoutine.Text = Resources.Manager.GetString("VIEWRCO_TXT_NAVROUT");
this._miRoutine.Image = Resources.Manager.GetImage("TpsTMRButton.gif");
this._miRoutine.ImageSelected = Resources.Manager.GetImage("TpsTMRButtonSel.gif");
this._miRoutine.Width = 212;
this._miRoutine.Click +=new EventHandler(_bRoutine_Click);
//------------------------------------------
this.Controls.Add(this._cmdBar);
this.Size = new System.Drawing.Size(636, 30);
}// End of InitializeComponent
private void ABBinit(){
this._cmdBar.Name = "PrgEdNavBar";
}
}
}
