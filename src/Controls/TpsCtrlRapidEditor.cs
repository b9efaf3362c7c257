/*
 * Shows a Rapid module in a RapidTextBox that holds a window of module rows fetched from the
 * ControllerServer, with a same-sized Label laid over it for messages such as an encoded, no-view
 * or missing module. Text is pulled into the box in buffered windows around a target row. The
 * window covers the whole module, or, when the settings' HideText flag is set, two ranges around
 * the current routine. Selection state lives in a TpsRapidSelectionManager, and its
 * SelectionChanged event drives highlighting in the box and is forwarded to TextSelectionChanged
 * subscribers. Program and motion pointer markers are reapplied after loads. LoadModule,
 * DisplayMsgInTextBox, updateModuleRowCount and ShowProgramPointer route their work through Invoke
 * or BeginInvoke so it runs on the control's UI thread.
 */
using System;
using System.Runtime.CompilerServices;

using System.Reflection;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using DRAVEVIO.Robotics.Tps;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Resources;
using DRAVEVIO.Robotics.Tps.RapidTextBox;

using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl;

using static DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics.Dcl.Cfg;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Dcl.Data;

using DRAVEVIO.Robotics.Dcl.Base;
using static DRAVEVIO.Robotics.Dcl.Jogging;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls 
{
  using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;
  /// <summary>
  /// Columns cross a boundary in this class: TextPos values and the selection manager use 1-based
  /// columns, while the RapidTextBox takes 0-based ones. Positions going into the box are therefore
  /// lowered by one, and clicked columns coming out of it are raised by one.
  /// </summary>
  public class TpsCtrlRapidEditor : TpsControl
  {
     /// <summary>
     /// Buffer size, in rows, used whenever Rapid execution is not Running. While running, the
     /// buffer is set to the visible editor rows plus two instead.
     /// </summary>
     private const int _EDIT_BUFFER_SIZE=50;

     #region private variables

     /// <summary>
     /// Shared settings object. Its BufferSize is rewritten before each load, and its HideText flag
     /// chooses between whole-module and routine-centred loading. It must be assigned before
     /// InitializeComponent, which builds the text box and the label colour from it.
     /// </summary>
     private IRapidTextBoxSettings  _txtBoxSettings;
     private RapidTextBox          _tpsCtrlRapidText;

     /// <summary>
     /// Cached module row count. Only updateModuleRowCount refreshes it, and ProgramChanged reads
     /// it to bound the loaded window.
     /// </summary>
     private int                  _nRowCount;
    
     /// <summary>
     /// Message label, the same size as the text box and brought in front of it to show a message
     /// in place of code. LoadModuleUI hides it again when it loads text.
     /// </summary>
     internal Label                _lblMsg;

     /// <summary>
     /// Holds the selected object and the selected text range in 1-based module coordinates.
     /// Highlighting in the text box is derived from its state.
     /// </summary>
     private TpsRapidSelectionManager _selectionManager;

     /// <summary>
     /// Gives access to the loaded module, the current routine info, the execution status and the
     /// program and motion pointers.
     /// </summary>
     private ControllerServer   _cServer;

     /// <summary>
     /// While true, TextSelectionChangedEventHandler does nothing at all, so neither highlighting
     /// nor TextSelectionChanged notifications happen.
     /// </summary>
     private bool               _bSelectionDisabled;

     /// <summary>
     /// Switches clicks and highlighting into range mode: a click extends a range from the selected
     /// object's start instead of selecting the object under the click.
     /// </summary>
     private bool               _bMultiLineSelect;
	
    
      /// <summary>
      /// Created only when a semantic error is reported from TextSelectionChangedEventHandler.
      /// </summary>
      private TpsResourceManager _tpsRManager;
     #endregion

     #region WaterMarks

     /// <summary>
     /// Watermark flags that EnableEditor restores. DisableEditor saves the active flags here.
     /// SetLargeViewWaterMarks and SetSmallViewWaterMarks record their choice here even when they
     /// cannot apply it at once.
     /// </summary>
     RapidTextBox.WaterMarksFlags _prevWaterMarks=RapidTextBox.WaterMarksFlags.AllowAllWaterMarks;

     #endregion

     #region public interface

    /// <summary>
    /// The selection manager is created and subscribed before InitializeComponent and Relax,
    /// because Relax resets its members. _txtBoxSettings is set first because InitializeComponent
    /// reads it. Any exception is passed to ExceptionHelp.GenerateException.
    /// </summary>
    internal TpsCtrlRapidEditor(ControllerServer cServer, IRapidTextBoxSettings settings)
    {
      try
      {  
        _cServer     = cServer;
        _selectionManager = new TpsRapidSelectionManager(_cServer);
        _selectionManager.SelectionChanged += new EventHandler(TextSelectionChangedEventHandler);

        _txtBoxSettings= settings;

        InitializeComponent();

        // Shows the no-module message if the server has no module yet, and clears any leftover
        // selection state.
        Relax(null, null);
        
        Name="PrgEd";
        
      }
	  catch (Exception e)
	  {
        ExceptionHelp.GenerateException(this, "TpsCtrlRapidEditor", e);	  
	  }
    }
    
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing)
    {

      try
      {
        // The whole body, base.Dispose included, runs only while the control is not yet disposed,
        // so a second call does nothing.
        if (!IsDisposed)
        {
          if (disposing)
          {
            if ( _tpsCtrlRapidText != null )
              _tpsCtrlRapidText.Dispose();
            
            _tpsCtrlRapidText = null;

            if ( _lblMsg != null ) 
              _lblMsg.Dispose();
                
            _lblMsg = null;

            // Removing a newly built delegate works because delegates compare equal when they have
            // the same target and method.
            if (_selectionManager!=null)
                _selectionManager.SelectionChanged -= new EventHandler(TextSelectionChangedEventHandler);
          }

          base.Dispose(disposing);
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "Dispose", e);
      }
    }

    #region events 

    /// <summary>
    /// Backing field for TextSelectionChanged, raised at the end of
    /// TextSelectionChangedEventHandler.
    /// </summary>
    private event TextSelectionEventHandler _TextSelectionChanged;
	/// <summary>
	/// When this event has subscribers, ProgramChanged raises it instead of reloading the text
	/// itself. The program pointer, motion pointer and selection updates still follow.
	/// </summary>
	public event EventHandler UserProgramChange;

    /// <summary>
    /// Adds and removes event handlers
    /// </summary>
    public event  TextSelectionEventHandler TextSelectionChanged
    {
      // Rejects a delegate that is already in the invocation list and writes a trace line, so
      // adding the same handler twice leaves one subscription. Removal is plain.
      add { 
        if (_TextSelectionChanged != null)
        { 
          Delegate[] Delegates = _TextSelectionChanged.GetInvocationList();
          foreach (Delegate D in Delegates)
          {
            if (D.Equals(value))
            {
              NetTrace.Write("[TpsCtrlRapidEditor] TextSelectionChanged - delegate already added!\n");
              return;
            }
          }
        }
        _TextSelectionChanged += value; 
      }
      remove { _TextSelectionChanged -= value; }
    }

    #endregion

    #region public properties

    
    public int NumberOfVisibleRows
    {
      get
      {
        // Stays -1 if reading the row count throws and GenerateException returns.
        int numberOfVisibleRows= -1;
        try
        {
          numberOfVisibleRows = _tpsCtrlRapidText.NoOfEditorRows; 
        }
        catch (Exception e)
        {
          ExceptionHelp.GenerateException(this, "get_NumberOfVisibleRows", e);
        }

        return numberOfVisibleRows;
      }
    }

    public IRapidTextBoxSettings TextBoxSettings
    {
      get { return _txtBoxSettings; }
    }

    /// <summary>
    /// First visible row as reported by the text box. The scroll-into-view checks in
    /// SelectRapidObject and SelectTextRange compare against it.
    /// </summary>
    public int TopRow
    {
      get { return _tpsCtrlRapidText.TopMostRow; }
    }


    /// <summary>
    /// Current text range from the selection manager, in 1-based columns. It may be null or
    /// TextPos.Empty when nothing is selected.
    /// </summary>
    public TextPos SelectedText
    {
      get { return _selectionManager.SelectedText; }
    }

    

    public ObjectInfo SelectedObject
    {
      get { return _selectionManager.SelectedObject; }
      set { _selectionManager.SelectedObject = value; }
    }

    
    public ObjectInfo PreviousSelectedObject
    {
      get { return _selectionManager.PreviousSelectedObject; }
    }

    public bool MultiLineSelect
    {
      get { return _bMultiLineSelect; }
      set { _bMultiLineSelect = value; }
    }

    
    internal RapidTextBox RapidEditorTextBox
    {
      get { return _tpsCtrlRapidText; }
    }


    #endregion public properties

    #region public methods

    /// <summary>
    /// Only silences the selection-changed handler. The selection manager still records selections
    /// while this is in effect.
    /// </summary>
    public void DisableSelections()
    {
      _bSelectionDisabled = true;
    }

    public void EnableSelections()
    {
      _bSelectionDisabled = false;
    }

    /// <summary>
    /// Saves the active watermark flags, turns watermarks off and disables the box. It does nothing
    /// if the box is already disabled, so repeated calls cannot overwrite the saved flags with
    /// NO_WATERMARKS.
    /// </summary>
    public void DisableEditor()
    {
      try
      {
         if (_tpsCtrlRapidText.Enabled)
         {
            _prevWaterMarks = _tpsCtrlRapidText.WaterMarkFlag;
            _tpsCtrlRapidText.WaterMarkFlag = RapidTextBox.WaterMarksFlags.NO_WATERMARKS;
            _tpsCtrlRapidText.Enabled = false;
         }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "DisableEditor", e);
      }
    }

    /// <summary>
    /// Restores the flags saved by DisableEditor, or the flags last recorded by
    /// SetLargeViewWaterMarks or SetSmallViewWaterMarks, then re-enables the box. It does nothing
    /// if the box is already enabled.
    /// </summary>
    public void EnableEditor()
    {
      try
      {
        if (!_tpsCtrlRapidText.Enabled)
        {
           _tpsCtrlRapidText.WaterMarkFlag = _prevWaterMarks;
           _tpsCtrlRapidText.Enabled = true;
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "EnableEditor", e);
      }
    }

    /// <summary>
    /// Clears both the highlight in the text box and the manager's selection. SelectRapidObject and
    /// SelectTextRange call this to drop a selection completely when there is nothing to highlight.
    /// </summary>
    public void ClearSelection()
    {
      try
      {
        _tpsCtrlRapidText.ClearSelection();
        _selectionManager.ClearSelection();
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ClearSelection", e);
      }
    }

    /// <summary>
    /// Allow the watermarks in full view mode and
    /// is used when execution is STOPPED
    /// </summary>
    public void SetLargeViewWaterMarks()
    {
       try
       { 		    

         // While execution is Running, the active flags are left alone and the choice is only
         // stored, for EnableEditor to restore.
         if (_cServer.RapidExecutionStatus != ExecutionStatus.Running)
         { 
            _tpsCtrlRapidText.WaterMarkFlag = RapidTextBox.WaterMarksFlags.AllowAllWaterMarks;
         } 
         _prevWaterMarks = RapidTextBox.WaterMarksFlags.AllowAllWaterMarks;

		 
		}
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetLargeViewWaterMarks", e);
      }		
    }

    public void SetSmallViewWaterMarks()
    {
		try
		{ 		    
         // Same rule as SetLargeViewWaterMarks, with LARGEVIEW_WTRMRKS_NOT_RUNNING as the flags.
         if (_cServer.RapidExecutionStatus != ExecutionStatus.Running)
         {  
           _tpsCtrlRapidText.WaterMarkFlag = RapidTextBox.WaterMarksFlags.LARGEVIEW_WTRMRKS_NOT_RUNNING;
         }
         _prevWaterMarks = RapidTextBox.WaterMarksFlags.LARGEVIEW_WTRMRKS_NOT_RUNNING;
		}
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetSmallViewWaterMarks", e);
      }		
    }

    /// <summary>
    /// Returns the indent string of a row as the text box holds it, or an empty string if that
    /// throws. Its Length serves as the 0-based column of the first character after the indent, and
    /// Length + 1 as the 1-based one.
    /// </summary>
    public string GetRowIndent(int row)
    {
        string rowIndent = string.Empty;
        try
        {
        rowIndent =_tpsCtrlRapidText.GetLineIndent(row);
        }
        catch (Exception e)
        {
            ExceptionHelp.GenerateException(this, "GetRowIndent", e);
        }
        return rowIndent;
    }

    /// <summary>
    /// Serve a request to display a message in the text editor.
    /// Display or not display the text editor.
    /// </summary>
    /// <param name="sender">should be a string - what we want to display in m_viewTextBox</param>
    /// <param name="e">not used</param>
    private void OnDisplayMsgInTextBox(object sender, EventArgs e)
    {
      try
      {
        // The message arrives in the sender argument. Anything other than a string shows an empty
        // label.
        string strMsg = sender as string;
        if (strMsg == null)
          strMsg = string.Empty;
            
        _lblMsg.Text    = strMsg;
        _lblMsg.Visible = true;
        // The label is raised above the text box, which stays underneath unchanged.
        _lblMsg.BringToFront();
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "OnDisplayMsgInTextBox", ex);
      }
    }

    /// <summary>
    /// Invoke runs OnDisplayMsgInTextBox synchronously on the thread that owns the control. A
    /// GeneralException is rethrown through ExceptionHelp, and other exceptions are wrapped.
    /// </summary>
    internal void DisplayMsgInTextBox(string msg)
    {
      try
      {
        base.Invoke(new EventHandler(OnDisplayMsgInTextBox), new object[] {msg});//update view
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "DisplayMsgInTextBox", ex);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "DisplayMsgInTextBox", e);
      }
    }

    /// <summary>
    /// Loads a module when the server has no current routine. It loads the rows from the
    /// declaration's first row up to just before the first routine, then appends the declaration's
    /// last row after them.
    /// </summary>
    private void LoadRoutineLessModuleEx()
    {
        try
        {
            // Module URL in the form DomainPath/Name, used for the symbol and object-list queries
            // below.
            string sModUrl = _cServer.Module.Info.DomainPath + "/" + _cServer.Module.Name;
 
            // determine where the declaration begins
            TextPos textPosDec;
            TextPos textPostModDec;
            _cServer.Module.GetSymbolDeclaration(sModUrl, out textPosDec, out textPostModDec);

            // determine where the routines begins
            TextPos textPosRoutine;
            _cServer.Module.GetObjectListExt(sModUrl, RobObjectListType.AccessInfoStart, out textPosRoutine);

            int nEndRow;

            // A position whose start column lies past its end column on a single row is treated
            // throughout this class as no position found. Without an AccessInfoStart position, the
            // RaccessInfoStart position sets the end row. If neither exists, only the
            // declaration's first row is loaded before the appended row.
            if( (textPosRoutine.StartRow == textPosRoutine.EndRow) &&
                (textPosRoutine.StartColumn > textPosRoutine.EndColumn))
            {
                _cServer.Module.GetObjectListExt(sModUrl,RobObjectListType.RaccessInfoStart,out textPostModDec);
                if( (textPostModDec.StartRow == textPostModDec.EndRow) &&
                    (textPostModDec.StartColumn > textPostModDec.EndColumn))
                {
                    nEndRow = textPosDec.StartRow;
                }
                else
                {
                    nEndRow = textPostModDec.StartRow - 1;
                }
            }
            else
            {
                // Stops one row above the first routine. Example: a declaration starting at row 1
                // and a routine at row 21 load rows 1 to 20.
                nEndRow = textPosRoutine.StartRow - 1;
            }

            string strRange0 = _cServer.Module.GetText(textPosDec.StartRow, nEndRow);
            string strRange1 = _cServer.Module.GetText(textPosDec.EndRow, textPosDec.EndRow);
 
            // Scrolling is limited so it cannot go above the declaration's first row.
            _tpsCtrlRapidText.MinScrollRow = textPosDec.StartRow;
 			// In that example the fourth argument is (20 - 1) + 2 = 21, which is the 20 loaded
 			// rows plus the single row appended next.
 			_tpsCtrlRapidText.SetText(strRange0, textPosDec.StartRow, textPosDec.StartRow,(nEndRow-textPosDec.StartRow)+2, true, 0);
			_tpsCtrlRapidText.AppendText(strRange1, textPosDec.EndRow);
        }
        catch (GeneralException ex)
        {
            ExceptionHelp.ReThrowException(this, "LoadRoutineLessModuleEx", ex);
        }
        catch (Exception e)
        {
            ExceptionHelp.GenerateException(this, "LoadRoutineLessModuleEx", e);
        }
    }

    private void _updateModuleRowCount(object sender, EventArgs e)
    {
      try
      {
        // Runs on the UI thread, reached only through updateModuleRowCount.
        _nRowCount = _cServer.ModuleRowCount;
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "_updateModuleRowCount", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "_updateModuleRowCount", ex);
      }
    }

    /// <summary>
    /// Refreshes _nRowCount synchronously through Invoke, so ProgramChanged reads the new count
    /// directly after this call.
    /// </summary>
    private void updateModuleRowCount()
    {
      try
      {
        base.Invoke(new EventHandler(_updateModuleRowCount));

      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "updateModuleRowCount", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "updateModuleRowCount", ex);
      }
    }

    /// <summary>
    /// Routine-centred load used when HideText is set. The window is centred on tp.StartRow. If the
    /// window would start before the last row of the tpRoutineEnd area, two ranges are loaded
    /// instead: the module rows before tpRoutineEnd.StartRow, and the rows after
    /// tpRoutineEnd.EndRow. The rows in between are then not put in the box. Without a current
    /// routine, the method falls back to LoadRoutineLessModuleEx.
    /// </summary>
    internal void LoadModuleEx(TextPos tp)
    {
      try
      {
        if (_cServer.RoutineInfo != null)
        {
          string sRoutineUrl = _cServer.RoutineInfo.SymbolUrl;
        
          TextPos tpModulePos;
          TextPos tpRoutineEnd;

          // tpRoutineEnd is then taken from the RaccessInfoStart query on the next line, replacing
          // the declaration's second output.
          _cServer.Module.GetSymbolDeclaration(sRoutineUrl, out tpModulePos, out tpRoutineEnd);
          _cServer.Module.GetObjectListExt(sRoutineUrl, RobObjectListType.RaccessInfoStart, out tpRoutineEnd);

          // Counts the spare buffer rows beyond the visible ones; half of them go above the target
          // row. Example: a buffer of 50, 12 visible rows and tp.StartRow 100 give 38 spare rows
          // and a start row of 81.
          int bufferFreeSpace = _tpsCtrlRapidText.BufferSize - _tpsCtrlRapidText.NoOfEditorRows;

          #region String0
          int startRow0 = tp.StartRow - (bufferFreeSpace /2);
          // The window would start before the end of the tpRoutineEnd area, so loading starts at
          // the module's first row instead and is split around that area.
          if (startRow0 < tpRoutineEnd.EndRow)
          {
            // routine0 --> end ---> code0
            startRow0 = tpModulePos.StartRow;

            int endRow0;
            // If tpRoutineEnd is the empty position, the first range is only the module's first
            // row.
            if ((tpRoutineEnd.StartRow == tpRoutineEnd.EndRow) &&
                (tpRoutineEnd.StartColumn > tpRoutineEnd.EndColumn))
              endRow0 = tpModulePos.StartRow;
            else
              endRow0 = tpRoutineEnd.StartRow - 1;
            
            String strRange0 = _cServer.Module.GetText(tpModulePos.StartRow, endRow0);
            #endregion

            #region Couting rows
            // Example: module rows 1 to 200, tpRoutineEnd rows 10 to 40 and a buffer of 50 give
            // totalRow0 = 9, totalRow1 = 161 and totalCount = 120, so endRow1 = 40 + 1 + 50 - 9 =
            // 82. When both parts fit in the buffer (totalCount below zero), the second range runs
            // to the module's end.
            int totalRow0 = endRow0 - tpModulePos.StartRow + 1;
            int totalRow1 = tpModulePos.EndRow - tpRoutineEnd.EndRow + 1;

            int totalCount = totalRow0 + totalRow1 - _tpsCtrlRapidText.BufferSize;

            int endRow1;
            if (totalCount < 0)
                endRow1 = tpModulePos.EndRow;
             else                
                endRow1 = tpRoutineEnd.EndRow + 1 + _tpsCtrlRapidText.BufferSize - totalRow0;
            #endregion

            #region String1
            String strRange1 = _cServer.Module.GetText(tpRoutineEnd.EndRow + 1, endRow1);

            _tpsCtrlRapidText.MinScrollRow = tpModulePos.StartRow;
            int activeRowPos;

            // If the target is the first row after the tpRoutineEnd area, the view starts at the
            // module's first row. Otherwise it starts one row above the target.
            if (tp.StartRow == tpRoutineEnd.EndRow+1)
              activeRowPos= tpModulePos.StartRow;
            else
            { 
              activeRowPos = tp.StartRow - 1 ;
            }

            // The first range is set with the module's end row as the fourth argument. The second
            // range is then appended starting at the row after the tpRoutineEnd area.
            _tpsCtrlRapidText.SetText(strRange0, tpModulePos.StartRow, activeRowPos, tpModulePos.EndRow, true, 0); 

   	        _tpsCtrlRapidText.AppendText(strRange1,tpRoutineEnd.EndRow + 1);
            #endregion
          }
          else
          {  
             // Single window of BufferSize rows from the centred start, cut off at the module's
             // end row.
             int endRow = startRow0 + _tpsCtrlRapidText.BufferSize;
			 if (endRow>tpModulePos.EndRow)
				endRow=tpModulePos.EndRow;

             string strRange= _cServer.Module.GetText(startRow0,endRow);

            int activeRowPos;
            if (tp.StartRow == tpRoutineEnd.EndRow+1)
              activeRowPos= tpModulePos.StartRow;
            else
            { 
              activeRowPos = tp.StartRow - 1 ;
            }

            _tpsCtrlRapidText.MinScrollRow = tpModulePos.StartRow;
            _tpsCtrlRapidText.SetText(strRange,
                                  startRow0,
                                  activeRowPos,
                                  tpModulePos.EndRow,
                                  false,
                                  0);
          }
        }
        else
        {
            LoadRoutineLessModuleEx();
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "LoadModuleEx", ex);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "LoadModuleEx", e);
      }
    }

    /// <summary>
    /// Load the module w.r.t a routine in the module, where applicable.
    /// The routine is based on the text position supported in the parameter
    /// </summary>
    /// <param name="tp">Text position - sub routine</param>
    public void LoadModule(TextPos tp)
    {
      try
      {
        // Invoke runs LoadModuleUI synchronously on the UI thread, passing tp as the sender.
        this.Invoke(new EventHandler(LoadModuleUI), new object[] {tp, EventArgs.Empty});//update view
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "LoadModule", e);
      }
    }

    /// <summary>
    /// Chooses what to show. An encoded module, a no-view module or a null position each produce a
    /// message; otherwise the module text around tp is loaded. After a load, it reapplies the
    /// program pointer. When the motion pointer is in this module, it also selects and highlights
    /// the argument at the motion pointer.
    /// </summary>
    private void LoadModuleUI(object sender, EventArgs e)
    {
      try
      {
        _selectionManager.ResetSelectionMembers();

        ModuleAttributes modAttrib = _cServer.ModuleAttributes;

        if (modAttrib.Encoded)
        {
          DisplayMsgInTextBox(Resources.Manager.GetString("VIEWRCO_TXT_MODULEENCODED"));
        }
        else if (modAttrib.NoView)
        {
          DisplayMsgInTextBox(Resources.Manager.GetString("VIEWRCO_TXT_MODULENOVIEW"));		
        }
        else if (sender != null)
        {
          TextPos tp = sender as TextPos;

          if (_cServer.RapidExecutionStatus == ExecutionStatus.Running)
          {
            // While running, only two rows beyond the visible ones are buffered.
            _txtBoxSettings.BufferSize= _tpsCtrlRapidText.NoOfEditorRows +2;
          }
          else
          {
            _txtBoxSettings.BufferSize = _EDIT_BUFFER_SIZE;
          }

          _lblMsg.Visible = false;
          // Layout is suspended for the load and resumed in the finally block.
          _tpsCtrlRapidText.SuspendLayout();
          if (_txtBoxSettings.HideText)
          {
            LoadModuleEx(tp);
          }
          else
          {
            int rowCount = _cServer.ModuleRowCount;  
            // offset by one we do not have row 0
            int toprow = tp.StartRow-1; 	  	  
            if (toprow < 1)
              toprow=1;

            int noOfEditorRows= _tpsCtrlRapidText.NoOfEditorRows;
            int numbersOfPreRows = _tpsCtrlRapidText.BufferSize-noOfEditorRows;

            // Half of the spare buffer rows go above the top row. Example: a buffer of 50, 12
            // editor rows and top row 99 give 38 spare rows, start row 80 and end row 130.
            int endRow, startRow= toprow-numbersOfPreRows/2;

            if (startRow<1)
              startRow=1;
					
            endRow = startRow + _tpsCtrlRapidText.BufferSize;

            // If the window would pass the module's last row, -1 is passed to GetText as the end
            // row instead of a row number.
            if (endRow>rowCount)
              endRow=-1;

              string module = _cServer.Module.Info.DomainPath+"/"+_cServer.Module.Name;

              TextPos textPos;
              _cServer.Module.GetObjectListExt(module, RobObjectListType.LanguageStart, out textPos);

              // Row where the LanguageStart object begins, or 0 when the query returns the empty
              // position. It is passed to SetText as its last argument.
              int languageRow= ((textPos.StartRow==textPos.EndRow) && 
                                (textPos.StartColumn>textPos.EndColumn)) ? 0 : (textPos.StartRow);

              string s= _cServer.Module.GetText(startRow, endRow);
              // append string 
              _tpsCtrlRapidText.SetText(s, startRow, toprow, rowCount, true, languageRow);
          }

          ProgramPointer pp = _cServer.ProgramPointer;
          // Markers are drawn only when the pointer lies in the module being shown, which the URL
          // comparison decides. Otherwise the program counters are cleared.
          if ((pp!= null)&&(pp.Module.Url==_cServer.Module.Info.Url))
          {
           	_tpsCtrlRapidText.SetProgramPointer(pp.Position.StartRow);
            }
          else
            _tpsCtrlRapidText.ClearProgramCounters();

          ProgramPointer mp = _cServer.MotionPointer;
          if ((mp!=null) && (mp.Module.Url==_cServer.Module.Info.Url))
          {  
            _tpsCtrlRapidText.SetMotionPointer(mp.Position.StartRow);
            // The selection follows the motion pointer: the manager picks the argument at its row
            // and column. The result is then highlighted with columns converted to 0-based.
            _selectionManager.SelectArgument(mp.Position.StartRow, mp.Position.StartColumn);
            
            if (_selectionManager.SelectedObject != null)
            {
              _tpsCtrlRapidText.SelectTextRange(_selectionManager.SelectedObject.Position.StartRow,
                                                _selectionManager.SelectedObject.Position.StartColumn - 1,
                                                _selectionManager.SelectedObject.Position.EndRow,
                                                _selectionManager.SelectedObject.Position.EndColumn - 1);
            }
          }
        }
        else
        {
           // Reached when sender is null, which happens when LoadModule is called without a
           // position.
           DisplayMsgInTextBox(Resources.Manager.GetString("VIEWRCO_TXT_NOMOD"));
        }
      }
      catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "LoadModuleUI", ge);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "LoadModuleUI", ex);
      }
      finally
      {
        // Runs on every path, the message paths included.
        _tpsCtrlRapidText.ResumeLayout();
      }
    }

    /// <summary>
    /// MinScrollRow is set by the load methods, for example to the declaration's first row or to 1
    /// in the whole-module reload.
    /// </summary>
    public void GotoTop()
    {
      try
      {
        ScrollToRow(_tpsCtrlRapidText.MinScrollRow);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GotoTop", e);
      }
    }

    public void GotoBottom()
    {
      try
      {
        ScrollToRow(_tpsCtrlRapidText.MaxScrollRow);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GotoBottom", e);
      }
    }

    /// <summary>
    /// The other scroll helpers here all go through this method. Every GoTo call in this class
    /// passes -1 as the second argument.
    /// </summary>
    public void ScrollToRow(int rowNumber)
    {
      try
      {
        _tpsCtrlRapidText.GoTo(rowNumber,-1);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ScrollToRow", e);
      }
    }

    public void ScrollDown(int steps)
    {
      try
      {
        _tpsCtrlRapidText.ScrollDown(steps);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ScrollDown", e);
      }
    }

    /// <summary>
    /// Selects with scrolling enabled, inside a suspended layout so the scroll and the highlight
    /// are laid out together.
    /// </summary>
    public void SelectRapidObject(int statementRow, int statementColumn, bool bHighLight)
    {
		try
		{ 
			_tpsCtrlRapidText.SuspendLayout();
      
			SelectRapidObject(statementRow , statementColumn , true, bHighLight);

			_tpsCtrlRapidText.ResumeLayout();

		}  
		catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SelectRapidObject", ge);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SelectRapidObject", e);
      }
    }

    /// <summary>
    /// Asks the manager to select the object at a 1-based row and column, and optionally scrolls it
    /// into view. It then highlights the object. When nothing was found or bHighLight is false, it
    /// clears the whole selection through ClearSelection, the manager's part included.
    /// </summary>
    public void SelectRapidObject(int statementRow , int statementColumn, bool scroll2Selection, bool bHighLight)
    {
      try
      {
        _selectionManager.SelectRapidObject(statementRow, statementColumn);

        if (scroll2Selection)
        {
          // 'probably' the damn thing is outside view. Scroll down.  
          if (statementRow < TopRow || (statementRow + 3) >= _tpsCtrlRapidText.BottonMostRow )
          {  
            // Scrolling happens when the row is above the first visible row or within three rows
            // of the bottom edge. The aim is to centre the row. Example: row 80 with 12 visible
            // rows gives 74. If that value is not positive or IsLineVisible rejects it, the view
            // scrolls to the row just above the target instead.
            int scrollPos= statementRow - NumberOfVisibleRows/2;
            
            // are we visible ?
            if ((scrollPos > 0)&&(_tpsCtrlRapidText.IsLineVisible(scrollPos)))
            {  
              ScrollToRow(scrollPos);
            }
            else
            {
              ScrollToRow(statementRow-1);
            }
          }
        }

        // if any rapid command is selected... select it!
        if (_selectionManager.SelectedObject != null && bHighLight != false)
        {
          _tpsCtrlRapidText.SelectTextRange(_selectionManager.SelectedObject.Position.StartRow,
                                            _selectionManager.SelectedObject.Position.StartColumn -1,
                                            _selectionManager.SelectedObject.Position.EndRow,
                                            _selectionManager.SelectedObject.Position.EndColumn -1);
        }
        else
        {
          ClearSelection();
        }
      }
      catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SelectRapidObject", ge);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SelectRapidObject", e);
      }
    }

    public void SelectTextRange(int startRow, int endRow, bool bHighLight)
    {
      try
      {
        SelectTextRange(startRow, endRow, bHighLight, true);
      }
      catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SelectTextRange", ge);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SelectTextRange", e);
      }
    }

    public void SelectTextRange(int startRow, int endRow, bool bHighLight, bool scroll2Selection)
    {
      try
      {
        SelectTextRange(startRow, endRow, bHighLight, scroll2Selection, false);
      }
      catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SelectTextRange", ge);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SelectTextRange", e);
      }
    }


    /// <summary>
    /// Selects rows startRow to endRow through the manager, using the first 1-based column after
    /// each row's indent for both ends, and passes overrideSecondSel through. It then scrolls like
    /// SelectRapidObject and highlights the manager's resulting SelectedText. The highlight starts
    /// at the raw indent length, which is the same column in 0-based form.
    /// </summary>
    public void SelectTextRange(int startRow, int endRow, bool bHighLight, bool scroll2Selection, bool overrideSecondSel)
    {
      try
      {
        int selStartIndent=GetRowIndent(startRow).Length;
        int selEndIndent =GetRowIndent(endRow).Length;
        _selectionManager.SelectMultiRowTextRange(startRow, selStartIndent+1, endRow, selEndIndent+1, overrideSecondSel);

        if (scroll2Selection)
        { 
          // 'probably' the damn thing is outside view. Scroll down.  
          if (startRow < TopRow || (startRow + 3) >= _tpsCtrlRapidText.BottonMostRow )
          {  
            int scrollPos= startRow - NumberOfVisibleRows/2;
            
            // are we visible ?
            if ((scrollPos > 0)&&(_tpsCtrlRapidText.IsLineVisible(scrollPos)))
            {  
              ScrollToRow(scrollPos);
            }
            else
            {
              ScrollToRow(startRow-1);
            }
          }
        }

        // Only a real range is highlighted; null and TextPos.Empty both mean the manager selected
        // nothing.
        if ((SelectedText != null) && 
          (SelectedText != TextPos.Empty)  && 
          (bHighLight != false))
        {
          _tpsCtrlRapidText.SelectTextRange(SelectedText.StartRow,
                                            selStartIndent,
                                            SelectedText.EndRow,
                                            SelectedText.EndColumn - 1);
        }
        else
        {
          ClearSelection();
        }

      }
      catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "SelectTextRange", ge);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SelectTextRange", e);
      }
    }

    /// <summary>
    /// Marks the build error's line in the text box. ClearErrors removes all such marks.
    /// </summary>
    internal void SetError(BuildError error)
    {
      try
      {
        _tpsCtrlRapidText.SetSyntaxError(error.Line);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetError", e);
      }
    }

    public void ClearErrors()
    {
      try
      {
        _tpsCtrlRapidText.ClearSyntaxErrors();
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ClearErrors", e);
      }
    }

    /// <summary>
    /// Converts the 1-based columns of tp to the box's 0-based ones; for example, columns 5 to 12
    /// are requested as 4 to 11. Returns an empty string if the read throws and GenerateException
    /// returns.
    /// </summary>
    public string GetText(TextPos tp)
    {
      string getText = string.Empty;
      try
      {
        getText = _tpsCtrlRapidText.GetTextRange(tp.StartRow, tp.StartColumn-1, tp.EndRow, tp.EndColumn-1, true);
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "GetText", e);
      }
      return getText;
    }

    /// <summary>
    /// Passes -1 in place of a real row number, then repaints.
    /// </summary>
    public void HideProgramPointer()
    {
      try
      {
        _tpsCtrlRapidText.SetProgramPointer(-1);
        _tpsCtrlRapidText.Invalidate();
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "HideProgramPointer", e);
      }
    }

    #endregion public methods

    #endregion public interface

    /// <summary>
    /// Builds the text box and the message label at the same 640 x 293 size at the origin, so the
    /// label covers the box when shown. It also hooks the box's navigation, click and text-request
    /// events. The label is added after the box, and DisplayMsgInTextBox still calls BringToFront
    /// before showing it.
    /// </summary>
    private void InitializeComponent()
    {
      _tpsCtrlRapidText = new RapidTextBox(_txtBoxSettings, new Size(640, 293));
      
      _lblMsg = new Label();
            
      #region m_tpsCtrlRapidText
      _tpsCtrlRapidText.Location = new Point(0,0);
      _tpsCtrlRapidText.TextNavigation += new TextNavigationEventHandler(this.TextNavigationEventHandler);
      _tpsCtrlRapidText.TextPositionClicked += new TextPositionClickedHandler(this.TextPositionClickedHandler);
      _tpsCtrlRapidText.TextRequested += new TextRequestedHandler(this.TextRequestedHandler);
      #endregion m_tpsCtrlRapidText
      
      #region _lblMsg
      _lblMsg.Size = new Size(640, 293);
      _lblMsg.BackColor = _txtBoxSettings.Text.BackColor;
      _lblMsg.Visible = false;
      _lblMsg.Font = TpsFont.Font14b;
      #endregion _lblMsg
      
      this.BackColor = System.Drawing.SystemColors.Window;
      this.Resize += new EventHandler(ResizeEventHandler);
      this.Controls.Add(_tpsCtrlRapidText);
      this.Controls.Add(_lblMsg);
      this.Size = new Size(640, 306);
    }
	#region Program Change Event Handling
      /// <summary>
      /// HideText counterpart of the whole-module reload in ProgramChanged. It uses the same
      /// two-range scheme as LoadModuleEx but anchors on the box's current top row. It falls back
      /// to the module's first row when that top row lies past the module's end.
      /// </summary>
      internal void OnProgramChangedEx(object sender, EventArgs e)
      {
        try
        {
          if (_cServer.RoutineInfo!=null)
          { 
            string sRoutineUrl = _cServer.RoutineInfo.SymbolUrl;

            TextPos tpModule, tpRoutineEnd;

            _cServer.Module.GetSymbolDeclaration(sRoutineUrl, out tpModule, out tpRoutineEnd);
            _cServer.Module.GetObjectListExt(sRoutineUrl, RobObjectListType.RaccessInfoStart, out tpRoutineEnd);
			
            int bufferFreeSpace = _tpsCtrlRapidText.BufferSize - _tpsCtrlRapidText.NoOfEditorRows;

            int tpStartRow;
            if (_tpsCtrlRapidText.TopMostRow > tpModule.EndRow)
              tpStartRow = tpModule.StartRow;
            else
               tpStartRow = _tpsCtrlRapidText.TopMostRow;

            #region String0
            int startRow0 = tpStartRow - (bufferFreeSpace /2);
            if (startRow0 < tpRoutineEnd.EndRow)
            {
              // routine0 --> end ---> code0
              startRow0 = tpModule.StartRow;
              int endRow0;
              // Unlike LoadModuleEx, the first range shrinks to one row when the module and the
              // tpRoutineEnd area start on the same row, not when tpRoutineEnd is the empty
              // position.
              if( tpModule.StartRow == tpRoutineEnd.StartRow)
                endRow0 = tpModule.StartRow;
              else
                endRow0 = tpRoutineEnd.StartRow - 1;
              
              String strRange0 = _cServer.Module.GetText(tpModule.StartRow, endRow0);
              #endregion

              #region Couting rows
              int totalRow0 = endRow0 - tpModule.StartRow+1;
              int totalRow1 = tpModule.EndRow - tpRoutineEnd.EndRow + 1;

              int totalCount = totalRow0 + totalRow1 - _tpsCtrlRapidText.BufferSize;

              int endRow1;
              if (totalCount<0)
                endRow1= tpModule.EndRow;
              else                
                endRow1 = tpRoutineEnd.EndRow + 1 + _tpsCtrlRapidText.BufferSize - totalRow0;
              #endregion

              #region String1
              String strRange1 = _cServer.Module.GetText(tpRoutineEnd.EndRow + 1, endRow1);

              _tpsCtrlRapidText.MinScrollRow = tpModule.StartRow;
              // The view starts at the module's first row when the old top row was at or before
              // the last row of the tpRoutineEnd area.
              int activeRowPos= (tpStartRow < tpRoutineEnd.EndRow + 1) ? tpModule.StartRow : tpStartRow;

              _tpsCtrlRapidText.SetText(strRange0, 
                                    tpModule.StartRow,
                                    activeRowPos,
                                    tpModule.EndRow,
                                    false,
                                    0); 
              _tpsCtrlRapidText.AppendText(strRange1,tpRoutineEnd.EndRow + 1);
              #endregion
            }
            else
            {  
              // Single window of BufferSize rows from the centred start, cut off at the module's
              // end row.
              int endRow = startRow0 + _tpsCtrlRapidText.BufferSize;
              if (endRow>tpModule.EndRow)
                endRow=tpModule.EndRow;

              String strRange = _cServer.Module.GetText(startRow0, endRow);
              _tpsCtrlRapidText.MinScrollRow = tpModule.StartRow;
              // If fewer rows than the view shows remain between the old top and the window end,
              // the top is pulled back so the view is full. Example: a window of 60 to 120, 12
              // editor rows and an old top of 115 leave only 6 rows; 108 is above 60, so the top
              // becomes 108.
              int startRownew2= tpStartRow;
              if ((endRow-startRownew2+1<_tpsCtrlRapidText.NoOfEditorRows)&&
                  (((endRow-_tpsCtrlRapidText.NoOfEditorRows))>startRow0))
              {
                startRownew2=(endRow-_tpsCtrlRapidText.NoOfEditorRows);
              }
              _tpsCtrlRapidText.SetText(strRange, 
                                    startRow0,
                                    startRownew2,
                                    endRow,
                                    false,
                                    0);
            }
          }
          else
          {
            LoadRoutineLessModuleEx();
          }
        }
        catch (GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "OnProgramChangedEx", ge);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "OnProgramChangedEx", ex);
        }
      }

      /// <summary>
      /// Reloads the text after a program change while keeping the old top row. Subscribers of
      /// UserProgramChange take over the text reload. Otherwise the HideText path or a whole-module
      /// window is loaded. In every case the program pointer is refreshed from the server, the
      /// motion pointer marker is updated, and any selected object is highlighted again.
      /// </summary>
      internal void ProgramChanged(object sender, EventArgs e)
      {
        // Remembers whether a wait cursor was already showing, so only the call that set it
        // restores the default in finally.
        bool prevCursor = (Cursor.Current == Cursors.WaitCursor);
               
        try
        {
          if (!prevCursor)
            Cursor.Current = Cursors.WaitCursor;
            // Although indented under the if, this line runs on every call; only the cursor
            // assignment is conditional. The matching ResumeLayout in finally is likewise
            // unconditional.
            _tpsCtrlRapidText.SuspendLayout(); 

          if (UserProgramChange != null)
              UserProgramChange(this, e);
          else if (_txtBoxSettings.HideText)
            OnProgramChangedEx(sender, e);
          else
          { 

            int oldTopMostRow = this._tpsCtrlRapidText.TopMostRow;
            // Must run before the window is computed, because _nRowCount bounds the end row and is
            // passed to SetText.
            updateModuleRowCount();

            #region String0
            int activeRows= _tpsCtrlRapidText.NoOfEditorRows;
            int preActiveRows = _tpsCtrlRapidText.BufferSize - activeRows;
            // Example: old top 99, a buffer of 50 and 12 editor rows give start row 99 - 19 = 80
            // and end row 130, or -1 if 130 passes _nRowCount.
            int startRow = oldTopMostRow - preActiveRows / 2;

            #region GetModule Data Start---End
            if (startRow < 1)
              startRow = 1;

            int endRow = startRow + _tpsCtrlRapidText.BufferSize;
            if (endRow > _nRowCount)
              endRow = -1;

            string s;

            string module = _cServer.Module.Info.DomainPath+"/"+_cServer.Module.Name;

            TextPos textPos;
            _cServer.Module.GetObjectListExt(module, RobObjectListType.LanguageStart, out textPos);

            int languageRow = ((textPos.StartRow == textPos.EndRow) &&
                               (textPos.StartColumn > textPos.EndColumn)) ? 0 : (textPos.StartRow);

            s = _cServer.Module.GetText(startRow, endRow);
 
            #region DataExist
              // The whole-module view may scroll all the way to row 1.
              _tpsCtrlRapidText.MinScrollRow = 1;
 
              _tpsCtrlRapidText.SetText(s, startRow, oldTopMostRow, _nRowCount, false, languageRow);
            #endregion

            #endregion GetModule Data Start---End
            #endregion
          }

          #region pp, get the context for program pointer
          ProgramPointer pp = _cServer.ProgramPointer;
          if (( pp!=null)&&(pp.Module.Url == _cServer.Module.Info.Url))
          {
            // The pointer is refreshed on the server and read again. If the refresh leaves no
            // pointer, the markers are cleared instead.
            _cServer.UpdateProgramPointer();  // update pp context
            pp = _cServer.ProgramPointer;    // get new context..

            if (pp != null)
            {
              _tpsCtrlRapidText.SetProgramPointer(pp.Position.StartRow);
            }
            else
            {
              _tpsCtrlRapidText.ClearProgramCounters();
            }
          }
          else
          {
            _tpsCtrlRapidText.ClearProgramCounters();
          }

          #endregion

          #region mp, get context for motion pointer
          // The server refresh must come first so that the marker drawn below uses the new motion
          // pointer.
          _cServer.UpdateMotionPointer(); // get context for mp
          UpdateMotionPointer(false); // might change pp, no selection
          #endregion

          // Reapplies the selected object's highlight with 0-based columns. Any exception from
          // this step is ignored.
          if (_selectionManager.SelectedObject != null)
          {
            try
            {
            _tpsCtrlRapidText.SelectTextRange(_selectionManager.SelectedObject.Position.StartRow,
                                              _selectionManager.SelectedObject.Position.StartColumn - 1,
                                              _selectionManager.SelectedObject.Position.EndRow,
                                              _selectionManager.SelectedObject.Position.EndColumn - 1);
            }
            catch
            {
            }
          }
        }
        catch (GeneralException ge)
        {
          ExceptionHelp.ReThrowException(this, "ProgramChanged", ge);
        }
        catch (Exception ex)
        {
          ExceptionHelp.GenerateException(this, "ProgramChanged", ex);
        }
        finally
        {
          if (!prevCursor)
            //Restores the orig. mouse cursor.
            Cursor.Current = Cursors.Default;

            _tpsCtrlRapidText.ResumeLayout();
        
        }
      }

      #endregion

    /// <summary>
    /// After a delete, reselects at the same row, at the first column past its indent. If nothing
    /// is found there, it tries the row above. Example: an object at row 30 with a four-space
    /// indent leads to a request at (30, 5), then at row 29 if needed.
    /// </summary>
    public void SelectAfterDelete()
    {
      try
      {
        if (SelectedObject != null)
        {
          int selectionRow = SelectedObject.Position.StartRow;
          ClearSelection();

          _selectionManager.SelectRapidObjectAtPoint(selectionRow,
                                                     GetRowIndent(selectionRow).Length + 1);

          // if nothing was selected...
          if (SelectedObject == null)
          {
            selectionRow--;
            _selectionManager.SelectRapidObjectAtPoint(selectionRow,
              GetRowIndent(selectionRow).Length + 1);
          }


        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.HandleException(this, "SelectAfterDelete", ex);
      }
    }

    /// <summary>
    /// BeginInvoke queues ShowProgramPointerUI on the UI thread and returns without waiting. The
    /// row travels boxed in the sender argument.
    /// </summary>
    internal void ShowProgramPointer(int ppRow)
    {
      this.BeginInvoke(new EventHandler(ShowProgramPointerUI), new object[] {ppRow, EventArgs.Empty});//update view
    }
    #region program pointer

    internal void ShowProgramPointerUI(object sender, EventArgs args)
    {
      try
      {
        if (sender != null)
        {
          // Unboxes the row passed by ShowProgramPointer.
          int ppRow = (int) sender;

          if ( ! IsRowVisible(ppRow) )
          {
            // do not scroll down to the point -1 to be visible.
            _tpsCtrlRapidText.GoTo(ppRow-1,-1);
            //pp must be set after scrolling
            _tpsCtrlRapidText.SetProgramPointer(ppRow);
          }
          else
          {
            // The row is already visible, so only the marker moves and the box is repainted.
            _tpsCtrlRapidText.SetProgramPointer(ppRow);
		 
             _tpsCtrlRapidText.Invalidate();
          }
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.HandleException(this, "ShowProgramPointer", e);
      }
    }

    /// <summary>
    /// Both bounds are exclusive, so the top and bottom rows count as not visible. Example: top 10
    /// and bottom 21 give visible rows 11 to 20. Returns false if reading the bounds throws and
    /// ExceptionHelp returns.
    /// </summary>
    internal bool IsRowVisible(int row)
    {
      try
      {
        return (row > _tpsCtrlRapidText.TopMostRow) && (row < _tpsCtrlRapidText.BottonMostRow);
      }
      catch (GeneralException ge)
      {	
        ExceptionHelp.ReThrowException(this,"IsPPVisible", ge);
      }		
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this,"IsPPVisible",e);
      }		
      return false;
    } 

    internal void SetProgramPointer(int nPPRow)
    {
      try
      {
        _tpsCtrlRapidText.SetProgramPointer(nPPRow);
        _tpsCtrlRapidText.Invalidate();
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetProgramPointer", e);
      }
    }
    #endregion

    #region motion pointer
    /// <summary>
    /// Moves the motion pointer marker to the server's motion pointer row. It passes -1 instead
    /// when there is no pointer, no module, or the pointer is in another module. With
    /// bSetMpAsSelected, the pointer's range is highlighted when its row lies between the top and
    /// bottom rows. When the task is also Stopped, the object at the pointer is selected.
    /// </summary>
    internal void UpdateMotionPointer(bool bSetMpAsSelected)
    {
      try
      {
        _tpsCtrlRapidText.SuspendLayout();
        if ((_cServer.MotionPointer == null) ||
            (_cServer.Module == null) ||
            (_cServer.MotionPointer.Module.Url != _cServer.Module.Info.Url))
        {
          SetMotionPointer(-1);
        }
        else
        {     
          _tpsCtrlRapidText.SetMotionPointer(_cServer.MotionPointer.Position.StartRow);

          if (bSetMpAsSelected)
          {
            // Inclusive bounds here, unlike IsRowVisible.
            if ( ( _cServer.MotionPointer.Position.StartRow  >= _tpsCtrlRapidText.TopMostRow) &&
                 ( _cServer.MotionPointer.Position.StartRow <= _tpsCtrlRapidText.BottonMostRow))
            {
              _tpsCtrlRapidText.SelectTextRange(_cServer.MotionPointer.Position.StartRow, 
                                                _cServer.MotionPointer.Position.StartColumn - 1, 
                                                _cServer.MotionPointer.Position.EndRow, 
                                                _cServer.MotionPointer.Position.EndColumn - 1);
            }
            // Selecting through the four-argument SelectRapidObject keeps the view still and
            // highlights the object, or clears the selection if none is found.
            if ((_cServer.TaskExecutionState == ExecutionState.Stopped) &&
                (_cServer.MotionPointer != null ) )
            {
              SelectRapidObject(_cServer.MotionPointer.Position.StartRow, 
                                _cServer.MotionPointer.Position.StartColumn, 
                                false,
                                true);
            }
          }
        }
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "ShowMotionPointer", e);
      }
      finally
      {
        _tpsCtrlRapidText.ResumeLayout();
      }
    }

    /// <summary>
    /// Passes the row straight to the box and repaints. UpdateMotionPointer calls this with -1.
    /// </summary>
    internal void SetMotionPointer(int mpRow)
    {
      try
      {
        _tpsCtrlRapidText.SetMotionPointer(mpRow);
        _tpsCtrlRapidText.Invalidate();
      }
      catch (Exception e)
      {
        ExceptionHelp.GenerateException(this, "SetMotionPointer", e);
      }
    }
    #endregion

    /// <summary>
    /// using textpositions, get specific lines of text, where applicable.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TextRequestedHandlerEx(object sender, TextRequestedEventArgs e)
    {
        // HideText form of a text request. It finds the routine at the requested top row, or the
        // server's current routine when none is found there, and loads around it with the same
        // two-range scheme as LoadModuleEx. If neither gives a routine, nothing is loaded.
        try
        {
      // find current module and routine
      TextPos textPos = new TextPos(e.TopMostRow, -1, -1, -1);

      SymbolInfo si = null;
      si = _cServer.Module.GetRoutine(textPos); // if a routine at the row cannot be located return null
      
      string symbolUrl=null;

      if (si==null)
      {
        si=_cServer.RoutineInfo;
      }

      if (si!=null)
      {
        symbolUrl= si.SymbolUrl;
      }

      if (symbolUrl!=null)
      {	       
        TextPos tpModule, tpRoutineEnd;

        _cServer.Module.GetSymbolDeclaration(symbolUrl, out tpModule, out tpRoutineEnd);
        _cServer.Module.GetObjectListExt(symbolUrl, RobObjectListType.RaccessInfoStart, out tpRoutineEnd);

        int bufferFreeSpace = _tpsCtrlRapidText.BufferSize - e.NoOfEditorRows;

        // Example: top row 100, a buffer of 50 and 12 editor rows give 100 - 19 = 81. Unlike
        // LoadModuleEx, the start is raised to 1 before the range test.
        int startRow0 = e.TopMostRow - (bufferFreeSpace /2);
        // the 'top' most row.
        if (startRow0<1)
          startRow0=1;

        // Row passed as SetText's last argument: tpRoutineEnd's start row, or 0 when tpRoutineEnd
        // is the empty position. The condition is the negation of the empty-position test.
        int tpStartRow = 0;
        if ( (tpRoutineEnd.StartRow != tpRoutineEnd.EndRow) ||
             (tpRoutineEnd.StartColumn <= tpRoutineEnd.EndColumn))
        { 
            tpStartRow = tpRoutineEnd.StartRow;
        }
      
#region String0
        if (startRow0 < tpRoutineEnd.EndRow)
        {
          // routine0 --> end ---> code0
          // move the start row to the 'beginning' of the module
          startRow0 = tpModule.StartRow;

          int endRow0;
          if( tpModule.StartRow == tpRoutineEnd.StartRow)
            endRow0 = tpModule.StartRow;
          else
            endRow0 = tpRoutineEnd.StartRow - 1;
              
          String strRange0 = _cServer.Module.GetText(tpModule.StartRow, endRow0);
#endregion



#region Couting rows
          int totalRow0 = endRow0 - tpModule.StartRow+1;
          int totalRow1 = tpModule.EndRow - tpRoutineEnd.EndRow + 1;

          int totalCount = totalRow0 + totalRow1 - _tpsCtrlRapidText.BufferSize;

          int endRow1;
          if (totalCount<0)
            endRow1= tpModule.EndRow;
          else                
            endRow1 = tpRoutineEnd.EndRow + 1 + _tpsCtrlRapidText.BufferSize - totalRow0;
#endregion

#region String1
          String strRange1 = _cServer.Module.GetText(tpRoutineEnd.EndRow + 1, endRow1);

          _tpsCtrlRapidText.MinScrollRow = tpModule.StartRow;
        
          // The view starts at the module's first row when the requested top is before the module,
          // or at or before the last row of the tpRoutineEnd area.
          int activeRowPos= ((e.TopMostRow < tpModule.StartRow)||(e.TopMostRow <= tpRoutineEnd.EndRow)) ? 
                                 tpModule.StartRow : 
                                 e.TopMostRow;

          // SetText and AppendText run under one lock on the text box, so code locking the same
          // object sees both ranges applied together.
          lock(_tpsCtrlRapidText)
          {
		    _tpsCtrlRapidText.SetText(strRange0, 
	          tpModule.StartRow,
	          activeRowPos,
	          tpModule.EndRow,
              false,
              tpStartRow); 

            _tpsCtrlRapidText.AppendText(strRange1, 
              tpRoutineEnd.EndRow + 1);
          }
#endregion
        }
        else
        {
          // Single window of BufferSize rows from the clamped start, cut off at the module's end
          // row.
          int endRow = startRow0 + _tpsCtrlRapidText.BufferSize;
          if (endRow>tpModule.EndRow)
            endRow=tpModule.EndRow;

          string strRange = _cServer.Module.GetText(startRow0, endRow);
          
          // A requested top before the window, or at or before the end of the tpRoutineEnd area,
          // starts the view at the window start. The check below pulls the top back when fewer
          // rows than the view shows would remain.
          int activeRowPos= ((e.TopMostRow < startRow0)||(e.TopMostRow <= tpRoutineEnd.EndRow)) ? 
                                 startRow0 : 
                                 e.TopMostRow;

          if ((endRow-activeRowPos+1 < e.NoOfEditorRows)&&((endRow-e.NoOfEditorRows)>startRow0))
          {
            activeRowPos=(endRow-e.NoOfEditorRows);
          }

          _tpsCtrlRapidText.MinScrollRow = tpModule.StartRow;

          lock(_tpsCtrlRapidText)
          {
            _tpsCtrlRapidText.SetText(strRange, 
              startRow0,
              activeRowPos,
              endRow,
              false,
              tpStartRow);
          }
        }
      }
   }
   catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "TextRequestedHandlerEx", ge);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "TextRequestedHandlerEx", ex);
      }
    }

    /// <summary>
    /// Handles the box's TextRequested event, which carries the wanted top row and the number of
    /// editor rows. It sets the buffer size for the execution state, then loads either the HideText
    /// form or a whole-module window around e.TopMostRow. Afterwards it reapplies the selection
    /// highlight, the motion pointer and the program pointer.
    /// </summary>
    private void TextRequestedHandler(object sender,
      TextRequestedEventArgs e)
    {
      try
      {
        // The finally block resets the cursor to Default unconditionally, unlike ProgramChanged,
        // which restores it only if that call set it.
        System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
	  	_tpsCtrlRapidText.SuspendLayout();
		if (_cServer.RapidExecutionStatus == ExecutionStatus.Running)
		{
			_txtBoxSettings.BufferSize = e.NoOfEditorRows + 2;
		}
		else
		{
			_txtBoxSettings.BufferSize = _EDIT_BUFFER_SIZE;
		}
        
        if (_txtBoxSettings.HideText)
        {
          TextRequestedHandlerEx(sender, e);
        }
        else
        {
          // Example: top 100, a buffer of 50 and 12 editor rows give start 81 and end 131, or -1
          // if 131 passes the box's TextSourceSize.
          int prevNoOfRows = _tpsCtrlRapidText.BufferSize - e.NoOfEditorRows;
          int startRow = e.TopMostRow - prevNoOfRows/2;

          if (startRow<1)
            startRow=1;

          int endRow = startRow + _tpsCtrlRapidText.BufferSize;

          if (endRow>_tpsCtrlRapidText.TextSourceSize)
            endRow=-1;

          string module = _cServer.Module.Info.DomainPath+"/"+_cServer.Module.Name;

          TextPos textPos;
          _cServer.Module.GetObjectListExt(module, RobObjectListType.LanguageStart, out textPos);

          int languageRow = ((textPos.StartRow==textPos.EndRow) && 
                             (textPos.StartColumn > textPos.EndColumn)) ? 0 : (textPos.StartRow);

          string s = _cServer.Module.GetText(startRow, endRow);

          lock(_tpsCtrlRapidText)
          {
            _tpsCtrlRapidText.SetText(s, 
              startRow,
              e.TopMostRow,
              _tpsCtrlRapidText.TextSourceSize,
              false,
              languageRow);
          }
        }

        // selection      
        if (_selectionManager.SelectedObject != null)
        {
          // The selected object is highlighted again after the load, using 0-based columns.
          _tpsCtrlRapidText.SelectTextRange(_selectionManager.SelectedObject.Position.StartRow,
                                            _selectionManager.SelectedObject.Position.StartColumn -1,
                                            _selectionManager.SelectedObject.Position.EndRow,
                                            _selectionManager.SelectedObject.Position.EndColumn - 1);
        }
													
        // motion pointer
          if ((_cServer.MotionPointer!=null) && 
            (_cServer.MotionPointer.Module.Url == _cServer.Module.Info.Url))
          {
            // Unlike the program pointer below, the motion pointer marker is left as it was when
            // the pointer is absent or in another module.
            _tpsCtrlRapidText.SetMotionPointer(_cServer.MotionPointer.Position.StartRow);
          }


        // program pointer
        if ((_cServer.ProgramPointer!=null) && 
            (_cServer.ProgramPointer.Module.Url == _cServer.Module.Info.Url))
        {	
          _tpsCtrlRapidText.SetProgramPointer(_cServer.ProgramPointer.Position.StartRow);
        }
        else
        {
          _tpsCtrlRapidText.ClearProgramCounters();
        }
      }
        catch (GeneralException ge)
      {
        ExceptionHelp.ReThrowException(this, "TextRequestedHandler", ge);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "TextRequestedHandler", ex);
      }
      finally
      {
        System.Windows.Forms.Cursor.Current = Cursors.Default;
        _tpsCtrlRapidText.ResumeLayout();
      }
    }
    		

    /// <summary>
    /// Turns a click into a selection request, adding one to the 0-based OrginalIndex. In single
    /// mode the object at the click is selected, with the column raised to at least the first
    /// column after the row's indent; for example, a four-space indent and a click at column 2
    /// become column 5. In multi-line mode the range extends from the selected object's start to
    /// the click. With no selected object, or a null event, the request is made at (-1, -1).
    /// </summary>
    private void TextPositionClickedHandler(object sender, TextPositionClickedEventArgs e)
    {
      try
      {
        if (e != null)
        {
          int clickRow    = e.OriginalRow;
          int selectionColumn= e.ColumnInfo.OrginalIndex + 1;

          if(!_bMultiLineSelect)
          {
            _selectionManager.SelectRapidObjectAtPoint(clickRow, 
                                                       (selectionColumn > GetRowIndent(clickRow).Length + 1) ? selectionColumn : GetRowIndent(clickRow).Length + 1);
          }
          else
          {
            if (SelectedObject != null)
            {
              int maxSelectionColumn= GetRowIndent(clickRow).Length;

              // can not select 'before' the indent
              if (selectionColumn<maxSelectionColumn+1)
                selectionColumn = maxSelectionColumn+1;

              _selectionManager.SelectMultiRowTextRange(SelectedObject.Position.StartRow,SelectedObject.Position.StartColumn,
                                                        e.OriginalRow,selectionColumn,false);
            }
            else
            {
              _selectionManager.SelectRapidObjectAtPoint(-1, -1);
            }
          }
        }
        else
        {
          _selectionManager.SelectRapidObjectAtPoint(-1, -1);
        }
      }
      catch (GeneralException ex)
      {
        ExceptionHelp.ReThrowException(this, "TextPositionClickedHandler", ex);
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "TextPositionClickedHandler", ex);
      }
    }

    private void TextNavigationEventHandler(object sender, TextNavigationEventArgs e)
    {
      TextOriginEventArgs textOrigin = new TextOriginEventArgs();
      // the text control is  zero based. and keep all information of text.
      // the module editor is 1 based where the first row is used for declaration etc..
      textOrigin.Row    = e.Row;
      textOrigin.Column = e.Column;
    }

    /// <summary>
    /// Mirrors the manager's selection into the box whenever the manager raises SelectionChanged,
    /// then raises TextSelectionChanged with the manager's SelectedText. Nothing happens at all
    /// while selections are disabled. A GeneralException carrying TBasicSemanticError is shown in a
    /// message box; other GeneralExceptions go to HandleException.
    /// </summary>
    private void TextSelectionChangedEventHandler(object sender, EventArgs e)
    {
      try
      {
        if(!_bSelectionDisabled)
        {
          if(!_bMultiLineSelect)
          {
            if (_selectionManager.SelectedObject != null)
            {
              int selectionStartRow = _selectionManager.SelectedObject.Position.StartRow;
              // The manager's columns are 1-based; the box takes 0-based ones.
              int selectionStartColumn = _selectionManager.SelectedObject.Position.StartColumn - 1;
              int selectionEndRow = _selectionManager.SelectedObject.Position.EndRow;
              int selectionEndColumn = _selectionManager.SelectedObject.Position.EndColumn - 1;

              _tpsCtrlRapidText.SelectTextRange(selectionStartRow,
                                                selectionStartColumn,
                                                selectionEndRow,
                                                selectionEndColumn);

              // in case the object is not visible.
              if (!_tpsCtrlRapidText.IsLineVisible(selectionStartRow))
              {
                // GoTo scrolls the row into view; when the row is already visible, a repaint is
                // enough.
                _tpsCtrlRapidText.GoTo(selectionStartRow,-1);
              }
              else
              {
                _tpsCtrlRapidText.Invalidate();
              }
            }
            else
            {
              if (_selectionManager.SelectedText!=null)
              { 
                TextPos tp = _selectionManager.SelectedText; 
	            // A text range without an object is highlighted from the start row's indent, and
	            // its end column is passed unchanged.
	            _tpsCtrlRapidText.SelectTextRange(tp.StartRow, GetRowIndent(tp.StartRow).Length, 
                                                tp.EndRow, tp.EndColumn);
                _tpsCtrlRapidText.Invalidate();
              }
              else
              {
                _tpsCtrlRapidText.ClearSelection();
                _tpsCtrlRapidText.Invalidate();
              }
            }
          }
          else
          {
            if (_selectionManager.SelectedText!=null)
            {
              if (_selectionManager.SelectedObject == null)
              {
                TextPos tp = _selectionManager.SelectedText; 
	
                int startColumn=1;
                // Rows before BufferStartRow are not held in the box, so their indent is measured
                // from the module's source text instead.
                if (tp.StartRow >= _tpsCtrlRapidText.BufferStartRow)
                {
                  startColumn = GetRowIndent(tp.StartRow).Length;
                }
                else
                {    
                  string sourceText= _cServer.Module.GetText(tp.StartRow,tp.StartRow);
                  startColumn = StringOperations.GetIndent(sourceText).Length;
                }

				_tpsCtrlRapidText.SelectTextRange(tp.StartRow, startColumn, 
					tp.EndRow, tp.EndColumn);

				_tpsCtrlRapidText.Invalidate();
              }
            }
            else
            {
              if (_selectionManager.SelectedObject == null)
              {
                _tpsCtrlRapidText.ClearSelection();
                _tpsCtrlRapidText.Invalidate();
              }
            }
          }
          
          // when any events arrives, update the RapidObjectBrowser
          TextSelectionEventArgs args = new TextSelectionEventArgs();
          // Subscribers receive the text range even when an object is selected.
          args.SelectedText = _selectionManager.SelectedText;
          
          if (_TextSelectionChanged!=null)
            _TextSelectionChanged(this, args);
        }
      }
      catch (GeneralException ge)
      {
        // A semantic error is shown to the user in a message box instead of going through
        // ExceptionHelp.
        if (ge.HResult == (int)ReturnCodeRobAPI.TBasicSemanticError)
        {
          _tpsRManager = new TpsResourceManager();
          GTPUMessageBox.Show((System.Windows.Forms.Control)null, (DRAVEVIO.Robotics.Tps.Windows.Forms.MessageBoxEventHandler)null, _tpsRManager.GetString("VIEWRCO_TXT_SEMANTIC_ERROR"), _tpsRManager.GetString("VIEWCAL_TXT_GTPUERROR"), MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxButtons.OK);
        }
        else
        {
          ExceptionHelp.HandleException(this, "TextSelectionChangedEventHandler", ge);
        }
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "TextSelectionChangedEventHandler", ex);
      }
    }

    #region Event Handler
    /// <summary>
    /// Only the text box follows the control's size; the label keeps its initial 640 x 293.
    /// </summary>
    private void ResizeEventHandler(Object Sender, EventArgs EventArgs)
    {
      try
      {
        _tpsCtrlRapidText.Size = this.Size;
      }
      catch (Exception e)
      {
        ExceptionHelp.HandleException(this, "ResizeEventHandler", e);
      }
    }

    #endregion

    #region internal methods

    /// <summary>
    /// Shows the no-module message when the server has no module, and resets the manager's
    /// selection members in every case. It has the EventHandler signature, and the constructor
    /// calls it with nulls.
    /// </summary>
    internal void Relax(object sender, EventArgs e)
    {
      try
      {
        if (_cServer.Module==null)
        {       
          string strMsg = Resources.Manager.GetString("VIEWRCO_TXT_NOMOD");
          DisplayMsgInTextBox(strMsg);
        }

        _selectionManager.ResetSelectionMembers();
      }
      catch (Exception ex)
      {
        ExceptionHelp.GenerateException(this, "Relax", ex);
      }
    }
    #endregion
  }
}
