/*
 * Tracks what the user has selected in the controller server's current module: a text range, the
 * object under it and the object selected before it. Point clicks go through SelectRapidObject,
 * SelectRapidObjectAtPoint or SelectArgument into SingleClickSelect, and range drags go through
 * SelectMultiRowTextRange into MultiRowClickSelect. Both ask _cServer.Module.GetObject what sits
 * at a position, then let GetSelectedableObject map that to something selectable, re-querying for
 * blocks or procedure calls. Rows and columns are 1-based, as the str[col - 1] indexing shows.
 * SelectionChanged is raised by SelectRapidObjectAtPoint, SelectMultiRowTextRange and
 * ClearSelection, but not by SelectRapidObject, SelectArgument, Reset or ResetSelectionMembers.
 */
using System;
using System.Windows.Forms;
using static DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;

namespace DRAVEVIO.Robotics.Tps.Rapid
{
	internal class TpsRapidSelectionManager
	{
        /// <summary>
        /// Raised through OnSelectionChanged with EventArgs.Empty. Callers that select through
        /// SelectRapidObject or SelectArgument must notify listeners themselves.
        /// </summary>
        public event EventHandler SelectionChanged;
        /// <summary>
        /// Only the server reference is stored. Every selection reads _cServer.Module at call time,
        /// so the result always follows whichever module is current then.
        /// </summary>
        public TpsRapidSelectionManager(ControllerServer cServer)
		{
			_cServer = cServer;
		}
		
		#region public members
        /// <summary>
        /// Holds the chosen object's Position, a whole-line or statement range, or null after a
        /// reset. The setter stores the value without checking it against the selected object.
        /// </summary>
        public TextPos SelectedText
        {
            get
            {
                return _selectedText;
            }
            set
            {
                _selectedText = value;
            }
        }

        /// <summary>
        /// After a successful range selection this is null, while SelectedText still holds the
        /// statement range.
        /// </summary>
        public ObjectInfo SelectedObject
        {
            get
            {                
                return _selectedRapidObject;
            }
            set
            {
                _selectedRapidObject = value;
            }
        }

        /// <summary>
        /// Read-only outside this class. It is updated only when a point click picks a new object
        /// and is cleared on every full reset.
        /// </summary>
        public ObjectInfo PreviousSelectedObject
        {
            get
            {                
                return _previousSelectedRapidObject;
            }
        }

        /// <summary>
        /// Clears only the text range and keeps both objects. It raises no event, unlike
        /// ClearSelection.
        /// </summary>
        public void Reset()
        {
            _selectedText = null;
        }

        /// <summary>
        /// Before the new click is resolved, the current object is recorded as previous and its
        /// Position is collapsed to the single clicked point. SingleClickSelect may then replace
        /// the previous object again if the click picks something new.
        /// </summary>
        public void SelectArgument(int selectionRow, int selectionColumn)
        {
            try
            {
                //Set the previous selcted object to the previous selected one
                if(_selectedRapidObject != null)
                {
                    _previousSelectedRapidObject = _selectedRapidObject;
                    _previousSelectedRapidObject.Position.StartRow = selectionRow;
                    _previousSelectedRapidObject.Position.EndRow = selectionRow;
                    _previousSelectedRapidObject.Position.StartColumn = selectionColumn;
                    _previousSelectedRapidObject.Position.EndColumn = selectionColumn;
                }

                SelectRapidObject(selectionRow, selectionColumn);
            }
            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "SelectArgument", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "SelectArgument", e);
            }
        }

	    /// <summary>
	    /// Same lookup as SelectRapidObjectAtPoint, but SelectionChanged is not raised.
	    /// </summary>
	    public void SelectRapidObject (int selectionRow, int selectionColumn) 
		{
			try
			{
                SingleClickSelect(selectionRow, selectionColumn);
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
        /// Clears all three selection fields and then notifies listeners, even when nothing had
        /// been selected.
        /// </summary>
        public void ClearSelection()
        {
            try
            {
                ResetSelectionMembers();
                OnSelectionChanged();
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ClearSelection", e);
            }
        }

        public void SelectRapidObjectAtPoint(int row, int col)
		{
			try
            {                
                SingleClickSelect(row, col);
				OnSelectionChanged();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "SelectRapidObjectAtPoint", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "SelectRapidObjectAtPoint", e);
			}
		}

		/// <summary>
		/// When overrideSecondSel is true, the object at the end point is not inspected, and the
		/// range is always expanded to whole statements.
		/// </summary>
		public void SelectMultiRowTextRange(int startRow, int startCol, int endRow, int endCol, bool overrideSecondSel)
		{
			try
			{
                MultiRowClickSelect(startRow, startCol, endRow, endCol, overrideSecondSel);
				OnSelectionChanged();
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "SelectMultiRowTextRange", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "SelectMultiRowTextRange", e);
			}
		}
		#endregion
        
        #region protected methods
        /// <summary>
        /// Exceptions thrown by handlers are caught here and passed to HandleException instead of
        /// escaping through the selection method that raised the event.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            try
            {
                if(SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            }
            catch(Exception e)
            {
                ExceptionHelp.HandleException(this, "OnSelectionChanged", e);
            }
        }
        #endregion
        
        #region private methods                
        /// <summary>
        /// Clicks with a row or column of zero or less are ignored entirely, and the existing
        /// selection is left as it was.
        /// </summary>
        private void SingleClickSelect(int row, int col)
        {
            bool resetAllMembers = false;

            try
            {
                // Normal 'one-click' selection
                if (row > 0 && col > 0) 
			    {
                    if (_cServer.Module != null)
                    {
                        // A zero-width position at the clicked character, used only to ask the
                        // module which object lies there.
                        TextPos textPos = new TextPos(_cServer.Module.Info, row, col, row, col);
                        ObjectInfo oInfo = null;

                        try
                        {
                            // Object that user clicked on
                            oInfo = _cServer.Module.GetObject(textPos, ObjectDestination.PreferExplicitDecl);
                        }
                        catch (GeneralException ge)
                        {
                            // A GeneralException with the BadPositionError result is traced and
                            // the method returns early, so the existing selection stays untouched
                            // instead of being reset.
                            if(ge.HResult == BadPositionError)
                            {
                                NetTrace.Write(String.Format("[TpsViewRapid] _cServer.Module.GetObject" +
                                    " exception textpos {0},{1} \n", row, col));
                                return;
                            }
                            ExceptionHelp.ReThrowException(this , "SingleClickSelect", ge);
                        }

                        // A null inner tells GetSelectedableObject this is the top-level lookup,
                        // so Data, Expr and Instruction objects are returned as themselves.
                        ObjectInfo selObject = GetSelectedableObject(null, oInfo);

                        if (selObject != null)
                        {
                            _previousSelectedRapidObject = _selectedRapidObject;
                            _selectedRapidObject = selObject;
                            _selectedText = _selectedRapidObject.Position;                            
                        }
                        else
                        {
                            // Fallback for clicks the mapping rejected. Inside a declaration, the
                            // whole line is selected only when the row lies strictly between its
                            // first and last rows and the clicked character is not a space.
                            // Example: a declaration on rows 10 to 14 and a click at row 12,
                            // column 3, on the line "  x," gives str[2] = 'x', so columns 1
                            // through str.Length of row 12 become a DataDeclaration selection. A
                            // click at column 1 hits a space and resets everything.
                            if (oInfo.Type == ObjectType.Declaration || oInfo.Type == ObjectType.ProcedureDeclaration ||
								oInfo.Type == ObjectType.RecordComponentDeclaration || oInfo.Type == ObjectType.VariableDeclaration
								)
                            {
                                if (row > oInfo.Position.StartRow && row < oInfo.Position.EndRow)
                                {
                                    string str = _cServer.Module.GetText(row, row);
                                    // A click past the end of the line text resets the selection.
                                    if (str.Length >= col)
                                    {
                                        if (str[col - 1] != ' ')
                                        {
                                            _previousSelectedRapidObject = _selectedRapidObject;
                                            _selectedRapidObject = new ObjectInfo(new TextPos(_cServer.Module.Info, row, 1, row, str.Length), ObjectType.DataDeclaration, String.Empty, 0, 0);
                                            _selectedText = _selectedRapidObject.Position;
                                        }
                                        else resetAllMembers = true;
                                    }
                                    else resetAllMembers = true;
                                }
                                else
                                {
                                    resetAllMembers = true;
                                }

                            }
                            #region INSTRUCTION
                            else if (oInfo.Type == ObjectType.Statement)
                            {
                                string str = _cServer.Module.GetText(row, row);
                                // Only lines whose first non-tab character is '%' are selectable
                                // here. The range runs from that character to the end of the line,
                                // without a trailing newline. Example: "\t\t%x%\n" is trimmed to
                                // length 5 with a difference of 2, which selects columns 3 to 5.
                                if (str.TrimStart('\t').StartsWith("%"))
                                {
                                    _previousSelectedRapidObject = _selectedRapidObject;

                                    str = str.TrimEnd('\n');
                                    int string_difference = str.Length - str.TrimStart('\t').Length;

                                    _selectedRapidObject = new ObjectInfo(new TextPos(_cServer.Module.Info, row, string_difference + 1 , row, str.Length), ObjectType.Statement, String.Empty, 0, 0);
                                    _selectedText = _selectedRapidObject.Position;
                                }
                                else resetAllMembers = true;
                            }
                            #endregion
                            else resetAllMembers = true;
                        }
                    }
                    else
                        resetAllMembers = true;


                    // Reached for a null module and for clicks nothing could claim. The early
                    // return for BadPositionError does not get here.
                    if (resetAllMembers == true)
                    {
                        _selectedRapidObject = null;
                        _previousSelectedRapidObject = null;
                        _selectedText = null;
                    }
			    }
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "SingleClickSelect", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "SingleClickSelect", e);
			}
        }        

        /// <summary>
        /// The object at the end point decides the outcome. An Identifier there resets everything.
        /// Any other selectable object, or overrideSecondSel, expands the range to whole
        /// statements. An unselectable object leaves the text and object selection unchanged.
        /// </summary>
        private void MultiRowClickSelect(int startRow, int startCol, int endRow, int endCol, bool overrideSecondSel)
        {
            bool resetAllMembers = false;
            bool clearSelection = true;

            try
            {
                if( _cServer.Module != null)
                {
                    TextPos textPos = new TextPos(_cServer.Module.Info, endRow, endCol, endRow, endCol);
				
                    if(overrideSecondSel == true)
                    {
                        clearSelection = true;
                    }
                    else
                    {
                        ObjectInfo objInfo = _cServer.Module.GetObject(textPos, ObjectDestination.PreferExplicitDecl);
                        ObjectInfo selObject = GetSelectedableObject(null, objInfo);
                        clearSelection = (selObject != null);
                        if (clearSelection == true)
                        {
                            if (selObject.Type == ObjectType.Identifier)
                                resetAllMembers = true;
                        }
                    }
                    
                    if (resetAllMembers != true)
                    {
                        if (clearSelection == true)
                        {
                            try
                            {
                                // The module widens the dragged range to complete statements. The
                                // start column is forced to 1, so the selection always begins at
                                // the start of its first line while keeping the returned end
                                // column.
                                TextPos str = _cServer.Module.GetStatementsRange(startRow, startCol, endRow, endCol);
                                _selectedText = new TextPos(str.ModuleInfo, str.StartRow, 1, str.EndRow, str.EndColumn);	
                            }
                            catch(GeneralException ge)
                            {
                                // Selected text was not a whole statement
                                if(ge.HResult == NotStatementError)
                                {
                                    clearSelection = false;
                                }
                                else
                                    ExceptionHelp.ReThrowException(this, "MultiRowClickSelect", ge,
                                                                    "Positions: startRow '" + startRow.ToString() + "', startCol '" + 
                                                                    startCol.ToString() + "', endRow '" + endRow.ToString() + "', endCol '" + 
                                                                    endCol.ToString() + "'");
                            }
                        }                    
                    }
                }
                else
                {
                    resetAllMembers = true;
                    NetTrace.Write("[TpsRapidSelectionManager].MultiRowClickSelect: ControllerServer.Module is null! All selection object will be reset to null!\n");
                }

                // The object is dropped because a statement range is now the selection, or because
                // an override or selectable end point asked for one.
                if(clearSelection)
                    _selectedRapidObject = null;
            }

            catch (GeneralException ge)
            {
                ExceptionHelp.ReThrowException(this, "MultiRowClickSelect", ge);
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "MultiRowClickSelect", e);
            }
            finally
            {
                // Runs in finally, so an Identifier end point or a null module clears all three
                // fields even if an exception handler above ran.
                if (resetAllMembers)
                {
                    _selectedRapidObject = null;
                    _previousSelectedRapidObject = null;
                    _selectedText = null;
                }
            }
        }

        /// <summary>
        /// Maps the object found at a click to what should be selected, with null meaning nothing.
        /// Containers and declarations return null, so callers fall back to whole-line rules.
        /// Expression-like kinds return themselves. ProcedureCall is re-queried preferring an
        /// argument. Block statements are re-queried preferring the block and recursed with the
        /// block as inner. An Expr or Data found under an If selects the If itself, and an
        /// Instruction under a CompactIf selects the CompactIf. Under any other block, and for
        /// types not listed, the result is null.
        /// </summary>
        private ObjectInfo GetSelectedableObject(ObjectInfo inner, ObjectInfo selected)
		{		
            ObjectInfo selectable = null;
			try {
				switch (selected.Type)
                {
                    case ObjectType.Module:
                    case ObjectType.Declaration:
                    case ObjectType.DataDeclaration:
                    case ObjectType.VariableDeclaration:       
                    case ObjectType.Statement:
                    case ObjectType.ProcedureDeclaration:
                    case ObjectType.RecordDeclaration:
                    case ObjectType.RecordComponentDeclaration:
                    case ObjectType.ProtoTypeDeclaration:
					case ObjectType.Program:
					case ObjectType.Alias:
					case ObjectType.Dot:
                        selectable = null;
                        break;
                    case ObjectType.InstructionArgument:
                    case ObjectType.Identifier:
                    case ObjectType.Argument:
                    case ObjectType.IdentifierDeclaration:
                    case ObjectType.TypeAttribute:
                    case ObjectType.OptionalParams:
                    case ObjectType.TaskDeclaration:
                    case ObjectType.ValueExpr:
                    case ObjectType.PartialExpr:
                    case ObjectType.InternalBinaryExpr:
                    case ObjectType.WholeBinaryExpr:
                    case ObjectType.FieldInfo:
                    case ObjectType.ElementInfo:
                    case ObjectType.Operand:
                    case ObjectType.FunctionCall:
                    case ObjectType.Aggregate:
                    case ObjectType.Literal:
                    case ObjectType.UnaryExpr:
                    case ObjectType.Parameter:
                    case ObjectType.RecordComponent:
                    case ObjectType.Comment:
						selectable = selected;
                        break;
                    case ObjectType.ProcedureCall:
                        selectable = _cServer.Module.GetObject(selected.Position, ObjectDestination.PreferArgument);
                        break;
					
				    case ObjectType.If:
				    case ObjectType.CompactIf:
				    case ObjectType.For:
				    case ObjectType.While:
				    case ObjectType.ElseIf:
				    case ObjectType.Else:
				    case ObjectType.Test:
				    case ObjectType.Case:
					    selectable = GetSelectedableObject(selected, _cServer.Module.GetObject(selected.Position, ObjectDestination.PreferBlock));
					    break;
                                    
                    case ObjectType.Data:
                    case ObjectType.Expr:
                        if (inner != null)
                        {
                            if (inner.Type == ObjectType.If)
                            {
                                selectable = inner;
                            }
                        }
                        else
                        {
                            selectable = selected;
                        }
                        break;
                    case ObjectType.Instruction:
                        if (inner != null)
                        {
                            if (inner.Type == ObjectType.CompactIf)
                            {
                                selectable = inner;
                            }
                        }
                        else
                        {
                            selectable = selected;
                        }
                        break;
				    case ObjectType.Enumeration:
                        // An enumeration whose block lookup yields an IdentifierDeclaration
                        // selects that declaration; otherwise it selects itself.
                        ObjectInfo decl_enumm = _cServer.Module.GetObject(selected.Position, ObjectDestination.PreferBlock);
					    if (decl_enumm.Type == ObjectType.IdentifierDeclaration)
					    {
						    selectable = decl_enumm;
					    }
					    else
					    {
						    selectable = selected;
					    }
					    break;
					
                }                
            }
			catch (GeneralException ge)
			{
                ExceptionHelp.ReThrowException(this, "GetSelectedableObject", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "GetSelectedableObject", e);
			}
            return selectable;
        }

        /// <summary>
        /// Clears all three fields without raising SelectionChanged; ClearSelection is the variant
        /// that notifies listeners.
        /// </summary>
        internal void ResetSelectionMembers()
        {
            try
            {
                _selectedRapidObject = null;
                _previousSelectedRapidObject = null;
                _selectedText = null;
            }
            catch (Exception e)
            {
                ExceptionHelp.GenerateException(this, "ResetSelectionMembers", e);
            }
        }
        #endregion

        #region private members
        /// <summary>
        /// Compared against GeneralException.HResult to pick out error results that are handled
        /// here and not passed on. unchecked is needed because the hex literal exceeds
        /// int.MaxValue.
        /// </summary>
        private const int BadPositionError = unchecked((int)0xC0049001);
        private const int NotStatementError = unchecked((int)0xC0048409);

        /// <summary>
        /// Null means no text selection; otherwise it is the Position of the selected object or a
        /// statement range.
        /// </summary>
        private TextPos _selectedText = null;
	    private ObjectInfo _selectedRapidObject = null;
        private ObjectInfo _previousSelectedRapidObject = null;
        /// <summary>
        /// Set once by the constructor. Its Module is read on every selection and may be null,
        /// which resets the selection.
        /// </summary>
        private ControllerServer _cServer = null;
        
        #endregion
    }
}
