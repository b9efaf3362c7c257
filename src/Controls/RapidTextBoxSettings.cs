using System;using System.Drawing;using System.Text;using System.Text.RegularExpressions;using System.Threading;
using DRAVEVIO.Robotics;using DRAVEVIO.Robotics.Dcl;using DRAVEVIO.Robotics.Tps;using DRAVEVIO.Robotics.Tps.Resources;using DRAVEVIO.Robotics.Tps.RapidTextBox;using DRAVEVIO.Robotics.Tps.Settings;
namespace DRAVEVIO.Robotics.Tps.Controls{
/// <summary>
/// This class defines all setting proprieties for the TpsCtrlRapidTextBox
/// </summary>
public class RapidTextBoxSettings:IRapidTextBoxSettings, IDisposable{
/// <summary>
/// Reference to TpsResourceManager.
/// </summary>
private TpsResourceManager _tpsRM;
#region static private variables
/// <summary>
/// Keyword pattern.
/// </summary>
static private string _stKeyWordPattern;
/// <summary>
/// Keyword1 matches declaration heads at line start; LOCAL may repeat, and the trailing \s+ keeps
/// names such as "modules" from matching.
/// </summary>
static private string _stKeyword1 =
"^(\\s*module\\s+)|"+
"^(\\s*(local\\s+)*proc\\s+)|"+
"^(\\s*(local\\s+)*func\\s+)|"+
"^(\\s*(local\\s+)*trap\\s+)";
/// <summary>
/// Matches end-of-block keywords at line start; no trailing space is required, so "endprocX" also
/// matches its leading part.
/// </summary>
static private string _stKeyWord2 =
"^(\\s*endmodule)|"+
"^(\\s*endproc)|"+
"^(\\s*endfunc)|"+
"^(\\s*endtrap)";
/// <summary>
/// "then" is not anchored, so it matches anywhere on the line provided whitespace comes before it.
/// </summary>
static private string _stIfPattern=
"^(\\s*if\\s+)|"+
"(\\s+then\\s*)|"+
"^(\\s*elseif\\s+)|"+
"^(\\s*else\\s*)|"+
"^(\\s*endif)";
static private string _stWhilePattern=
"^(\\s*while\\s+)|"+
"(\\s+do)|"+
"^(\\s*endwhile)";
/// <summary>
/// from, to, step and do are unanchored, so they also match inside string literals when surrounded
/// by whitespace.
/// </summary>
static private string _stForPattern=
"^(\\s*for\\s+)|"+
"(\\s+from\\s+)|"+
"(\\s+to\\s+)|"+
"(\\s+step\\s+)|"+
"(\\s+do)|"+
"^(\\s*endfor)";
static private string _stTestPattern=
"^(\\s*test\\s+)|"+
"^(\\s*case\\s+)|"+
"^(\\s*default)|"+
"^(\\s*endtest)";
#endregion static private variables
/// <summary>
/// Matches Rapid value.
/// </summary>
static private string _ST_VALUE_PATTERN= @"\s*[-+]?([0-9]*\.)?[0-9]+([eE][-+]?[0-9]+)?\s*";
/// <summary>
/// Matches Rapid symbol.
/// </summary>
static private string _ST_RAPIDSYMBOL_PATTERN= @"\s*[a-zA-Z]+[a-zA-Z_0-9]*\s*";
/// <summary>
/// Default _lineNumbersVisible value.
/// </summary>
private bool _lineNumbersVisible;
/// <summary>
/// Hidden text pattern.
/// </summary>
static private string _stHiddenTextPattern=
"^(\\s*(LOCAL\\s+)*RECORD\\s+)|" +
"^(\\s*(LOCAL\\s+)*CONST\\s+)|" +
"^(\\s*(LOCAL\\s+)*VAR\\s+)|"+
"^(\\s*(LOCAL\\s+)*(TASK\\s+)*PERS\\s+)|"+
"^(\\s*(LOCAL\\s+)*ALIAS\\s+)";
/// <summary>
/// Noo text message.
/// </summary>
static private string _noTextMessage;
/// <summary>
/// static variable return by ReplaceInfo property.
/// </summary>
static private ReplaceInfo[]  _rplcInfo;
/// <summary>
/// Built from _rplcInfo only while the first instance is constructed; replacing ReplaceInfo later
/// does not rebuild this regex.
/// </summary>
static private Regex _rgxRplcInfoAltPattern;
///<summary>
/// Contains text object color.
///</summary>
private TextColorInfo _txtColorInfo;
///<summary>
/// Contains selected text color.
///</summary>
private TextColorInfo _selTxtColorInfo;
///<summary>
/// Contains debug pane color.
///</summary>
private System.Drawing.Color _dbgPaneColor;
/// <summary>
/// Contains syntax error color.
/// </summary>
private System.Drawing.Color _syntaxErrColor;
///<summary>
/// default value for KeyWordColor
///</summary>
private System.Drawing.Color _cKeyWord;
///<summary>
/// default value for CommentColor
///</summary>
private System.Drawing.Color _cComment;
///<summary>
/// Zoom-in image.
///</summary>
private static System.Drawing.Image _imgZmIn;
///<summary>
/// Zoom-out image.
///</summary>
private static System.Drawing.Image _imgZmOut;
/// <summary>
/// ScrollDown image.
///</summary>
private static System.Drawing.Image _imgScrollDown;
///<summary>
/// ScrollUp image.
///</summary>
private static System.Drawing.Image _imgScrollUp;
/// <summary>
/// ScrollLeft image.
///</summary>
private static System.Drawing.Image _imgScrollLeft;
/// <summary>
/// ScrollRight image.
///</summary>
private static System.Drawing.Image _imgScrollRight;
///<summary>
/// Page down image.
///</summary>
private static System.Drawing.Image _imgPageDown;
///<summary>
/// Page up image.
///</summary>
private static System.Drawing.Image _imgPageUp;
///<summary>
/// Motion pointer image.
///</summary>
private static System.Drawing.Image _imgMP;
///<summary>
/// Program pointer image.
///</summary>
private static System.Drawing.Image _imgPP;
///<summary>
/// default value for font size reduction per zoom-out step
///</summary>
private int _nZmStep;
///<summary>
/// default value for Max font size 
///</summary>
private int _nMaxFont;
///<summary>
/// default value for Min font size
///</summary>
private int _nMinFont;
///<summary>
/// default value for buffer size
///</summary>
private int _nBufferSize;
///<summary>
/// Contains number characters that make one tab stop.
///</summary>
private int _nTabStops= 2;
///<summary>
/// Reference to key word pattern.
///</summary>
private static Regex _rgxKeyWord;
///<summary>
/// Reference to RAPID editor system paramter.
///</summary>
private FPEditorSysSettings _fpSysSettings;
/// <summary>
/// DefaultSettings
/// </summary>
public static IRapidTextBoxSettings DefaultSettings{
// Each read creates a new instance and increments the shared reference count, so the caller must
// dispose what it gets.
get{
return new RapidTextBoxSettings();
}
}
/// <summary>
/// Reference counter. Used for Dispose
/// </summary>
private static int _refCount = 0;
/// <summary>
/// Lock object. Used for Dispose
/// </summary>
private static Object _lockRefCountObj = new Object();
/// <summary>
/// Set once this instance has released its reference.
/// </summary>
private bool _disposed;
/// <summary>
/// Constructor
/// </summary>
internal RapidTextBoxSettings(){
//----------------------------------------------
_tpsRM = new TpsResourceManager();
//----------------------------------------------
Monitor.Enter(_lockRefCountObj);
// The shared static state is built only when no live instance exists; later instances reuse it
// until the count falls back to zero.
try{
if (_refCount <= 0){
// One element is a number with optional sign, fraction and exponent such as "-1.5e3", or a symbol
// such as "p10"; both allow surrounding whitespace.
string stValuePattern = @"(("+_ST_VALUE_PATTERN+@")|("+_ST_RAPIDSYMBOL_PATTERN+@"))";
// The first entry matches a nested group of 3, 4, 4 and 6 elements; the second matches two groups
// of 6 elements. Each match is replaced by "*".
_rplcInfo = new ReplaceInfo[]{
new ReplaceInfo(@"(\[\s*\["+stValuePattern+","+stValuePattern+","+stValuePattern+@"\]\s*,\s*\["+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+@"\]\s*,\s*\["+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+@"\]\s*,\s*\["+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+@"\]\s*\])", "*"),
new ReplaceInfo(@"(\[\s*\["+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+@"\]\s*,\s*\["+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+","+stValuePattern+@"\]\s*\])", "*")
};
// CreateMatchPattern reads _rplcInfo, so it must run after the array above is assigned.
string stAlternativePattern =CreateMatchPattern();
_rgxRplcInfoAltPattern = new Regex(stAlternativePattern,RegexOptions.Compiled);
// Initialize private variables
_stKeyWordPattern = _stKeyword1 + "|" +_stKeyWord2 + "|" +_stIfPattern + "|" +_stWhilePattern + "|" +_stForPattern  + "|" +_stTestPattern;
_noTextMessage = "Buffer is empty because a variable is declared outside the\n" +"module scope. Declare the variable inside the module scope!!!";
_imgScrollUp    = _tpsRM.GetImage("TpsRapidEditorScrollUp.bmp");
_imgScrollDown  = _tpsRM.GetImage("TpsRapidEditorScrollDown.bmp");
_imgPageUp      = _tpsRM.GetImage("TpsRapidEditorPageUp.bmp");
_imgPageDown    = _tpsRM.GetImage("TpsRapidEditorPageDown.bmp");
_imgScrollLeft  = _tpsRM.GetImage("TpsRapidEditorScrollLeft.bmp");
_imgScrollRight = _tpsRM.GetImage("TpsRapidEditorScrollRight.bmp");
_imgZmIn        = _tpsRM.GetImage("TpsRapidEditorZoomIn.bmp");
_imgZmOut       = _tpsRM.GetImage("TpsRapidEditorZoomOut.bmp");
_imgPP          = _tpsRM.GetImage(@"tpu-programPointerR16.png");
_imgMP          = _tpsRM.GetImage(@"tpu-IRB16.png");
// Keywords are matched ignoring case, so "ENDPROC" and "EndProc" highlight the same way.
_rgxKeyWord     = new Regex(_stKeyWordPattern, RegexOptions.Compiled| RegexOptions.IgnoreCase);
}//if(_refCount)
// Counted after the shared setup so a failure inside the block leaves the count unchanged.
_refCount++;
}finally{
Monitor.Exit(_lockRefCountObj);
}
// Per-instance defaults are set outside the lock because they touch no shared state.
_txtColorInfo.BackColor = Color.White; 
_txtColorInfo.ForeColor = Color.Green;
_selTxtColorInfo.BackColor = Color.Blue;
_selTxtColorInfo.ForeColor = Color.White;
_lineNumbersVisible = true;
_dbgPaneColor = Color.White;
_syntaxErrColor = Color.Red;
_cKeyWord = Color.Blue;
_cComment = Color.Gray;
_nTabStops= 2;
// zoom steps for scrollbox
_nZmStep= 2;
// max font for scrollbox
_nMaxFont= 28;
// min font for scrollbox
_nMinFont = 8;
// maximum number of lines in buffer for scrollbox
_nBufferSize= 50;
}
/// <summary>
/// Constructor
/// </summary>
internal RapidTextBoxSettings(FPEditorSysSettings fpSysSettings):this(){
// When a settings object is passed in, HideText uses it instead of opening a temporary one on each
// access.
_fpSysSettings = fpSysSettings;
}
/// <summary>
/// Dispose
/// </summary>
public void Dispose(){
// Each instance releases its reference only once; the <= 0 test in the constructor then rebuilds
// the shared state.
Monitor.Enter(_lockRefCountObj);
try{
if(_disposed) return;
_disposed = true;
--_refCount;
// The last holder clears all shared statics, so other code still holding a reference to these
// images or regexes keeps only its own copy of the reference.
if(_refCount <= 0){
//Cleanup
_stKeyWordPattern = null;
_noTextMessage = null;
_rplcInfo = null;
_rgxRplcInfoAltPattern = null;
_rgxKeyWord = null;
_imgZmIn        = null;
_imgZmOut       = null;
_imgScrollDown  = null;
_imgScrollUp    = null;
_imgScrollLeft  = null;
_imgScrollRight = null;
_imgPageDown    = null;
_imgPageUp      = null;
_imgMP          = null;
_imgPP          = null;
}
}finally{
Monitor.Exit(_lockRefCountObj);
}
}
/// <summary>
/// pattern used to find matches that should be replaced.
/// </summary>
private string CreateMatchPattern(){   
// Every pattern is followed by "|" and a final tab closes the list, e.g. "A|B|\t", so a tab
// character is also a match.
StringBuilder sb = new StringBuilder();    
for(int i = 0; i < _rplcInfo.Length; i++){   
sb.Append(_rplcInfo[i].Pattern);   
sb.Append("|");   
}
sb.Append("\t");   
return sb.ToString();  
}
/// <summary>
/// Returns Regular expression of RPlaceInfo 
/// </summary>
public Regex RegExReplaceInfoAltPattern{
get{
return _rgxRplcInfoAltPattern;
}
}
/// <summary>
/// BufferSize -Gets or sets the number of lines represented in the buffer.
/// </summary>
public int BufferSize{
get{
return this._nBufferSize;
}
set{
// Zero is accepted and means an empty buffer; only negative counts are rejected.
if (value < 0 ){
throw new System.ArgumentOutOfRangeException(
"Number of lines cannot be minus than zero");
}
this._nBufferSize = value;
}
}
/// <summary>
/// Reads and writes the controller's HideDeclarations setting, not a field; without an injected
/// object a temporary one is created and disposed per access.
/// </summary>
public bool HideText{ 
get{ 
try{ 
if (this._fpSysSettings != null){ 
return this._fpSysSettings.HideDeclarations; 
} else{ 
using(FPEditorSysSettings fpSysSettings = new FPEditorSysSettings()) { 
return fpSysSettings.HideDeclarations; 
} 
} 
} catch(GeneralException e){ 
ExceptionHelp.ReThrowException(this, "get HideText", e); 
} catch(Exception e){ 
ExceptionHelp.GenerateException(this, "get HideText", e);} 
// Reached only if the exception helpers return without throwing.
return false; 
} 
set{ 
try{ 
if (this._fpSysSettings != null){ 
this._fpSysSettings.HideDeclarations = value; 
} else{ 
using(FPEditorSysSettings fpSysSettings = new FPEditorSysSettings()) { 
fpSysSettings.HideDeclarations = value; 
} 
} 
} catch(GeneralException e){ 
ExceptionHelp.ReThrowException(this, "set HideText", e); 
} catch(Exception e){ 
ExceptionHelp.GenerateException(this, "set HideText", e);
} 
} 
}
/// <summary>
/// LineNumbersVisible
/// </summary>
public bool LineNumbersVisible{
get{
return this._lineNumbersVisible;
}
set{
this._lineNumbersVisible = value;
}
}
/// <summary>
/// RegexKeyWord  -Gets regular expression for key words used to color keywords in the TpsRapidTextBox.
/// </summary>
public  Regex RegexKeyWord{
get{
return _rgxKeyWord;
}
}
public Color CommentColor{
get { 
return this._cComment;
}
set { 
this._cComment = value;
}
}
/// <summary>
/// Setting this changes only the stored text; RegexKeyWord stays compiled from the pattern used at
/// first construction.
/// </summary>
public string KeyWordPattern{
get{ 
return _stKeyWordPattern;
}
set{
_stKeyWordPattern = value;
}
}
public string NoTextMessage{
get { 
return _noTextMessage; 
}
set {
_noTextMessage = value;
}
}
public Color KeyWordColor{
get { 
return this._cKeyWord;
}
set { 
this._cKeyWord = value;
}
}
 /// <summary>
 /// HiddenTextPattern- Gets a patern used to Hide
 /// text that can not be changed.
 /// </summary>
 public string HiddenTextPattern{
  // Declarations that match this pattern at line start are the ones hidden; LOCAL, and TASK before
  // PERS, may precede the keyword.
  get { 
   return  _stHiddenTextPattern;
  }
  set {
   _stHiddenTextPattern = value;
  }
 }
 /// <summary>
 /// ReplaceInfo- Gets regular expression used when 
 /// searching for key values in the buffer.
 /// </summary>
 public ReplaceInfo[] ReplaceInfo{
  get { 
   return _rplcInfo;
  }
  set {
   _rplcInfo = value;
  }
 }
 /// <summary>
 /// Text- Gets or Sets color information about the default TEXT
 /// </summary>
 public TextColorInfo Text{
  get{
   return this._txtColorInfo;
  }
  set{
   this._txtColorInfo = value;
  }
 } 
 /// <summary>
 /// SelectedText- Gets or sets color information about a selected text 
 /// </summary>
 public TextColorInfo SelectedText{
  get{
   return this._selTxtColorInfo;
  }
  set{
   this._selTxtColorInfo = value;
  }
 } 
 /// <summary>
 /// DebugPaneColor- Gets or sets the color of the current debug pane 
 /// </summary>
 public Color DebugPaneColor{
  get{
   return this._dbgPaneColor;
  }
  set{
   this._dbgPaneColor = value;
  }
 }
 /// <summary>
 /// SyntaxErrorColor- Gets or sets information about syntax error line.
 /// </summary>
 public Color SyntaxErrorColor{
  get {
   return this._syntaxErrColor;
  }
  set {
   this._syntaxErrColor = value; 
  }
 }
 /// <summary>
 /// TabStops- Gets or sets the number of characters that make up 
 ///           each tab stop in the text buffer.
 /// </summary>
 public int TabStops{
  get {
   return this._nTabStops;
  }
  set {
   this._nTabStops = value; 
  }
 }
 /// <summary>
 /// ZoomIn_Image- Gets or sets zoom-in image.
 /// </summary>
 public Image ZoomInImage{
  // Image properties are static, so setting one on any instance changes it for every instance.
  get{
   return _imgZmIn;
  }
  set{
   _imgZmIn = value;
  }
 }
 /// <summary>
 /// ZoomOut_Image- Gets or sets zoom-out image.
 /// </summary>
 public Image ZoomOutImage{
  get{
   return _imgZmOut;
  }
  set{
   _imgZmOut = value;
  } 
 } 
 /// <summary>
 /// ScrollDown_Image- Gets or sets vertical scroll-down image.
 /// </summary>
 public Image ScrollDownImage{
  get{
   return _imgScrollDown;
  }
  set{
   _imgScrollDown = value;
  } 
 }
 /// <summary>
 /// ScrollUp_Image- Gets or Sets vertical scroll-up image.
 /// </summary>
 public Image ScrollUpImage{
  get{ 
   return _imgScrollUp;
  }
  set{
   _imgScrollUp = value;
  }
 } 
 /// <summary>
 /// ScrollLeft_Image- Gets or Sets horizontal scroll-left image.
 /// </summary>
 public Image ScrollLeftImage{
  get{
   return _imgScrollLeft;
  } 
  set{
   _imgScrollLeft = value;
  }
 }
 /// <summary>
 /// ScrollRight_Image- Gets or Sets horizontal scroll-right image.
 /// </summary>
 public Image ScrollRightImage{
  get{
   return _imgScrollRight;
  } 
  set{
   _imgScrollRight = value;
  }
 }
 /// <summary>
 /// PageUp_Image- Gets or Sets page-up image.
 /// </summary>
 public Image PageUpImage{
  get{ 
   return _imgPageUp;
  }
  set{
   _imgPageUp = value;
  }
 }
 /// <summary>
 /// PageDown_Image- Gets or Sets page-down image.
 /// </summary>
 public Image PageDownImage{
  get{
   return _imgPageDown;
  }
  set{
   _imgPageDown = value;
  }  
 }
 /// <summary>
 /// MotionPointerImage- Gets or Sets motion pointer image.
 /// </summary>
 public Image MotionPointerImage{
  get{ 
   return _imgMP;
  }
  set{
   _imgMP = value;
  }  
 }
 /// <summary>
 /// ProgramPointerImage- Gets or Sets program pointer 
 ///
 /// </summary>
 public Image ProgramPointerImage{
  get{
   return _imgPP;
  }
  set{
   _imgPP = value;
  }  
 }
 /// <summary>
 /// ZoomStep- Gets or Sets font zoom-in/zoom-out step
 /// </summary>
 public int ZoomStep{
  // Font size changes by this many points per zoom step, e.g. 8 to 28 takes 10 steps at the
  // default of 2.
  get{    return _nZmStep;  }
  set{   _nZmStep = value;  }  
 }
 /// <summary>
 /// MaxFontSize- Gets or Sets maximum font size in TpsRapidTextBox 
 /// </summary>
 public int MaxFontSize{
  get{    return _nMaxFont;  }
  set{   _nMaxFont = value;  }  
 }
 /// <summary>
 /// MinFontSize- Gets or Sets minimum font size in TpsRapidTextBox 
 /// </summary>
 public int MinFontSize{
  get{    return _nMinFont;  }
  set{   _nMinFont = value;  }  
 }
}
/// <summary>
/// Event arguments.
/// </summary>
public class TextOriginEventArgs : System.EventArgs{
/// <summary>
/// Row and column of the text origin; the values are left to whoever raises the event.
/// </summary>
public int Row;
public int Column;
public TextOriginEventArgs(){}
}
}
