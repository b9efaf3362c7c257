/*
 * Keeps the RAPID editor's command bar and its three picklists (add instruction, edit and debug)
 * in step with the editor's current selection and the controller state. SetSelectionState and
 * NoSelectionIsMade pass the editor's SelectedObject to UpdateEditPickList and
 * EnableAddInstructionButtons. Those two methods enable or disable each button from several
 * inputs: the selected object's type, any text selection, the operating mode, and whether the
 * module is protected or a service routine is running. The toolbar click handlers toggle one
 * picklist at a time, hiding the other two before showing it and creating it on first use. The
 * _showing... flags decide which picklist later selection updates touch, and the two uas handlers
 * only show an access-denied message box.
 */
#region Using directives
using System;
using System.Globalization;
using System.Text;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Windows.Base;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.Tps.Windows.Forms;
using System.Windows.Forms;
using System.Reflection;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using DRAVEVIO.Robotics.Tps.RapidTextBox.EventArguments;
using DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Enumerations.Configuration;
using DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Enumerations.TextHandling;
using DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Interfaces;
using DRAVEVIO.Robotics.Tps.RapidTextBox.Documents;
using DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Structs;
using DRAVEVIO.Robotics.Tps.RapidTextBox.Base.Enumerations.Buttons;
using Tps.SystemSettings.ConfigurationManager;
using DRAVEVIO.Robotics.Tps.RapidTextBox.Model;
using DRAVEVIO.Robotics.Tps.Taf;
using DRAVEVIO.Robotics.Tps.Resources;
#endregion

namespace DRAVEVIO.Robotics.Tps.Controls
{
	public partial class TpsCtrlRapidBase : TpsControl, IPendingEventHandlerObjects
	{
       #region Private members

       #region Event handlers

      /// <summary>
      /// Recomputes Enabled, and for two buttons the Text, on every button of the edit picklist for
      /// the given selection; it does nothing while the edit picklist is not shown. Each button is
      /// matched against the known button fields and handled by the first block that matches. Each
      /// block ends with continue or is the last one, so a button that matches none of them keeps
      /// its current state.
      /// </summary>
      private void UpdateEditPickList( ObjectInfo objInfo )
      {
         try 
         {
            if(_showingEditPicklist)
            {
               // A null objInfo means no RAPID object is selected. Every branch below that reads
               // objInfo.Type checks this flag first, either through an early disable or through
               // && short-circuiting, so objInfo is never dereferenced when it is null.
               bool hasSelectedObject = ( ! ( objInfo == null ) );
               // A text selection counts only when the editor exists and its SelectedText is
               // neither null nor TextPos.Empty. Copy, Cut, Delete and the comment toggle accept
               // it in place of a selected object; Paste and Paste above do not.
               bool hasTextSelection = ( _tpsCtrlRapidEditor != null
                  && _tpsCtrlRapidEditor.SelectedText != null
                  && _tpsCtrlRapidEditor.SelectedText != TextPos.Empty );
               // When true, the comment-sign and change-selected buttons are disabled whatever the
               // object type.
               bool currentSelectionIsSMT = IsCurrentSelectionSMT();
               // Queried once per update and shared by the Paste and Paste above blocks.
               bool isPasteAllowed = _commandInterface.IsPasteAllowed();
               // True while the module is protected or a service routine is executing. It disables
               // every button except Mirror, Go to top, Go to bottom and single-line select, which
               // ignore it.
               bool moduleChangesBlocked = ( CtrlServer.ProtectedModule
                  || CtrlServer.ExecuteServiceRoutine );

               // These locals are used only by the Change Move Type block below.
               ArgumentInfo[] aiArray;
               bool argValueFound;
               int index;
               SymbolInfo currentSymbol;
               Instruction.AltMoveTypeData[] altMoveTypeData;
               int altMoveTypeIndex;
               string buttonText;
               
               // The foreach casts every control in the button panel to PicklistButton, so the
               // panel must hold only picklist buttons.
               foreach( PicklistButton argPicklistButton in _tpsCtrlPicklistEdit.ButtonPanel.Controls )
               {
                  // Mirror
                  if( argPicklistButton.Equals( _pbMirror ) )
                  {
                     // Mirror depends only on the operating mode, so it stays enabled for a
                     // protected module or a running service routine.
                     argPicklistButton.Enabled = ( ! ( CtrlServer.Mode == OperatingModeType.Automatic ) );
                     continue;
                  }
                  
                  // Undo
                  if( argPicklistButton.Equals( _pbUndo ) )
                  {
                     // Undo needs the command interface to report something to undo, a mode other
                     // than Automatic and an unblocked module; Redo below uses the same rule with
                     // RedoEnable.
                     argPicklistButton.Enabled = ( _commandInterface.UndoEnable
                        && ( CtrlServer.Mode != OperatingModeType.Automatic )
                        && ( ! moduleChangesBlocked ) );
                     continue;
                  }
                  
                  // Redo
                  if( argPicklistButton.Equals( _pbRedo ) )
                  {
                     argPicklistButton.Enabled = ( _commandInterface.RedoEnable
                        && ( CtrlServer.Mode != OperatingModeType.Automatic )
                        && ( ! moduleChangesBlocked ) );
                     continue;
                  }

                  // Add comment sign
                  if( argPicklistButton.Equals( _pbABC ) )
                  {
                     // States in which no comment sign may be added exit here, so objInfo is
                     // non-null past this check.
                     if( ( ! hasSelectedObject ) || currentSelectionIsSMT ||
                        ( CtrlServer.Mode == OperatingModeType.Automatic ) ||
                        moduleChangesBlocked )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }
                     // Any object type except Argument, Operand and Terms can take a comment sign.
                     // For example, a selected Instruction enables the button while a selected
                     // Operand disables it.
                     argPicklistButton.Enabled = ( ( objInfo.Type != ObjectType.Argument ) &&
                        ( objInfo.Type != ObjectType.Operand ) &&
                        ( ! ( objInfo.Type == ObjectType.Terms ) ) );
                     continue;
                  }

                  // Change Instruction
                  if( argPicklistButton.Equals( _pbChangeSelected ) )
                  {
                     if( ( ! hasSelectedObject ) || currentSelectionIsSMT ||
                        ( CtrlServer.Mode == OperatingModeType.Automatic ) ||
                        moduleChangesBlocked )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }
                     
                     // Only statements, declarations and the listed parts can be changed;
                     // Argument, Operand, Terms and other unlisted types leave the button
                     // disabled.
                     argPicklistButton.Enabled = (
                        ( objInfo.Type == ObjectType.Instruction ) ||
                        ( objInfo.Type == ObjectType.WordData ) ||
                        ( objInfo.Type == ObjectType.AggregateName ) ||
                        ( objInfo.Type == ObjectType.CasePart ) ||
                        ( objInfo.Type == ObjectType.ErrorHandler ) ||
                        ( objInfo.Type == ObjectType.TRAPName ) ||
                        ( objInfo.Type == ObjectType.TypeName ) ||
                        ( objInfo.Type == ObjectType.RecordData ) ||
                        ( objInfo.Type == ObjectType.Comment ) ||
                        ( objInfo.Type == ObjectType.ModuleData ) ||
                        ( objInfo.Type == ObjectType.ArrayData ) ||
                        ( objInfo.Type == ObjectType.VariableData ) ||
                        ( objInfo.Type == ObjectType.ForExpression ) ||
                        ( objInfo.Type == ObjectType.PositionData ) ||
                        ( objInfo.Type == ObjectType.OrientationData ) ||
                        ( objInfo.Type == ObjectType.Routine ) ||
                        ( objInfo.Type == ObjectType.RobotTargetData ) ||
                        ( objInfo.Type == ObjectType.ArrayData ) ||
                        ( objInfo.Type == ObjectType.SignalName ) );

                     continue;
                  }
                  
                  // Paste
                  if( argPicklistButton.Equals( _pbPaste ) )
                  {
                     // Paste needs a selected object as the insertion point; a text selection
                     // alone is not enough, unlike Copy, Cut and Delete.
                     if( ! hasSelectedObject )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }
                       
                    // Past the previous check an object is selected, so only paste permission, the
                    // mode and module blocking remain to be checked.
                    if( ( ! ( isPasteAllowed ) )
                        || ( CtrlServer.Mode == OperatingModeType.Automatic )
                        || moduleChangesBlocked )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }
                     if ( objInfo != null )
                     {
                        // Paste accepts the widest set of targets here. It includes Routine,
                        // DeclareDataType, Argument, Operand and Terms, which Paste above leaves
                        // out.
                        argPicklistButton.Enabled = ( objInfo.Type == ObjectType.Instruction ) ||
                           ( objInfo.Type == ObjectType.WordData ) ||
                           ( objInfo.Type == ObjectType.AggregateName ) ||
                           ( objInfo.Type == ObjectType.CasePart ) ||
                           ( objInfo.Type == ObjectType.ErrorHandler ) ||
                           ( objInfo.Type == ObjectType.Entry ) ||
                           ( objInfo.Type == ObjectType.TRAPName ) ||
                           ( objInfo.Type == ObjectType.TypeName ) ||
                           ( objInfo.Type == ObjectType.BackwardHandler ) ||
                           ( objInfo.Type == ObjectType.RecordData ) ||
                           ( objInfo.Type == ObjectType.Comment ) ||
                           ( objInfo.Type == ObjectType.ModuleData ) ||
                           ( objInfo.Type == ObjectType.ArrayData ) ||
                           ( objInfo.Type == ObjectType.DeclareDataType ) ||
                           ( objInfo.Type == ObjectType.VariableData ) ||
                           ( objInfo.Type == ObjectType.ForExpression ) ||
                           ( objInfo.Type == ObjectType.PositionData ) ||
                           ( objInfo.Type == ObjectType.OrientationData ) ||
                           ( objInfo.Type == ObjectType.Routine ) ||
                           ( objInfo.Type == ObjectType.Argument ) ||
                           ( objInfo.Type == ObjectType.Operand ) ||
                           ( objInfo.Type == ObjectType.Terms ) ||
                           ( objInfo.Type == ObjectType.ConnectConnection ) ||
                           ( objInfo.Type == ObjectType.ConnectVariable ) ||
                           ( objInfo.Type == ObjectType.TRAPCatcher ) ||
                           ( objInfo.Type == ObjectType.ExprConstant ) ||
                           ( objInfo.Type == ObjectType.AltMoveType ) ||
                           ( objInfo.Type == ObjectType.SignalName ) ||
                           ( objInfo.Type == ObjectType.ExmoInstConstant ) ;
                     }
                     else
                     {
                        argPicklistButton.Enabled = isPasteAllowed;
                     }

                     continue;
                  }

                  // Copy ( allows copying comments )
                  if( argPicklistButton.Equals( _pbCopy ) )
                  {
                    // Copy works for a selected object or a plain text selection, but never in
                    // Automatic mode or while the module is blocked.
                    if( ( ! hasSelectedObject &&  ! hasTextSelection )
                        || CtrlServer.Mode == OperatingModeType.Automatic
                        || moduleChangesBlocked )
                    {
                        argPicklistButton.Enabled = false;
                        continue;
                    }
                    
                     // When an object is selected, its type decides even if text is selected as
                     // well.
                     if( hasSelectedObject )
                     {
                        // Copy covers data such as WordData, AggregateName, PositionData and
                        // OrientationData in addition to statements; Argument, Operand and Terms
                        // cannot be copied.
                        argPicklistButton.Enabled = ( ( objInfo.Type == ObjectType.Instruction ) ||
                         ( objInfo.Type == ObjectType.WordData ) ||
                         ( objInfo.Type == ObjectType.AggregateName ) ||
                         ( objInfo.Type == ObjectType.CasePart ) ||
                         ( objInfo.Type == ObjectType.ErrorHandler ) ||
                         ( objInfo.Type == ObjectType.Entry ) ||
                         ( objInfo.Type == ObjectType.TRAPName ) ||
                         ( objInfo.Type == ObjectType.TypeName ) ||
                         ( objInfo.Type == ObjectType.BackwardHandler ) ||
                         ( objInfo.Type == ObjectType.RecordData ) ||
                         ( objInfo.Type == ObjectType.DeclareDataType ) ||
                         ( objInfo.Type == ObjectType.Comment ) ||
                         ( objInfo.Type == ObjectType.ModuleData ) ||
                         ( objInfo.Type == ObjectType.ArrayData ) ||
                            (objInfo.Type == ObjectType.VariableData) ||
                            (objInfo.Type == ObjectType.ForExpression) ||
                         ( objInfo.Type == ObjectType.PositionData ) ||
                         ( objInfo.Type == ObjectType.OrientationData ) ||
                         ( objInfo.Type == ObjectType.TRAPCatcher ) ||
                         ( objInfo.Type == ObjectType.ExprConstant ) ||
                         ( objInfo.Type == ObjectType.AltMoveType ) ||
                         ( objInfo.Type == ObjectType.SignalName ) ||
                         ( objInfo.Type == ObjectType.ExmoInstConstant ) ) ;
                     }
                     else
                     {
                       // Reached only with a text selection and no object, so hasTextSelection is
                       // true here.
                       argPicklistButton.Enabled = hasTextSelection;
                     }

                     continue;
                  }
                  
                  // Cut
                  if( argPicklistButton.Equals( _pbCut ) )
                  {
                      // Same entry rule as Copy: an object or a text selection is needed, outside
                      // Automatic mode and with the module unblocked.
                      if(  ( ! hasSelectedObject && ! hasTextSelection )
                        || ( CtrlServer.Mode == OperatingModeType.Automatic )
                        || moduleChangesBlocked )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }

                     if( hasSelectedObject )
                     {
                        // Cut accepts fewer types than Copy. WordData, AggregateName, PositionData
                        // and OrientationData can be copied but not cut.
                        argPicklistButton.Enabled = ( ( objInfo.Type == ObjectType.Instruction ) ||
                           ( objInfo.Type == ObjectType.CasePart ) ||
                           ( objInfo.Type == ObjectType.ErrorHandler ) ||
                           ( objInfo.Type == ObjectType.Entry ) ||
                           ( objInfo.Type == ObjectType.TRAPName ) ||
                           ( objInfo.Type == ObjectType.TypeName ) ||
                           ( objInfo.Type == ObjectType.BackwardHandler ) ||
                           ( objInfo.Type == ObjectType.RecordData ) ||
                           ( objInfo.Type == ObjectType.DeclareDataType ) ||
                           ( objInfo.Type == ObjectType.Comment ) ||
                           ( objInfo.Type == ObjectType.ModuleData ) ||
                           ( objInfo.Type == ObjectType.ArrayData ) ||
                            (objInfo.Type == ObjectType.VariableData) ||
                            (objInfo.Type == ObjectType.ForExpression) ||
                           ( objInfo.Type == ObjectType.TRAPCatcher ) ||
                           ( objInfo.Type == ObjectType.ExprConstant ) ||
                           ( objInfo.Type == ObjectType.AltMoveType ) ||
                           ( objInfo.Type == ObjectType.SignalName ) ||
                           ( objInfo.Type == ObjectType.ExmoInstConstant ) ); 
                     }
                     else
                     {
                      // Reached only with a text selection and no object, so a plain text range
                      // can always be cut here.
                      argPicklistButton.Enabled = hasTextSelection;
                     }

                     continue;
                  }

                  // Delete
                  if( argPicklistButton.Equals( _pbDelete ) )
                  {
                     // Same entry rule as Copy and Cut.
                     if( ( ! hasSelectedObject && ! hasTextSelection )
                        || ( CtrlServer.Mode == OperatingModeType.Automatic )
                        || moduleChangesBlocked )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }

                     if( hasSelectedObject )
                     {
                        // Delete uses the Cut set without ExmoInstConstant, so such a selection
                        // can be cut but not deleted.
                        argPicklistButton.Enabled = ( ( objInfo.Type == ObjectType.Instruction ) ||
                           ( objInfo.Type == ObjectType.CasePart ) ||
                           ( objInfo.Type == ObjectType.ErrorHandler ) ||
                           ( objInfo.Type == ObjectType.Entry ) ||
                           ( objInfo.Type == ObjectType.TRAPName ) ||
                           ( objInfo.Type == ObjectType.TypeName ) ||
                           ( objInfo.Type == ObjectType.BackwardHandler ) ||
                           ( objInfo.Type == ObjectType.RecordData ) ||
                           ( objInfo.Type == ObjectType.Comment ) ||
                           ( objInfo.Type == ObjectType.ModuleData ) ||
                           ( objInfo.Type == ObjectType.ArrayData ) ||
                            ( objInfo.Type == ObjectType.VariableData ) ||
                            ( objInfo.Type == ObjectType.ForExpression ) ||
                           ( objInfo.Type == ObjectType.TRAPCatcher ) ||
                           ( objInfo.Type == ObjectType.SignalName ) ||
                           ( objInfo.Type == ObjectType.ExprConstant ) ||
                           ( objInfo.Type == ObjectType.AltMoveType ) ||
                           ( objInfo.Type == ObjectType.DeclareDataType ) ); 
                     }
                     else
                     {
                      // As with Copy and Cut, a text selection alone enables Delete.
                      argPicklistButton.Enabled = hasTextSelection;
                     }
                     
                     continue;
                  }

                  // Paste above
                  if( argPicklistButton.Equals( _pbPasteAbove ) )
                  {
                     // Paste above follows the Paste rules step by step, but with a narrower type
                     // set.
                     if( ! hasSelectedObject )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }

                     if( ( ! ( isPasteAllowed ) )
                        || ( CtrlServer.Mode == OperatingModeType.Automatic )
                        || moduleChangesBlocked )
                     {
                        argPicklistButton.Enabled = false;
                        continue;
                     }

                     if ( objInfo != null )
                     {
                        // This set drops Routine, DeclareDataType, Argument, Operand and Terms
                        // from the Paste set, so those selections allow Paste but not Paste above.
                        argPicklistButton.Enabled = ( ( objInfo.Type == ObjectType.Instruction ) ||
                           ( objInfo.Type == ObjectType.WordData ) ||
                           ( objInfo.Type == ObjectType.AggregateName ) ||
                           ( objInfo.Type == ObjectType.CasePart ) ||
                           ( objInfo.Type == ObjectType.ErrorHandler ) ||
                           ( objInfo.Type == ObjectType.Entry ) ||
                           ( objInfo.Type == ObjectType.TRAPName ) ||
                           ( objInfo.Type == ObjectType.TypeName ) ||
                           ( objInfo.Type == ObjectType.BackwardHandler ) ||
                           ( objInfo.Type == ObjectType.RecordData ) ||
                           ( objInfo.Type == ObjectType.Comment ) ||
                           ( objInfo.Type == ObjectType.ModuleData ) ||
                           ( objInfo.Type == ObjectType.ArrayData ) ||
                            (objInfo.Type == ObjectType.VariableData) ||
                            (objInfo.Type == ObjectType.ForExpression) ||
                           ( objInfo.Type == ObjectType.PositionData ) ||
                           ( objInfo.Type == ObjectType.OrientationData ) ||
                           ( objInfo.Type == ObjectType.ConnectConnection ) ||
                           ( objInfo.Type == ObjectType.ConnectVariable ) ||
                           ( objInfo.Type == ObjectType.ArrayData ) ||
                           ( objInfo.Type == ObjectType.TRAPCatcher ) ||
                           ( objInfo.Type == ObjectType.SignalName ) ||
                           ( objInfo.Type == ObjectType.ExprConstant ) ||
                           ( objInfo.Type == ObjectType.AltMoveType ) ||
                           ( objInfo.Type == ObjectType.ExmoInstConstant ) );
                     }
                     else
                     {
                        argPicklistButton.Enabled = isPasteAllowed;
                     }

                     continue;
                  }

                  // Go to end of module
                  if( argPicklistButton.Equals( _pbGoToBottom ) )
                  {
                     // Navigation to either end of the module is offered in every mode and
                     // protection state.
                     argPicklistButton.Enabled = true;
                     continue;
                  }

                  // Go to top of module
                  if( argPicklistButton.Equals( _pbGoToTop ) )
                  {
                     argPicklistButton.Enabled = true;
                     continue;
                  }

                  // Change Move Type
                  if( argPicklistButton.Equals( _pbChangeMoveType ) )
                  {
                     // Only for a selected instruction outside automatic mode
                     if( ( hasSelectedObject ) && ( objInfo.Type == ObjectType.Instruction) &&
                        ( CtrlServer.Mode != OperatingModeType.Automatic ) &&
                        ( ! moduleChangesBlocked ) )
                     {
                        
                        // Default label, kept when the instruction has no configured alternative
                        // or when the lookup fails before a match.
                        buttonText = Resources.Manager.GetString( "VIEWRCO_TXT_CHANGEINSTRTYPE" );
                        // Despite its name, this flag ends up true only when a configured
                        // alternative matches and its restricted argument, if any, is absent. The
                        // flag becomes the button's Enabled state.
                        argValueFound = false;
                        try 
                        {
                          // Resolves the symbol at the selected instruction's position so its name
                          // can be compared with the configured original instruction names.
                          currentSymbol = CtrlServer.Module.GetSymbol(objInfo.Position);
                          
                        
                           // The loop does not stop at the first match. If several entries name
                           // the same original instruction, the last one decides both the label
                           // and the enabled state.
                           altMoveTypeData = GetCfgMoveTypeAlt();
                           for ( altMoveTypeIndex = 0; altMoveTypeIndex < altMoveTypeData.Length; altMoveTypeIndex++ )
                           {
                              // Both names are lower-cased with the invariant culture, so names
                              // that differ only in letter case match whatever the panel's
                              // language.
                              if ( currentSymbol.Name.ToLower( CultureInfo.InvariantCulture ) == 
                                 altMoveTypeData[altMoveTypeIndex].OriginalInstructionName.ToLower( CultureInfo.InvariantCulture ) )
                              {
                                 
                                 string str2 = Resources.Manager.GetString( "VIEWRCO_TXT_CHANGEINSTRTYPE2" );
                                 // The localized format string receives the alternative
                                 // instruction name, so the label shows the configured
                                 // alternative.
                                 buttonText = String.Format( str2, altMoveTypeData[altMoveTypeIndex].AltInstructionName );
                                 // A positive AltParamRestriction is an argument number that must
                                 // not be present on the instruction; zero or a negative value
                                 // means no restriction.
                                 if ( altMoveTypeData[altMoveTypeIndex].AltParamRestriction > 0 )
                                 {
                                    aiArray = CtrlServer.Module.GetRoutineArguments( objInfo.Position );

                                    // Assume the alternative is allowed, then clear the flag if
                                    // the restricted argument is found. With restriction 3 and
                                    // arguments numbered 1, 2 and 3, the third one clears it and
                                    // the button is disabled; with only arguments 1 and 2 the flag
                                    // stays true.
                                    argValueFound = true;
                                    // Check if specified argument exists
                                    for ( index = 0; index < aiArray.Length; index++ )
                                    {
                                       if ( aiArray[index].ArgumentNumber == 
                                          altMoveTypeData[altMoveTypeIndex].AltParamRestriction )
                                       {
                                          argValueFound = false;
                                          break;
                                       }
                                    }
                                 }
                                 else
                                 {
                                    argValueFound = true;
                                 }
                              }
                           }
                        }
                        catch ( Exception ae ) 
                        {
                           // A failure is only traced. The button then gets the label and state
                           // reached so far, which is the default label and disabled if the
                           // failure came before any match.
                           ExceptionHelp.TraceUnhandledSystemExceptions( this, "UpdateEditPickList", ae );
                        }

                        // On this path the text is refreshed each time, so the label follows the
                        // current instruction.
                        argPicklistButton.Text = buttonText;
                        argPicklistButton.Enabled = argValueFound;

                        continue;
                     }

                     // Outside the allowed state the button is disabled but keeps the label from
                     // its last enabled update.
                     argPicklistButton.Enabled = false;
                     continue;
                  }
                  
                  // Comment/Uncomment toggle button
                  if( argPicklistButton.Equals( _pbCommentText ) )
                  {
                     // The toggle text is updated only while the button is enabled. When it is
                     // disabled, it keeps whatever label it last showed. A selected range of rows
                     // (a text selection without an object) is commented as a whole.
                     argPicklistButton.Enabled = ( hasSelectedObject || hasTextSelection ) && 
                        ( CtrlServer.Mode != OperatingModeType.Automatic ) &&
                        ( ! moduleChangesBlocked );

                     // Sets correct text on button depending on type
                     if( argPicklistButton.Enabled ) 
                     {
                        // Only a selected Comment object switches the label to uncomment; any
                        // other object or a plain text selection shows the comment label.
                        if( hasSelectedObject && objInfo.Type == ObjectType.Comment ) 
                        {
                           argPicklistButton.Text = Resources.Manager.GetString( "VIEWRCO_TXT_UNCOMMENTROWS" );
                        }
                        else
                        {
                           argPicklistButton.Text = Resources.Manager.GetString( "VIEWRCO_TXT_COMMENTROWS" );
                        }
                     }

                     continue;
                  }

                  // Selct multiple lines
                  if( argPicklistButton.Equals( _pbSelectRange ) )
                  {
                     // Range selection can start only from single-line mode with a selected object
                     // that is not an Operand, and while the module is unblocked; the operating
                     // mode is not checked here.
                     _pbSelectRange.Enabled = ( ( _tpsCtrlRapidEditor.MultiLineSelect == false ) &&
                                                ( hasSelectedObject == true ) &&
                                                ( ! moduleChangesBlocked ) &&
                        ( objInfo.Type != ObjectType.Operand ) );

                     continue;
                  }

                  // Select one one line
                  if( argPicklistButton.Equals( _pbSelectSingle ) )
                  {
                     // Single-line select is offered exactly while the editor is in multi-line
                     // mode, whatever the operating mode or module protection.
                     _pbSelectSingle.Enabled = _tpsCtrlRapidEditor.MultiLineSelect;
                  }
               }
            }
         }
         catch( GeneralException exc ) 
         {
            // A GeneralException goes to ReThrowException and any other exception to
            // GenerateException, each tagged with this method's name; the other selection methods
            // below follow the same pattern.
            ExceptionHelp.ReThrowException( this, "UpdateEditPickList", exc );
         }
         catch( Exception ex ) 
         {
            ExceptionHelp.GenerateException( this, "UpdateEditPickList", ex );
         }
      }

      /// <summary>
      /// Refreshes, in turn, every part of the UI that depends on the selection: the edit picklist,
      /// the add-instruction picklist, the go-to-position panel, the debug palette and the ModPos
      /// menu item. Each part is touched only when it has been created, or for the debug palette
      /// only when it is shown.
      /// </summary>
      private void SetSelectionState()
      {
         try 
         {
            if( _tpsCtrlPicklistEdit != null )
            {
               // UpdateEditPickList returns early while the edit picklist is hidden, so this null
               // check only skips a picklist that was never created.
               UpdateEditPickList( _tpsCtrlRapidEditor.SelectedObject );
            }
            if( _tpsCtrlPicklistAddInstruction != null )
            {
               // Not updated in automatic mode
               if( CtrlServer.Mode != OperatingModeType.Automatic
                   && CtrlServer.Mode != OperatingModeType.RAPIDExecution )
               {
                   // In Automatic and RAPIDExecution modes the add-instruction buttons keep the
                   // state from their last update.
                   EnableAddInstructionButtons( _tpsCtrlRapidEditor.SelectedObject );
               }
            }

            if( _goToPosPanel != null )
            {
               // Any selection change closes an open go-to-position panel.
               CloseGoToPositionPanel();
            }

            if( _showingDebugPicklist )
            {
               // Runs only while the debug picklist is shown; otherwise the palette is left
               // unchanged.
               UpdateDebugPallette();
            }

            if( _miModPos != null ) 
            {
               try 
               {
                  // Reset before evaluating the new selection
                  _miModPos.Enabled = false;

                  // If ModPosEnabled throws, the item stays disabled from the previous line and
                  // the error is only traced, so a failed check never leaves ModPos enabled.
                  _miModPos.Enabled = ModPosEnabled();
               }
               catch ( Exception ex ) 
               {
                  ExceptionHelp.TraceUnhandledSystemExceptions( this,
                     "SetSelectionState",
                     ex );
               }
            }
         }
         catch( GeneralException exc ) 
         {
            ExceptionHelp.ReThrowException( this, "SetSelectionState", exc );
         }
         catch( Exception ex ) 
         {
            ExceptionHelp.GenerateException( this, "SetSelectionState", ex );
         }
      }

      /// <summary>
      /// Runs when the selection is cleared. ModPos is disabled first, then both picklists are
      /// refreshed from what the editor reports as SelectedObject; when that is null, the
      /// selection-dependent buttons are disabled.
      /// </summary>
      private void NoSelectionIsMade()
      {
         try 
         {
            // Unlike SetSelectionState, this line needs _miModPos to exist; it is written without
            // a null check.
            _miModPos.Enabled = false;

            if( _tpsCtrlPicklistEdit != null )
            {
               UpdateEditPickList( _tpsCtrlRapidEditor.SelectedObject );
            }
            if( _tpsCtrlPicklistAddInstruction != null )
            {
               // Unlike SetSelectionState, the add-instruction buttons are refreshed here in every
               // operating mode.
               EnableAddInstructionButtons( _tpsCtrlRapidEditor.SelectedObject );
            }
         }
         catch( GeneralException exc ) 
         {
            ExceptionHelp.ReThrowException( this, "NoSelectionIsMade", exc );
         }
         catch( Exception ex ) 
         {
            ExceptionHelp.GenerateException( this, "NoSelectionIsMade", ex );
         }
      }

      /// <summary>
      /// Switches between single-line and multi-line selection and keeps the two select buttons
      /// mutually exclusive. The editor's MultiLineSelect is then copied from the single-select
      /// button. For example, true gives range off, single on and a multi-line editor; false with
      /// nothing selected leaves both buttons off and the editor in single-line mode.
      /// </summary>
      private void SetMultiLineSelection( bool multiLine)
      {
         try
         {
            if ((_pbSelectRange != null) && (_pbSelectSingle != null))
            {
               if( multiLine) 
               {
                  _pbSelectRange.Enabled = false;
                  _pbSelectSingle.Enabled = true;
               }
               else
               {
                  // Leaving multi-line mode offers range selection again only when an object is
                  // selected.
                  _pbSelectRange.Enabled = _tpsCtrlRapidEditor.SelectedObject != null;
                  _pbSelectSingle.Enabled = false;
               }
            }
            _tpsCtrlRapidEditor.MultiLineSelect = _pbSelectSingle.Enabled;
         } 
         catch ( GeneralException exc ) 
         {
            ExceptionHelp.ReThrowException( this, "SetMultiLineSelection", exc );
         }
         catch ( Exception ex ) 
         {
            ExceptionHelp.GenerateException( this, "SetMultiLineSelection", ex );
         }
      }

      /// <summary>
      /// Sets the add-instruction controls for the given selection. When the add-instruction
      /// picklist is shown, one flag decides every SelectionSensitive button; otherwise only the
      /// Add Instruction context menu item is updated.
      /// </summary>
      private void EnableAddInstructionButtons( ObjectInfo oInfo )
      {
         try 
         {
            // The picklist branch checks the routine context and statement type, while the menu
            // branch only needs a selection and no executing service routine. Neither branch
            // checks the operating mode or module protection.
            if( _showingAddInstrPicklist )
            {
               // Starts true; only the checks below can turn it off.
               bool enabled = true;
               // no SelectedObject -> all buttons are disabled
               if( _tpsCtrlRapidEditor.SelectedObject != null )
               {
                  // The statement that contains the selection decides which of the block-level
                  // rules below applies.
                  ObjectInfo oiParent = _commandInterface.GetSelectedObjectStatement( oInfo );
                  // Instructions can only be added inside a routine
                  try
                  {
                     SymbolInfo routineInfo = CtrlServer.Module.GetRoutine( _tpsCtrlRapidEditor.SelectedObject.Position );
                     // Instructions need an enclosing routine. A null routine or any exception
                     // from GetRoutine disables the buttons.
                     enabled = ( routineInfo != null );
                  }
                  catch
                  {
                     enabled = false;
                  }
                  // CASE TEST THEN
                  if( oiParent.Type == ObjectType.CasePart
                     || oiParent.Type == ObjectType.Entry
                     || oiParent.Type == ObjectType.ErrorHandler
                     || oiParent.Type == ObjectType.TRAPName
                     || oiParent.Type == ObjectType.ForExpression
                     || oiParent.Type == ObjectType.BackwardHandler )
                  {
                     // For these block parts the buttons stay enabled only when the selected
                     // object has the same type as its statement. For example, a CasePart
                     // statement with a selected CasePart keeps them on, while any other selected
                     // type turns them off.
                     enabled = enabled && ( oiParent.Type == _tpsCtrlRapidEditor.SelectedObject.Type );
                  }
                  // Argument F or value
                  else if(
                     oiParent.Type == ObjectType.Argument
                     || oiParent.Type == ObjectType.Terms
                     || oiParent.Type == ObjectType.Operand
                     )
                  {
                     // A selection within an argument, term or operand never allows adding
                     // instructions, whether or not a routine was found.
                     enabled = false;
                  }

                  // Checked on the passed oInfo rather than on SelectedObject; both callers in
                  // this file pass the editor's SelectedObject.
                  if( oInfo.Type == ObjectType.Unknown )
                  {
                     enabled = false;
                  }
               }
               else
               {
                  enabled = false;
               }

               // Set the selection sensitive buttons in the context dependent picklist
               foreach( PicklistButton p in _tpsCtrlPicklistAddInstruction.ButtonPanel.Controls )
               {
                  // Buttons not marked SelectionSensitive keep their current state.
                  if( p.SelectionSensitive )
                  {
                     p.Enabled = enabled;
                  }
               }
            }
            else
            {
               // Context menu is used
               _miAddInstruction.Enabled = ( _tpsCtrlRapidEditor.SelectedObject != null ) &&
                  ( ! CtrlServer.ExecuteServiceRoutine );
            }
         }
         catch( GeneralException exc ) 
         {
            ExceptionHelp.ReThrowException( this, "EnableAddInstructionButtons", exc );
         }
         catch( Exception ex ) 
         {
            ExceptionHelp.GenerateException( this, "EnableAddInstructionButtons", ex );
         }
      }

      #endregion

      #region Message boxes

      /// <summary>
      /// Shows the access-denied message only when the module selector exists and was closed with
      /// OK; otherwise it does nothing.
      /// </summary>
      private void uas1_click( object sender, System.EventArgs e )
      {
         try 
         {
            if ( ( _ctrlModSelector != null ) &&
               ( _ctrlModSelector.DialogResult == System.Windows.Forms.DialogResult.OK ) )
            {
               // Access denied
               GTPUMessageBox.Show( this,
                  null,
                  Resources.Manager.GetString( "VIEWUAS_TXT_ACCDENIEDMSG" ),
                  Resources.Manager.GetString( "VIEWUAS_TXT_ACCDENIED" ),
                  MessageBoxIcon.Information,
                  MessageBoxButtons.OK );

               return;
            }
         }
         catch ( Exception ex ) 
         {
            ExceptionHelp.HandleException( this, "uas_click", ex );
         }
         
      }

      /// <summary>
      /// Shows the access-denied message box every time it runs; it changes no state.
      /// </summary>
      private void uas_click( object sender, System.EventArgs e )
      {
         try 
         {
            // Access denied
            GTPUMessageBox.Show( this,
               null,
               Resources.Manager.GetString( "VIEWUAS_TXT_ACCDENIEDMSG" ),
               Resources.Manager.GetString( "VIEWUAS_TXT_ACCDENIED" ),
               MessageBoxIcon.Information,
               MessageBoxButtons.OK );
         }
         catch ( Exception ex ) 
         {
            ExceptionHelp.HandleException( this, "uas_click", ex );
         }
      }

      #endregion

      #region Toolbar button events

      /// <summary>
      /// Toggles the add-instruction picklist. Before showing it, the edit and debug picklists are
      /// hidden and their toolbar items unpressed, so this picklist appears alone. The picklist is
      /// created on first use and reused afterwards.
      /// </summary>
      private void CmdBarItemAddInstruction_Click( object sender, System.EventArgs e )
      {
         try 
         {
            if (false == _showingAddInstrPicklist) 
            {
               if (_showingEditPicklist)
               {
                  _miEdit.Pressed = false;
                  HideEditPickList();
               }
               if (_showingDebugPicklist)
               {
                  _miDebug.Pressed = false;
                  HideDebugPicklist();
               }

               // Refreshes the command bar after the Pressed changes above, before the new
               // picklist is shown.
               _cmdBar.Refresh();
               if ( _tpsCtrlPicklistAddInstruction == null ) 
               {
                  CreateAddInstructionPicklist();
               }
               ShowAddInstrPicklist();
            } 
            else 
            {
               HideAddInstrPicklist();
            }
         }
         catch ( Exception ex ) 
         {
            ExceptionHelp.HandleException( this, "CmdBarItemAddInstruction_Click", ex );
         }
      }

      /// <summary>
      /// Toggles the edit picklist using the same pattern: hide and unpress the other two, refresh
      /// the bar, create the picklist if needed, then show it. UpdateEditPickList refreshes its
      /// buttons only while _showingEditPicklist is set.
      /// </summary>
      private void CmdBarItemEdit_Click( object sender, System.EventArgs e )
      {
         try 
         {
            if (false == _showingEditPicklist) 
            {   
               if (_showingAddInstrPicklist) 
               {
                  _miAddInstruction.Pressed = false;
                  HideAddInstrPicklist();
               }
               
               if (_showingDebugPicklist)
               {
                  _miDebug.Pressed = false;
                  HideDebugPicklist();
               }
               
               _cmdBar.Refresh();
               if ( _tpsCtrlPicklistEdit == null ) 
               {
                  CreateEditPicklist();
               }
               ShowEditPicklist();
            } 
            else 
            {
               HideEditPickList();
            }
         }
         catch ( Exception ex ) 
         {
            ExceptionHelp.HandleException( this, "CmdBarItemEdit_Click", ex );
         }
      }

      /// <summary>
      /// Toggles the debug picklist using the same pattern. It also closes the go-to-position
      /// panel, before showing the picklist and after hiding it, so the panel is never left open
      /// across a debug toggle.
      /// </summary>
      private void CmdBarItemDebug_Click( object sender, System.EventArgs e )
      {
         try 
         {
            if (false == _showingDebugPicklist) 
            {   
               if ( _showingAddInstrPicklist) 
               {
                  _miAddInstruction.Pressed = false;
                  HideAddInstrPicklist();
               }
               
               if( _showingEditPicklist )
               {
                  _miEdit.Pressed = false;
                  HideEditPickList();
               }

               _cmdBar.Refresh();
 
               if ( _tpsCtrlPicklistDebug == null ) 
               {
                  CreateDebugPicklist();
               }

               // The panel is closed before the debug picklist is shown, so the two are not open
               // together.
               CloseGoToPositionPanel();
               
               ShowDebugPicklist();
            }
            else 
            {
               HideDebugPicklist();
               CloseGoToPositionPanel();
            }
         }
         catch ( Exception ex ) 
         {
            ExceptionHelp.HandleException( this, "CmdBarItemDebug_Click", ex );
         }
      }

      #endregion

      #endregion
   }
}
