using System;
using System.Collections;
using System.IO;
using System.Text;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.Tps.Base.Rapid;


namespace DRAVEVIO.Robotics.Tps.Rapid 
{
	#region TpsRapidCommandInterface class definition

	/// <summary>
	/// The TpsRapidCommandInterface performs all actions corresponding to the RAPID
	/// editor.
	/// </summary>
	/// <remarks>
	/// Pre: 
	/// Post:
	/// </remarks>
	internal class TpsRapidCommandInterface: IDisposable
	{
		/// <summary>An event that clients can use to be notified whenever the 
		/// text written</summary>
		public event EventHandler TextWritten;

		/// <summary>reference to copy paste manager</summary>
		private TpsRapidCopyPasteManger _copyPasteManager;

		#region Internal members

		/// <summary>
		/// Constructs an instance of the class with default members.
		/// </summary>
		/// <remarks>
		/// Pre: --
		/// Post:
		/// </remarks>
		internal TpsRapidCommandInterface()
		{
		}

		/// <summary>
		/// Performs a basic initialization of the instance
		/// </summary>
		/// <param name="tpsCtrlRapidEditor">Pointer to a RapidEditor control</param>
		/// <param name="cServer">Pointer to a ControllerServer control</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		internal void Initialize(TpsCtrlRapidEditor tpsCtrlRapidEditor, ControllerServer cServer)
		{
			try 
			{
				_tpsCtrlRapidEditor = tpsCtrlRapidEditor;
				_cServer			= cServer;

				_txtInfoExStack		= new Stack();
				// Both stacks hold at most 3 entries.
				_undoStack			= new FixedSizeStack(3,"Undo");
				_redoStack			= new FixedSizeStack(3,"Redo");
				//For copy paste manager
				CreateCopyPasteManager();
			} 
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Initialize", e);
			}
		}
		
		/// <summary>
		/// Used by UI to check if to enable or disable s Redo command
		/// </summary>
		/// <value> A value indicating if Redo is Enable (true) or disable (false)</value>
		public bool RedoEnable
		{get{ return _redoStack.Count>0;}}
		
		/// <summary>
		/// Used by UI to check if to enable or disable s Undo command
		/// </summary>
		/// <value> A value indicating if Undo is Enable (true) or disable (false)</value>
		public bool UndoEnable
		{get{ return _undoStack.Count>0;}}

		/// <summary>
		/// Gets the TextInfoEx stack, this property is used by TpsCtrlRapidEditor
		/// </summary>
		/// <value>A reference to the Text information expanded stack</value>
		public Stack TextInfoExStack
		{
			get{return  _txtInfoExStack;}
		}

		/// <summary>
		/// Gets a reference to the object that maintain the undo stack 
		/// and protects against to many undo performed by the application.
		/// This property is used by the ControllerProgram.
		/// </summary>
		/// <value>A reference to the object that maintain the undo stack.</value>
		public FixedSizeStack UndoStack
		{
			get{return _undoStack;}
		}

		/// <summary>
		/// Gets a reference to the object that maintain the redo stack 
		/// and protects against to many undo performed by the application.
		/// This property is used by the ControllerProgram.
		/// </summary>
		/// <value>A reference to the object that maintain the redo stack.</value>
		public FixedSizeStack RedoStack
		{
			get{return _redoStack;}
		}
		
		/// <summary>
		/// Clears both the redo stack and the undo stack.
		/// </summary>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void ClearUndoAndRedoStack()
		{
			try 
			{
				_undoStack.Clear();
				_redoStack.Clear();
			} 
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "ClearUndoAndRedoStack", e);
			}
		}

		/// <summary>
		/// Clears the Text information extended stack. This stack is in use when consecutive
		/// text information have to be handled as one text information.
		/// </summary>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void ClearTextInfoExStack()
		{
			try 
			{
				while(_txtInfoExStack.Count > 0)
					_txtInfoExStack.Pop();
			} 
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "ClearTextInfoExStack", e);
			}
		}

		/// <summary>
		/// Redo the current operation.
		/// </summary>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void Redo(QueryMode qMode)
		{
			try 
			{
				if(_redoStack.Count > 0)
				{
					// The redo entry is replayed through the text info stack with bClearRedo
					// false, which pushes its inverse onto the undo stack without wiping the rest
					// of the redo history.
					ClearTextInfoExStack();
					TextInfoEx txtInfoEx = (TextInfoEx)_redoStack.Peek();
					_txtInfoExStack.Push(txtInfoEx);
					AddTextInTextInfoStack(qMode,false);

					// The position is read before the pop because AddTextInTextInfoStack does not
					// change the redo stack when bClearRedo is false.
					TextPos tpSelect = ((TextInfoEx) RedoStack.Peek()).Position;
					_redoStack.Pop();
					_tpsCtrlRapidEditor.RapidEditorTextBox.GoTo((tpSelect.StartRow-1),-1);
					_tpsCtrlRapidEditor.RapidEditorTextBox.SelectTextRange(tpSelect.StartRow,tpSelect.StartColumn,tpSelect.EndRow,tpSelect.EndColumn);
				}
				else NetTrace.Write("[TpsViewRapid] Redo stack is empty... [{0}]\n", Environment.TickCount);
			} 
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "Redo", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Redo", e);
			}
		}

		/// <summary>
		/// Undo last operation.
		/// </summary>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void Undo(QueryMode qMode)
		{
			try 
			{
				if(_undoStack.Count > 0)
				{
					string curText	= String.Empty;
					TextPos curPos  = new TextPos();
					ReplaceMode curRMode = ReplaceMode.AppendAfter;

					// The entry is only peeked here and popped after SetTextRange succeeds, so a
					// failing write leaves the undo stack unchanged.
					TextInfoEx undoInfoEx = (TextInfoEx)_undoStack.Peek();

					// For Revert, the current text at the position is read before it is
					// overwritten so that redo can put it back.
					if(undoInfoEx.ReplaceMode == ReplaceMode.Revert)
						curText = _cServer.Module.GetText(undoInfoEx.Position);

					// Replace according to the rule 
					SetTextRange(undoInfoEx.Position, undoInfoEx.Text, undoInfoEx.ReplaceMode, qMode);

					_undoStack.Pop();
					
					if(undoInfoEx.ReplaceMode == ReplaceMode.Revert)
					{
						if(undoInfoEx.Text != String.Empty)
						{
							// The redo position covers the rows the undo text now occupies. Text
							// starting or ending with a line feed spans one row fewer than its EOL
							// count, e.g. "\nA\nB" at row 5 gives rows 5 to 6 (3 EOLs minus 1),
							// while "A\nB" at row 5 gives rows 5 to 6 (1 EOL plus 0 extra, i.e.
							// StartRow + 1).
							curPos.StartRow = undoInfoEx.Position.StartRow;
							curPos.StartColumn = 1;
							if(undoInfoEx.Text.StartsWith("\n") || undoInfoEx.Text.EndsWith("\n"))
								curPos.EndRow = curPos.StartRow + (undoInfoEx.Text.GetNoEOLs()-1);
							else
								curPos.EndRow = curPos.StartRow + (undoInfoEx.Text.GetNoEOLs());

							curPos.EndColumn = -1;
							curRMode = ReplaceMode.Revert;
						}
						else
						{
							// An empty undo text removed the range, so the redo position collapses
							// to column 0 of the start row.
							curPos.StartRow = undoInfoEx.Position.StartRow;
							curPos.StartColumn = 0;
							curPos.EndRow = undoInfoEx.Position.StartRow;
							curPos.EndColumn = 0;
						}
					}
					else if(undoInfoEx.ReplaceMode == ReplaceMode.AppendBefore)
					{
						curPos.StartRow = undoInfoEx.Position.StartRow;
						curPos.StartColumn = 1;
						curPos.EndRow = curPos.StartRow + (undoInfoEx.Text.GetNoEOLs()-1);
						curPos.EndColumn = -1;
						curRMode = ReplaceMode.Revert;
					}
					else if(undoInfoEx.ReplaceMode == ReplaceMode.AppendAfter)
					{
						// Text appended after a row that begins with a line feed starts on the
						// next row, so the redo range begins one row lower.
						if(undoInfoEx.Text.StartsWith("\n"))
							curPos.StartRow = undoInfoEx.Position.EndRow + 1;
						else
							curPos.StartRow = undoInfoEx.Position.EndRow;

						curPos.StartColumn = 1;
						curPos.EndRow = curPos.StartRow + (undoInfoEx.Text.GetNoEOLs()-1);
						curPos.EndColumn = -1;
						curRMode = ReplaceMode.Revert;
					}

					// The redo entry always gets Revert for non-empty text; for an empty Revert
					// text curRMode stays AppendAfter.
					_redoStack.Push(new TextInfoEx(curText, curPos, curRMode));
					_tpsCtrlRapidEditor.ClearSelection();
	
					_cServer.UpdateModuleRowCount();

					// Force invalidates the program and motion pointers because the module text
					// was changed under them.
					if(qMode == QueryMode.Force)
					{
						_cServer.ProgramPointer = null;
						_cServer.MotionPointer = null;
					}

					OnTextWritten(new EventArgs());

					// The selection is placed on the range just stored for redo, so the user sees
					// the text that undo brought back.
					TextPos tpSelect = ((TextInfoEx) RedoStack.Peek()).Position;
					_tpsCtrlRapidEditor.RapidEditorTextBox.GoTo((tpSelect.StartRow-1),-1);
					_tpsCtrlRapidEditor.RapidEditorTextBox.SelectTextRange(tpSelect.StartRow,tpSelect.StartColumn,tpSelect.EndRow,tpSelect.EndColumn);
				}
				else NetTrace.Write("[TpsViewRapid] Undo stack is empty... [{0}]\n", Environment.TickCount);
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "Undo", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Undo", e);
			}
		}


		/// <summary>
		///  Writes the texts of the text info stack to the module and stores undo information. 
		/// </summary>
		/// <param name="qMode">Query mode</param>
		/// <param name="bClearRedo">If true the redo stack is cleared</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void AddTextInTextInfoStack(QueryMode qMode, bool bClearRedo)
		{
            TextInfoEx txtInfoEx = null;

			try 
			{

				string curText  = String.Empty;
				TextPos curPos  = null;
				ReplaceMode curRMode = ReplaceMode.Revert;

				// Entries are applied from the top of the stack down. Each applied entry pushes
				// one inverse entry onto the undo stack, so a batch of N entries costs N undo
				// steps out of the fixed depth of 3.
				while(_txtInfoExStack.Count > 0)
				{
					curPos = new TextPos();
					txtInfoEx = (TextInfoEx)_txtInfoExStack.Peek();

					// For Revert the old text is read as whole rows, from column 1 to the end of
					// the last row, because the undo entry built below also spans whole rows.
					if(txtInfoEx.ReplaceMode == ReplaceMode.Revert)
						curText = _cServer.Module.GetText(new TextPos(txtInfoEx.Position.StartRow,1,txtInfoEx.Position.EndRow,-1));

					// Replace according to the rule 
					SetTextRange(txtInfoEx.Position, txtInfoEx.Text, txtInfoEx.ReplaceMode, qMode);

					_txtInfoExStack.Pop();
					
					// Any new edit invalidates the redo history; redo itself passes false to keep
					// it.
					if(bClearRedo)
						_redoStack.Clear();
					
					if(txtInfoEx.ReplaceMode == ReplaceMode.Revert)
					{
						if(txtInfoEx.Text != String.Empty)
						{
							curPos.StartRow = txtInfoEx.Position.StartRow;
							curPos.StartColumn = 1;
							if( txtInfoEx.Text.StartsWith("\n") ||
								txtInfoEx.Text.EndsWith("\n"))

								curPos.EndRow = curPos.StartRow + (txtInfoEx.Text.GetNoEOLs() -1);

							else
								curPos.EndRow = curPos.StartRow + txtInfoEx.Text.GetNoEOLs();
							
							curPos.EndColumn = -1;
						}
						else
						{
							curPos.StartRow = txtInfoEx.Position.StartRow;
							curPos.StartColumn = 0;
							curPos.EndRow = txtInfoEx.Position.StartRow;
							curPos.EndColumn = 0;

							// An empty Revert text deleted the rows, so the undo must re-insert
							// the saved text with AppendAfter rather than overwrite a range.
							curRMode = ReplaceMode.AppendAfter; 
						}
					}
					else if(txtInfoEx.ReplaceMode == ReplaceMode.AppendBefore)
					{
						curPos.StartRow = txtInfoEx.Position.StartRow;
						curPos.StartColumn = 1;
						curPos.EndRow = curPos.StartRow + (txtInfoEx.Text.GetNoEOLs()-1);
						curPos.EndColumn = -1;
					}
					else if(txtInfoEx.ReplaceMode == ReplaceMode.AppendAfter)
					{

						if(txtInfoEx.Text.StartsWith("\n"))
							curPos.StartRow = txtInfoEx.Position.EndRow + 1;
						else
							curPos.StartRow = txtInfoEx.Position.EndRow;

						curPos.StartColumn = 1;
						curPos.EndRow = curPos.StartRow + (txtInfoEx.Text.GetNoEOLs()-1);
						curPos.EndColumn = -1;
					}

					_undoStack.Push(new TextInfoEx(curText, curPos, curRMode));
				}

				// Row count, pointer reset and the TextWritten event run once after the whole
				// batch, not per entry.
				_cServer.UpdateModuleRowCount();

				if(qMode == QueryMode.Force)
				{
					_cServer.ProgramPointer = null;
					_cServer.MotionPointer = null;
				}
				
				OnTextWritten(new EventArgs());
			} 
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "AddTextInTextInfoStack", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "AddTextInTextInfoStack", e);
			}
		}


		/// <summary>
		/// Creates an instance of TpsRapidCopyPasteManger class
		/// </summary>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		private void CreateCopyPasteManager()
		{
			try 
			{
				//check if copy paste manager already is created then dont create it again
				//for multiview RAPID this method will be called uncesseary
				if(_copyPasteManager == null)
					_copyPasteManager = TpsRapidCopyPasteManger.CreateCopyPasteManager();
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "CreateCopyPasteManager", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "CreateCopyPasteManager", e);
			}
		}


		/// <summary>
		/// Sets text within the TextRange according to ReplaceMode.
		/// </summary>
		/// <param name="tp">The TextRange</param>
		/// <param name="text">The text to be replaced.</param>
		/// <param name="rMode">The replace mode.</param>
		/// <param name="qMode">The query mode</param>
		/// <remarks>
		/// Pre:
		/// Post:
		/// </remarks>
		private void SetTextRange(TextPos tp, string text, ReplaceMode rMode, QueryMode qMode)
		{
			try 
			{
				if(_cServer.Module != null)
				{
					_cServer.Module.SetText(tp, text, rMode, qMode);
				}
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "SetTextRange", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "SetTextRange", e);
			}
		}

		/// <summary>
		/// Raises the TextWritten event.
		/// </summary>
		/// <param name="e">Describing the attributes of EventArgs.</param>
		/// <remarks>
		/// Pre:
		/// Post:
		/// </remarks>
		private void OnTextWritten(EventArgs e)
		{
			try 
			{
				if(TextWritten != null)
					TextWritten(this, e);
			}
			catch(GeneralException gex)
			{
				ExceptionHelp.ReThrowException(this, "OnTextWritten", gex);
			}
			catch(Exception ex) 
			{
				ExceptionHelp.GenerateException(this, "OnTextWritten", ex);
			}
		}


		/// <summary>
		/// Gets a text position of the current program pointers StatementListExtension.
		/// </summary>
		/// <returns>Returns the end row and column postition of the current program statement list.</returns>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public TextPos GetStatementListExtension()
		{
			TextPos tp = null;
			try 
			{
				if(_cServer.RoutineInfo == null)
				{
					// Empty routine
					if (_cServer.Module != null)
					{
						_cServer.Module.GetObjectListExt(_cServer.Module.Info.Url, RobObjectListType.ProgDef, out tp);
					}
				}
				else
				{
					_cServer.Module.GetObjectListExt(_cServer.RoutineInfo.Url, RobObjectListType.Statement, out tp);
				}
			}
			catch(Exception e) 
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "GetStatementListExtension", e);
			}
			return tp;
		}

		/// <summary>
		/// This method returns the text position of the object list extension of the current
		/// module. If there is no current module null is returned. 
		/// </summary>
		/// <returns>Returns the end row and column postition of the object list.</returns>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public TextPos GetDataDeclListExtension()
		{
			TextPos tp = null;
			try 
			{
				if(_cServer.Module != null)
					_cServer.Module.GetObjectListExt(_cServer.Module.Info.Url,RobObjectListType.ProgDef, out tp);
			}
			catch(Exception e) 
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "GetDataDeclListExtension", e);
			}
			return tp;
		}

		/// <summary>
		/// Gets the row difference of two text positions
		/// </summary>
		/// <param name="tp1">The first text position</param>
		/// <param name="tp2">The second text position</param>
		/// <returns>The difference in rows between two text positions</returns>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public int GetDifference(TextPos tp1, TextPos tp2)
		{
			int result = -1;
			try 
			{
				result = tp1.StartRow - tp2.StartRow;
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "GetDifference", e);
			}
			return result;
		}

		/// <summary>
		/// Reset program pointer wrapper that also ask for mastership
		/// </summary>
		/// <param name="controller">Controller to reset PCP on.</param>
		/// <param name="task">Task to reset PCP of.</param>
		/// <param name="mRsc">The mastership resource to use when requesting mastership</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		internal static void ResetPCP(Controller controller, Task task, MastershipResource mRsc)
		{
			bool releaseMaster = false;
			try
			{
				// releaseMaster is set only after RequestMaster returns, so the finally block
				// never releases mastership that was not granted.
				controller.RequestMaster(mRsc);
				releaseMaster = true;
				task.ResetPCP();
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException("TpsRapidCommandInterface", "ResetPCP", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException("TpsRapidCommandInterface", "ResetPCP", e);
			}
			finally
			{
				if (releaseMaster)
				{
					controller.ReleaseMaster(mRsc);
				}
			}
		}


		/// <summary>
		/// Gets the statement that holds the specified object: for a routine-level selection the
		/// routine's last statement, else the deepest statement at the object's position. If that
		/// lookup fails the specified object is returned.
		/// </summary>
		/// <param name="oInfo">The selected object</param>
		/// <returns>The object at the selected position.</returns>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		internal ObjectInfo GetSelectedObjectStatement(ObjectInfo oInfo)
		{
			TextPos tp;
			ObjectInfo ObjStmt = null;
			try 
			{
				if (oInfo.Type == ObjectType.Routine ||
				    oInfo.Type == ObjectType.StatementList ||
				    oInfo.Type == ObjectType.RoutineHeading)
				{
					tp = new TextPos(oInfo.Position.ModuleInfo,0, 0, 0, 0);
					// For routine-level selections the lookup target becomes the last object in
					// the routine's ProgDef list extension.
					_cServer.Module.GetObjectListExt(_cServer.RoutineInfo.Url, RobObjectListType.ProgDef, out tp);

					if(tp != null)
					{
						tp = new TextPos(tp.ModuleInfo,tp.EndRow, tp.EndColumn, tp.EndRow, tp.EndColumn);
						ObjStmt = _cServer.Module.GetObject(tp,ObjectDestination.Absolut);
						ObjectInfo ifThenBlockStmt =_cServer.Module.GetObject(ObjStmt.Position,ObjectDestination.RelativeNext);
						//If the last statement is "if " and the current object is ENDIF then the last statement should be "if" instead of ENDIF 
						if(ifThenBlockStmt.Type == ObjectType.IfStatement)
							ObjStmt = ifThenBlockStmt;
					}
				}

				// Else the deepest statement at the original position; when a GeneralException
				// occurs the input object is returned.
				return ObjStmt ?? _cServer.Module.GetObject(oInfo.Position,ObjectDestination.Deepest); 
			}
			catch(GeneralException)
			{
				ObjStmt = oInfo;
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "GetSelectedObjectStatement", e);
			}
			return ObjStmt;
		}

		
		/// <summary>
		/// Inserts RAPID instructions at the currently selected object
		/// </summary>
		/// <param name="col">The instructions to insert</param>
		/// <param name="rplcMode">The replace mode</param>
		/// <param name="tp">The resulting text position</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void InsertRapidInstruction(TextCollection col, ReplaceMode rplcMode, out TextPos tp)
		{
			int offSet = 0;
			int indentLength = 0;
			tp = null;

			try 
			{
				Stack txtInfoStack = new Stack();
				string prevRow = String.Empty;
				string indent = String.Empty;
				string newText = String.Empty;
				TextPos txtPos = null;

				ClearTextInfoExStack();

				ObjectInfo selObjInfo = GetSelectedObjectStatement(_tpsCtrlRapidEditor.SelectedObject);
				if (selObjInfo == null)
				{
					throw new System.Exception();
				}

				//Store original indendation
				indentLength = selObjInfo.Position.StartColumn;

				// All entries except the last are appended after the end of the ProgDef list
				// extension; only the last entry is placed relative to the selected object.
				for(int i=0; i < col.Count; i++)
				{
					TextInfo ti = (TextInfo)col[i];

					if(i < col.Count-1)
					{
						TextPos tpExt;
						_cServer.Module.GetObjectListExt(_cServer.Module.Info.Url, RobObjectListType.ProgDef , out tpExt);

						// A list extension whose start column is one past its end column on the
						// same row is empty; the indent is then taken from the first row of the
						// data declaration list.
						if ((tpExt.StartRow==tpExt.EndRow) && (tpExt.StartColumn == (tpExt.EndColumn + 1)))
						{							
							// Special case when no statements. Take data decl instead.
							TextPos tpDataDeclExt;
							_cServer.Module.GetObjectListExt(_cServer.Module.Info.Url, RobObjectListType.DataDecl , out tpDataDeclExt);

							prevRow = _cServer.Module.GetText(tpDataDeclExt.StartRow, tpDataDeclExt.StartRow);
						}
						else
						{
							prevRow = _cServer.Module.GetText(tpExt.EndRow,tpExt.EndRow);
						}

						indent = prevRow.GetIndent();

						newText = String.Format("\n{0}{1}", indent, ti.Text);

						TextInfoEx txtInfoEx = new TextInfoEx(newText, tpExt, ReplaceMode.AppendAfter);
						txtInfoStack.Push(txtInfoEx);

						// Each appended entry adds one row, which shifts the selected object down
						// by one row for the last entry.
						offSet++;
					}
					else
					{
						string selectedRow = _cServer.Module.GetText(selObjInfo.Position.StartRow , selObjInfo.Position.StartRow);
						indent = selectedRow.GetIndent();
						
						//If the first instruction of the sequence was If _Stmt_ and then _Stmt_, inserted EndLift() in between If and then statement
						if(selObjInfo.Type == ObjectType.IfStatement)
						{
							//only overwrite _Stmt_
							newText = ti.Text.Replace("\n", "\n" + indent);
							txtPos = new TextPos(selObjInfo.Position.ModuleInfo,selObjInfo.Position.StartRow + offSet, selObjInfo.Position.StartColumn,
								selObjInfo.Position.EndRow + offSet, selObjInfo.Position.EndColumn);
							TextInfoEx txtInfoEx = new TextInfoEx(newText, txtPos, ReplaceMode.Revert);
							txtInfoStack.Push(txtInfoEx);

							offSet += _tpsCtrlRapidEditor.SelectedObject.Position.StartRow;
						}
						else if (rplcMode == ReplaceMode.AppendBefore)
						{
							newText = ti.Text+"\n";
							newText = newText.Replace("\n", "\n" + indent);
							txtPos = new TextPos(selObjInfo.Position.ModuleInfo,selObjInfo.Position.StartRow + offSet, selObjInfo.Position.StartColumn,
								selObjInfo.Position.EndRow + offSet, selObjInfo.Position.EndColumn);
							TextInfoEx txtInfoEx = new TextInfoEx(newText, txtPos, ReplaceMode.AppendBefore);
							txtInfoStack.Push(txtInfoEx);

							offSet += _tpsCtrlRapidEditor.SelectedObject.Position.StartRow;
						}
						else
						{
							newText = "\n"+ti.Text;
							newText = newText.Replace("\n", "\n" + indent);
							txtPos = new TextPos(selObjInfo.Position.ModuleInfo,selObjInfo.Position.StartRow + offSet, selObjInfo.Position.StartColumn,
								selObjInfo.Position.EndRow + offSet, selObjInfo.Position.EndColumn);
							TextInfoEx txtInfoEx = new TextInfoEx(newText, txtPos, ReplaceMode.AppendAfter);
							txtInfoStack.Push(txtInfoEx);

							// After an append the returned position points one row past the end of
							// the selected object plus the rows added before it.
							offSet += _tpsCtrlRapidEditor.SelectedObject.Position.EndRow+1;
						}
					}
				}

				// The resulting position uses the original start column of the selection as its
				// column.
				tp = new TextPos(selObjInfo.Position.ModuleInfo, offSet, indentLength, offSet, indentLength);

				// The local stack is reversed into the text info stack so that entries are applied
				// in the order they were built.
				while(txtInfoStack.Count > 0)
					_txtInfoExStack.Push(txtInfoStack.Pop());

				AddTextInTextInfoStack(QueryMode.Nop,true);
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "InsertRapidInstruction", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "InsertRapidKeyword", e);
			}
		}


		/// <summary>
		/// Generate a template for a keyword instruction
		/// </summary>
		/// <param name="keyword">The keyword for the instruction</param>
		/// <param name="textPos">The text position of the template</param>
		/// <returns>A collection holding the template.</returns>
		public TextCollection GenerateKeywordTemplate(String keyword, TextPos textPos) 
		{
			TextCollection result = null;

			try 
			{
				string template;
				TextInfo newInfo;
				
				switch(keyword)
				{
					case "Comment":
						template = "!";
						break;
					case "Label":
						template = "<ID>:";
						break;
					case "CONNECT":
						template = "CONNECT <VAR> WITH <ID>;";
						break;
					case "EXIT":
						template = "EXIT;";
						break;
					case "FOR":
						template = "FOR <ID> FROM <EXP> TO <EXP> DO\n\t<SMT>\nENDFOR";
						break;
					case "GOTO":
						template = "GOTO <ID>;";
						break;
					case "IF":
						template = "IF <EXP> THEN\n\t<SMT>\nENDIF";
						break;
					case "RAISE":
						template = "RAISE;";
						break;
					case "RETRY":
						template = "RETRY;";
						break;
					case "RETURN":
						template = "RETURN;";
						break;
					case "TEST":
						template = "TEST <EXP>\nCASE <EXP>:\n\t<SMT>\nENDTEST";
						break;
					case "TRYNEXT":
						template = "TRYNEXT;";
				  		break;
					case "WHILE":
						template = "WHILE <EXP> DO\n\t<SMT>\nENDWHILE";
						break;
					case ":=":
						template = "<EXP> := <EXP>;";
						break;
					case "Compact IF":
						template = "IF <EXP> <SMT>";
						break;
					default: 
						template  = "<SMT>";
						break;
				}
				
				newInfo = new TextInfo(template,textPos);  
				
				result = new TextCollection();
				result.Add(newInfo);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "GenerateKeywordTemplate", e);
			}
			return result;
		}

		#region Rapid editor commands
		
			/// <summary>
			/// Replaces the text between the specified text positions with the 
			/// specified text
			/// </summary>
			/// <param name="tp">The text position to replace</param>
			/// <param name="text">The new text</param>
			/// <remarks>
			/// Pre: 
			/// Post:
			/// </remarks>
			public void ReplaceText(TextPos tp, string text)
			{
				try 
				{
					// Deleting the last object of a list would leave it empty, so the placeholder
					// <SMT> is written instead to keep the syntax valid. A null text skips this
					// check.
					if((text != null)&&(text.Length == 0))
					{
						// if replace with empty string and the object is the last one,
						// replace with a <SMT> placeholder instead.
						ObjectInfo objInfo = _cServer.Module.GetObject(tp,ObjectDestination.Absolut);
						if (objInfo.Last)
						{
							text = "<SMT>";
						}
					}

					ClearTextInfoExStack();
					_txtInfoExStack.Push(new TextInfoEx(text, tp, ReplaceMode.Revert));
					AddTextInTextInfoStack(QueryMode.Nop, true);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "Replace", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "Replace", e);
				}
			} 

			/// <summary>
			/// After the last operation is stored undo with LAST text info. This is used when
			/// The refresh needs to be forced (with LAST text information) by the client.
			/// </summary>
			internal void ForceLastOperation()
			{
				try 
				{
					AddTextInTextInfoStack(QueryMode.Force, true);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "ForceLastOperation", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "ForceLastOperation", e);
				}
			}

			private ObjectInfo GetSafeObject(TextPos textPos, ObjectDestination objectDestination)
			{
				ObjectInfo oInfo = null;

				try
				{
					oInfo = _cServer.Module.GetObject(textPos,objectDestination);
				}
				catch(GeneralException ge)
				{
					// This result code means no object exists in that direction, e.g. at the first
					// or last statement; null is returned instead of an exception.
					if (ge.HResult == -1073442815)
					{
						// Handle the case when no object is to be found.
						// This could happen when we are positioned on the first/last delaration/statement.
						ExceptionHelp.TraceHandledSystemExceptions(this, "GetSafeObjectInfo", ge);
					}
					else
					{
						ExceptionHelp.ReThrowException(this, "GetSafeObjectInfo", ge);
					}
				}
				catch(Exception e)
				{
					ExceptionHelp.GenerateException(this, "GetSafeObjectInfo", e);
				}
				return oInfo;
			}

			/// <summary>
			/// Deletes a rapid instruction from the RAPID module.
			/// </summary>
			/// <param name="oInfo">The object information about the instruction.</param>
			/// <param name="qMode">The query mode</param>
			/// <remarks>
			/// Pre: 
			/// Post:
			/// </remarks>
			public void DeleteRapidObject(ObjectInfo oInfo, QueryMode qMode)
			{
				try 
				{
					TextPos tp;
					string text = String.Empty;

					// The last statement in a list is replaced by <SMT> rather than removed.
					if (_tpsCtrlRapidEditor.SelectedObject.Last == true)
					{
						// if Last statement. Replace with <SMT> instead of removing to keep
						// the syntax correct.
						text = "<SMT>";
						tp = _tpsCtrlRapidEditor.SelectedObject.Position;
					}
					else
					{
						// Get previous
						ObjectInfo oInfoPrev = GetSafeObject(_tpsCtrlRapidEditor.SelectedObject.Position,ObjectDestination.RelativePrev);

						// Get next
						TextPos tpNext = new TextPos(_tpsCtrlRapidEditor.SelectedObject.Position.ModuleInfo,_tpsCtrlRapidEditor.SelectedObject.Position.EndRow,
													_tpsCtrlRapidEditor.SelectedObject.Position.EndColumn,_tpsCtrlRapidEditor.SelectedObject.Position.EndRow,
														_tpsCtrlRapidEditor.SelectedObject.Position.EndColumn);
						ObjectInfo oInfoNext = GetSafeObject(tpNext,ObjectDestination.RelativeNext);

						//Else, check if previous or next instruction exists on the same row.
						if(((oInfoPrev == null) ||
							(_tpsCtrlRapidEditor.SelectedObject.Position.StartRow != oInfoPrev.Position.StartRow)) &&
							((oInfoNext == null) ||
								(_tpsCtrlRapidEditor.SelectedObject.Position.EndRow != oInfoNext.Position.StartRow)))
						{
							// If not, delete the complete rows, including the line feed
							tp = new TextPos(_tpsCtrlRapidEditor.SelectedObject.Position.ModuleInfo, _tpsCtrlRapidEditor.SelectedObject.Position.StartRow,1,
								_tpsCtrlRapidEditor.SelectedObject.Position.EndRow,-1);
						}
						else
						{
							// Keep line feed and replace just the object
							tp = _tpsCtrlRapidEditor.SelectedObject.Position;
						}
					}

					ClearTextInfoExStack();
					_txtInfoExStack.Push(new TextInfoEx(text,tp,ReplaceMode.Revert));
					AddTextInTextInfoStack(qMode, true);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "Delete", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "Delete", e);
				}
			}

			/// <summary>
			/// Finds and returns a TextPos for the statementlist in the ObjectChildrenBase or TextPos.Empty if not found.
			/// </summary>
			/// <param name="tp">TextPos to match against.</param>
			/// <param name="ocb">ObjectChildrenBase to search in.</param>
			/// <returns>TextPos for match or TextPos.Empty if not found.</returns>
			/// <remarks>
			/// Pre:
			/// Post:
			/// </remarks>
			private TextPos _findExtension(TextPos tp, ObjectChildrenBase ocb)
			{

				TextPos tpSMTExt = TextPos.Empty;
				try 
				{
					if (ocb is ObjectChildrenProcDecl)
					{
						ObjectChildrenProcDecl ocSMT = ocb as ObjectChildrenProcDecl;
						if (tp.IsInExtension(ocSMT.GetStatements(),false))
						{
							tpSMTExt = ocSMT.GetStatements();
						}
						else if (tp.IsInExtension(ocSMT.GetBackwardStatements(),false))
						{
							tpSMTExt = ocSMT.GetBackwardStatements();
						}
						else if (tp.IsInExtension(ocSMT.GetErrorStatements(),false))
						{
							tpSMTExt = ocSMT.GetErrorStatements();
						}
						else if (tp.IsInExtension(ocSMT.GetUndoStatements(),false))
						{
							tpSMTExt = ocSMT.GetUndoStatements();
						}
					}
					else
					{
						ObjectChildren ocSMT = ocb as ObjectChildren;
						if(ocSMT!=null)
						{
							if (tp.IsInExtension(ocSMT.GetStatements(),false))
							{
								tpSMTExt = ocSMT.GetStatements();
							}
							else if (tp.IsInExtension(ocSMT.GetErrorStatements(),false))
							{
								tpSMTExt = ocSMT.GetErrorStatements();
							}
							else if (tp.IsInExtension(ocSMT.GetUndoStatements(),false))
							{
								tpSMTExt = ocSMT.GetUndoStatements();
							}
						}
					}
				}
				catch(GeneralException gex)
				{
					ExceptionHelp.ReThrowException(this, "_findExtension", gex);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "_findExtension", e);
				}

				return tpSMTExt;
			}

			/// <summary>
			/// Deletes a rapid text range from the RAPID Module. 
			/// </summary>
			/// <param name="range">The text range</param>
			/// <param name="qMode">The query mode</param>
			/// <remarks>
			/// Pre: 
			/// Post:
			/// </remarks>
			public void DeleteRapidTextRange(TextPos range, QueryMode qMode)
			{
				try 
				{
					//get the range of the statement list in this procedure or early declarations if there is no procedure
					TextPos tpStatementExtension = _cServer.Module.ProcedureExtension(range);

					ObjectChildrenBase ocb = _cServer.Module.GetObjectChildren(tpStatementExtension);

					// Need to extend the range to the beginning of the line
					TextPos tpNew = new TextPos(range.ModuleInfo, range.StartRow, 1, range.EndRow, range.EndColumn + 1);

					string newText = string.Empty;
					if ((ocb.Type == ObjectType.ProcDecl) || (ocb.Type == ObjectType.StmtList) || (ocb.Type == ObjectType.FuncDecl))
					{
						TextPos tpNewExt = _findExtension(tpNew,ocb);
						
						// Contained means the deleted rows cover the whole statement list, which
						// would leave it empty; an empty list is then filled with a <SMT>
						// placeholder instead.
						bool contained = (tpNew.StartRow <= tpNewExt.StartRow) && (tpNew.EndRow >= tpNewExt.EndRow);

						if (contained == false)
						{
							//get the contructor
							ObjectInfo currentObjectInfo = _cServer.Module.GetObject(new TextPos(range.StartRow, range.StartColumn, range.StartRow, -1),ObjectDestination.Absolut);
							TextPos tpContainingStmtBlock = TextPos.Empty;
							switch(currentObjectInfo.Type)
							{
								case ObjectType.IfStmt:
								{
                                    ObjectChildrenIfStatement ociSmt = (ObjectChildrenIfStatement)_cServer.Module.GetObjectChildren(currentObjectInfo.Position);
									if(tpNew.IsInExtension(ociSmt.GetThenStatement(), false)) 
									{
										tpContainingStmtBlock = ociSmt.GetThenStatement();
									}
									else if(tpNew.IsInExtension(ociSmt.GetElseStatement(), false)) 
									{
										tpContainingStmtBlock = ociSmt.GetElseStatement();
									}
									break;
								}

								case ObjectType.ForStatement:
								{
									ObjectChildrenForStatement ociSmt = (ObjectChildrenForStatement)_cServer.Module.GetObjectChildren(currentObjectInfo.Position);
									tpContainingStmtBlock = ociSmt.GetStatements();
									break;
								}

								case ObjectType.TestStatement:
								{
									ObjectChildrenTestStatement ociSmt = (ObjectChildrenTestStatement)_cServer.Module.GetObjectChildren(currentObjectInfo.Position);
									tpContainingStmtBlock = ociSmt.GetStatements();
									break;
								}

								case ObjectType.WhileStatement:
								case ObjectType.RepeatStatement:
								case ObjectType.TrapDecl:
								{
									ObjectChildren ociSmt = (ObjectChildren)_cServer.Module.GetObjectChildren(currentObjectInfo.Position);
									tpContainingStmtBlock = ociSmt.GetStatements();
									break;
								}
							}
											
							// TextPos.Empty here means the object at the start row has no
							// statement block of its own, so the first containment result is kept.
							if (tpContainingStmtBlock != TextPos.Empty)
							{
								contained = (tpNew.StartRow <= tpContainingStmtBlock.StartRow) && (tpNew.EndRow >= tpContainingStmtBlock.EndRow);
							}
						}

						if(contained)
						{
							// The indent of the copy buffer wins; otherwise the placeholder gets
							// the indent of the first row of the procedure extension plus one tab,
							// or a single tab if that row is empty.
							string newIndent = string.Empty;

							if(_copyPasteManager.CopyPasteObject != null)
								newIndent = _copyPasteManager.CopyPasteObject.Indent;

							if(newIndent == string.Empty)
							{
								string prevText = _cServer.Module.GetText(tpStatementExtension.StartRow,tpStatementExtension.StartRow);
								if(prevText != string.Empty)
									newIndent = prevText.GetIndent() + "\t";
								else
									newIndent = "\t";
							}

							// The trailing line feed replaces the one removed with the widened
							// range, so the row count of the module stays consistent.
							newText = newIndent + "<SMT>" + "\n";
						}
					}
					
					ClearTextInfoExStack();
					_txtInfoExStack.Push(new TextInfoEx(newText, tpNew, ReplaceMode.Revert));
						
					try 
					{
						AddTextInTextInfoStack(qMode, true);
					}
					catch(GeneralException gex)
					{
						// This result code is retried once with QueryMode.Force; any other
						// GeneralException is rethrown with an added message. A second failure is
						// not caught here and goes to the outer handlers.
						if(gex.HResult == -1073442815) // strange response from File system Rapid module alias.
						{
							// try once again
							AddTextInTextInfoStack(QueryMode.Force, true);
						}
						else 
						{
							ExceptionHelp.ReThrowException(this, "DeleteRapidTextRange", gex, " Failed to remove rannge! ");
						}
					}
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "DeleteRapidTextRange", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "DeleteRapidTextRange", e);
				}
			}

			/// <summary>
			/// Inserts a specified text at the specified text position.
			/// </summary>
			/// <param name="tp">The position</param>
			/// <param name="text">The text to insert</param>
			/// <remarks>
			/// Pre: 
			/// Post:
			/// </remarks>
			public void InsertText(TextPos tp, string text)
			{
				try 
				{
					ClearTextInfoExStack();
					_txtInfoExStack.Push(new TextInfoEx(text,tp,ReplaceMode.AppendBefore));
					AddTextInTextInfoStack(QueryMode.Nop,true);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "InsertText", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "InsertText", e);
				}
			}
       

			/// <summary>
			/// Delete the text specified at the text position. If the whole row is removed
			/// and the row is not the last row the whole row including the lineFeed will be removed. 
			/// </summary>
			/// <param name="TextPos">Position of the text</param>
			/// <remarks>
			/// Pre: 
			/// Post:
			/// </remarks>
			public string DeleteText(TextPos TextPos)
			{
				string result = String.Empty;
				
				try 
				{
					ReplaceText(TextPos, String.Empty);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "DeleteText", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "DeleteText", e);
				}
				return result;
			}
        
    
			/// <summary>
			/// Comments the specified rows.
			/// </summary>
			/// <param name="sr">The start row</param>
			/// <param name="er">The end row</param>
			/// <remarks>
			/// Pre: 
			/// Post:
			/// </remarks>
			internal void CommentTextRange(int sr, int er)
			{ 
				try
				{
					string origString = _cServer.Module.GetText(sr,er);

					string[] rowArray = origString.Split('\n');
                  
					StringBuilder newString = new StringBuilder(String.Empty);
					// The last element of the split is skipped because the text from GetText ends
					// with a line feed, leaving an empty final part. Leading spaces and tabs are
					// kept before the "!" so indentation is preserved.
					for(int i = 0; i < rowArray.Length-1 ; i++)
					{
						string indent = string.Empty;
						string textRow = rowArray[i];
						while ((textRow.StartsWith(" ") ||textRow.StartsWith("\t"))&& textRow.Length > 0)
						{
							indent += textRow.Substring(0,1);
							textRow = textRow.Substring(1,textRow.Length-1);
						}

						newString.Append(String.Format("{0}{1}{2}{3}",indent,"!",textRow,"\n"));
					}
                    // With a single row and no line feed the loop adds nothing; the fallback
                    // prefixes "!" to each row and drops the "!" added after a final line feed.
                    if(newString.Length > 0)
						origString = newString.ToString() ;
					else
					{
						origString = origString.Insert(0,"!");
						origString = origString.Replace("\n","\n!");
						if(origString.EndsWith("\n!")) origString = origString.Remove(origString.Length-1);
					}


					ClearTextInfoExStack();
					_txtInfoExStack.Push(new TextInfoEx(origString,new TextPos(sr,1,er,-1),ReplaceMode.Revert));
					AddTextInTextInfoStack(QueryMode.Nop,true);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "CommentRapidObject", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "CommentRapidObject", e);
				}
			}

			/// <summary>
			/// Uncomments the specified rows.
			/// </summary>
			/// <param name="sr">The start row</param>
			/// <param name="er">The end row</param>
			/// <remarks>
			/// Pre: 
			/// Post:
			/// </remarks>
			internal void UnCommentTextRange(int sr, int er)
			{ 
				try
				{
					string origString = _cServer.Module.GetText(sr,er);
                    // Only the "!" that starts each row, after its indent, is removed.
                    origString = System.Text.RegularExpressions.Regex.Replace(origString, "^([ \t]*)!", "$1", System.Text.RegularExpressions.RegexOptions.Multiline);
                 
					ClearTextInfoExStack();
					_txtInfoExStack.Push(new TextInfoEx(origString,new TextPos(sr,1,er,-1), ReplaceMode.Revert));
					AddTextInTextInfoStack(QueryMode.Nop,true);
				}
				catch(GeneralException e)
				{
					ExceptionHelp.ReThrowException(this, "UnCommentRapidObject", e);
				}
				catch(Exception e) 
				{
					ExceptionHelp.GenerateException(this, "UnCommentRapidObject", e);
				}
			}
			#endregion

		#endregion

		#region Copy, Cut and Paste handling
		
		/// <summary>
		/// Cut
		/// </summary>
		/// <param name="oInfo">The object</param>
		/// <param name="qMode">The query mode</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void Cut(ObjectInfo oInfo, QueryMode qMode)
		{
			try 
			{
				// Program change handling is paused before the copy and delete, which then run in
				// that order so the buffer holds the text before it is removed.
				_cServer.SleepProgramChange();
				this.Copy(oInfo);
                this.DeleteRapidObject(oInfo, qMode);
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "Cut", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Cut", e);
			}
		}


		/// <summary>
		/// Performs a cut operation of the text range within the RAPID editor.
		/// </summary>
		/// <param name="range">The range to cut.</param> 
		/// <param name="qMode">The query mode</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void CutTextRange(TextPos range, QueryMode qMode)
		{
			try
			{
                _cServer.SleepProgramChange();
				this.CopyTextRange(_cServer.Module, range);
				this.DeleteRapidTextRange(range, qMode);
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "CutTextRange", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "CutTextRange", e);
			}
		}

		/// <summary>
		/// Determines if Paste is allowed at objectInfo
		/// </summary>
		/// <returns> </returns>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public bool IsPasteAllowed()
		{
			try 
			{
				if(_copyPasteManager.CopyPasteObject == null)
					return false;
				
				if(_tpsCtrlRapidEditor.SelectedObject == null)
					return false;
				
				if(_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.Module)	
					return false;

				return _copyPasteManager.CopyPasteObject.IsPasteAllowed(_cServer, _tpsCtrlRapidEditor.SelectedObject); 
			}
			catch(GeneralException e)
			{
				ExceptionHelp.TraceUnhandledSystemExceptions(this, "IsPasteAllowed", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "IsPasteAllowed", e);
			}
			return false;
		}
		
		/// <summary>
		/// Copies the object specified by ObjectInfo to the copy/paste buffer
		/// </summary>
		/// <param name="oInfo">The to be copied objects object info</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void Copy(ObjectInfo oInfo)
		{
			try 
			{
				if(_copyPasteManager == null)
					CreateCopyPasteManager();

				_copyPasteManager.CopyPasteObject = new CopyPasteStatement();

				((CopyPasteStatement)_copyPasteManager.CopyPasteObject).Text = _cServer.Module.GetText(oInfo.Position);
				// Statement text longer than 20000 characters is rejected with a GeneralException.
				if (((CopyPasteStatement)_copyPasteManager.CopyPasteObject).Text.Length > 20000)
				{
					int hres = -1073445865;
					throw new GeneralException(hres, "Copy", this.GetType().ToString(), "Buffer Overflow");
				}
				((CopyPasteStatement)_copyPasteManager.CopyPasteObject).Indent = _cServer.Module.GetText(oInfo.Position.StartRow, oInfo.Position.StartRow).GetIndent();

				((CopyPasteStatement)_copyPasteManager.CopyPasteObject).ObjectInfo = new ObjectInfo(oInfo.Position, oInfo.Type, 
					oInfo.DataType, oInfo.Index, oInfo.StatementListLenght);
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "Copy", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Copy", e);
			}
		} 

		/// <summary>
		/// Copies the text range supplied to the copy/paste buffer
		/// </summary>
		/// <param name="module">The containing module</param>
		/// <param name="textRange">The TextRange</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void CopyTextRange(Module module, TextPos textRange)
		{
			try
			{
				if(_copyPasteManager == null)
					CreateCopyPasteManager();

				_copyPasteManager.CopyPasteObject = new CopyPasteRange();
				((CopyPasteRange)_copyPasteManager.CopyPasteObject).CopyRange(module, textRange);
			}
			catch(GeneralException e)
			{
				// The buffer is cleared on failure so a partly filled range is never pasted later.
				_copyPasteManager.CopyPasteObject = null;
				ExceptionHelp.ReThrowException(this, "CopyTextRange", e);
			}
			catch(Exception e) 
			{
				_copyPasteManager.CopyPasteObject = null;
				ExceptionHelp.GenerateException(this, "CopyTextRange", e);
			}
		}


		/// <summary>
		/// A general method for Paste handling
		/// </summary>
		/// <param name="queryMode">The query mode</param>
		/// <param name="before">If true the buffer is pasted before the selection</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void Paste(QueryMode queryMode, bool before )
		{
			try 
			{
				_cServer.SleepProgramChange();

				if(_copyPasteManager.CopyPasteObject == null)
					throw new System.NullReferenceException("CopyPasteManager.CopyPasteObject is null, can't paste");

				if (_copyPasteManager.CopyPasteObject is CopyPasteStatement)
					PasteObject((CopyPasteStatement)_copyPasteManager.CopyPasteObject,queryMode, before);
				else if (_copyPasteManager.CopyPasteObject is CopyPasteRange)
					PasteRange((CopyPasteRange)_copyPasteManager.CopyPasteObject, queryMode, before);
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "Paste", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Paste", e);
			}
		}


		/// <summary>
		/// Handles the copy buffer TextRange and pastes it.
		/// </summary>
		/// <param name="cpRange">The CopyPasteRange</param>
		/// <param name="queryMode">The query mode</param>
		/// <param name="before">If true the range is pasted before the selection</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		private void PasteRange(CopyPasteRange cpRange, QueryMode queryMode, bool before)
		{
			try 
			{
				ReplaceMode rMode = ReplaceMode.Revert;
				TextPos tpSelection = _tpsCtrlRapidEditor.SelectedText;
				// restoreFirstCol is used to place the cursor at the same distance from the end of
				// the row after a paste before.
				int restoreFirstCol = tpSelection.EndColumn;
				TextPos tpSelStatementList = this.GetStatementListExtension();
				string revertText = String.Empty;
				TextPos tp = new TextPos();

				// An IF statement or missing selection makes the paste overwrite the selected rows
				// with Revert, and their current text is saved for undo.
				if((_tpsCtrlRapidEditor.SelectedObject != null) && (_tpsCtrlRapidEditor.SelectedObject.Type != ObjectType.IfStatement))
				{
					if (before == true)
					{
						rMode = ReplaceMode.AppendBefore;
													
						string restoreString = _cServer.Module.GetText(tpSelection.StartRow, tpSelection.StartRow);
						restoreFirstCol = restoreString.Length;

						tpSelection = new TextPos(_tpsCtrlRapidEditor.SelectedText.ModuleInfo, _tpsCtrlRapidEditor.SelectedText.StartRow, 1,
							_tpsCtrlRapidEditor.SelectedText.EndRow, _tpsCtrlRapidEditor.SelectedText.EndColumn);
					}
					else
						rMode = ReplaceMode.AppendAfter;
				}
				else
				{
					tpSelection = new TextPos(_tpsCtrlRapidEditor.SelectedText.ModuleInfo, _tpsCtrlRapidEditor.SelectedText.StartRow,1,
						_tpsCtrlRapidEditor.SelectedText.EndRow,_tpsCtrlRapidEditor.SelectedText.EndColumn);

					revertText = _cServer.Module.GetText(new TextPos(tpSelection.StartRow,1,tpSelection.EndRow,-1));
				}

				// Paste range delegated from copy/paste manger class

				cpRange.PasteRange(_cServer.Module, tpSelection, rMode, queryMode);

				// Set up next revert action
				if(rMode != ReplaceMode.Revert)
				{
					if (before == true)
					{
						tp.StartRow=tpSelection.StartRow;
						tp.StartColumn = 1;
						tp.EndRow=tpSelection.StartRow + cpRange.RowsInBuffer - 1;
						tp.EndColumn = -1;

						// Calculate tpSelection destination
						int inputRow = tpSelection.StartRow + cpRange.RowsInBuffer - 1;
						int inputColumn = _cServer.Module.GetText(inputRow,inputRow).Length - restoreFirstCol;
						tpSelection = new TextPos(tpSelection.ModuleInfo, inputRow, inputColumn, inputRow, inputColumn);
					}
					else
					{
						tp.StartRow = tpSelection.StartRow+1;
						tp.StartColumn = 1;
						tp.EndRow=tpSelection.StartRow + cpRange.RowsInBuffer;
						tp.EndColumn = -1;
					}
					// A line feed is appended after the pasted rows to separate them from the
					// following text.
					SetTextRange(tpSelection, "\n", ReplaceMode.AppendAfter, queryMode);
				}
				else
				{
					tp.StartRow=tpSelection.StartRow;
					tp.StartColumn = 1;
					tp.EndRow=tpSelection.StartRow + cpRange.RowsInBuffer - 1;
					tp.EndColumn = -1;
				}
 
				// Push Revert to enable undo.
				_redoStack.Clear();

				_undoStack.Push(new TextInfoEx(revertText, tp, ReplaceMode.Revert));

				_cServer.UpdateModuleRowCount();

				OnTextWritten(new EventArgs());

				if(_tpsCtrlRapidEditor.SelectedObject != null)
				{

					// The number of pasted rows is measured as the growth of the statement list
					// extension since before the paste.
					int deltaInputRow = this.GetStatementListExtension().EndRow - tpSelStatementList.EndRow;

					switch(rMode)
					{
						case ReplaceMode.AppendBefore:
							_tpsCtrlRapidEditor.SelectTextRange(_tpsCtrlRapidEditor.SelectedObject.Position.StartRow, _tpsCtrlRapidEditor.SelectedObject.Position.StartRow+deltaInputRow-1,true,true,true);
							break;
						case ReplaceMode.Revert:
							_tpsCtrlRapidEditor.SelectTextRange(_tpsCtrlRapidEditor.SelectedObject.Position.StartRow, _tpsCtrlRapidEditor.SelectedObject.Position.StartRow+deltaInputRow,true,true,true);      
							break;
						default:
							_tpsCtrlRapidEditor.SelectTextRange(_tpsCtrlRapidEditor.SelectedObject.Position.EndRow + 1, _tpsCtrlRapidEditor.SelectedObject.Position.EndRow + deltaInputRow,true,true,true);      
							break;
					}
				}
				else _tpsCtrlRapidEditor.ClearSelection();
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "PasteRange", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "PasteRange", e);
			}
		}


		/// <summary>
		/// Handles the copy buffer and pastes it.
		/// </summary>
		/// <param name="cpSMT">The CopyPasteStatement</param>
		/// <param name="queryMode">The query mode</param>
		/// <param name="before">If true the statement is pasted before the selection</param>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		private void PasteObject(CopyPasteStatement cpSMT, QueryMode queryMode, bool before)
		{
			try 
			{
				ReplaceMode rMode = ReplaceMode.AppendAfter;

				// Any mode but Force performs the paste; Force repeats the last stored operation,
				// the one the controller asked to confirm.
				if(queryMode != QueryMode.Force)
				{
					if(cpSMT == null)
						throw new System.ArgumentNullException(" cpSMT is null! ");

					if(cpSMT.Text == String.Empty)
						throw new System.ArgumentException("cpSMT.Text == string.Empty");

					string rowIndent = _tpsCtrlRapidEditor.GetRowIndent(_tpsCtrlRapidEditor.SelectedObject.Position.StartRow);
					
					string newText = cpSMT.Text;
					// The copied indent is replaced row by row with the indent of the target row.
					if((cpSMT.Indent != null)&&(cpSMT.Indent.Length > 0))
						newText = this.ReplaceIndent(newText, cpSMT.Indent, rowIndent);


					// If a data decl or procedure decl has been selected, we want to
					// overwrite the decl.
					if( _tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.ModVarDecl ||	// Module variable
						_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.VarDecl ||		// Local or global
						_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.VarInitDecl ||	// Local or global variable
						_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.ProcedureDecl ||	// Routine
						_tpsCtrlRapidEditor.SelectedObject.Type == ObjectType.IfStatement )
							
					{
						rMode = ReplaceMode.Revert;
					}
					else 
						if(before)
						{
							rMode = ReplaceMode.AppendBefore;
							// The pasted text is followed by a line feed and the row indent so the
							// selected object keeps its own row and indent after the insert.
							newText = String.Format("{1}\n{0}",rowIndent, newText); //		append blank row
						}
						else
						{
							rMode = ReplaceMode.AppendAfter;
							newText = String.Format("\n{0}{1}",rowIndent, newText); //append blank row
						}

					ClearTextInfoExStack();
					_txtInfoExStack.Push(new TextInfoEx(newText, _tpsCtrlRapidEditor.SelectedObject.Position, rMode));
					AddTextInTextInfoStack(queryMode, true);
				}
				else
				{
					// do nothing this time, instruction allready in system. Just store new
					// AppendMode locally.
					TextInfoEx txtEx = (TextInfoEx)this.TextInfoExStack.Peek();
					// This path peeks the text info stack and needs the entry left from the
					// previous Nop call.
					rMode = txtEx.ReplaceMode;
					this.ForceLastOperation();
				}


				// Replace selection
				switch(rMode)
				{
					case ReplaceMode.AppendBefore:
						_tpsCtrlRapidEditor.SelectRapidObject(_tpsCtrlRapidEditor.SelectedObject.Position.StartRow, _tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);
						break;
					case ReplaceMode.Revert:
						_tpsCtrlRapidEditor.SelectRapidObject(_tpsCtrlRapidEditor.SelectedObject.Position.StartRow, _tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);      
						break;
					default:
						_tpsCtrlRapidEditor.SelectRapidObject(_tpsCtrlRapidEditor.SelectedObject.Position.EndRow+1, _tpsCtrlRapidEditor.SelectedObject.Position.StartColumn, true);      
						break;
				}

			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "PasteObject", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "PasteObject", e);
			}
		}

		#region Copy/Paste Manager Handling



		/// <summary>
		/// Replaces the indent within the text row by row since a paste can 
		/// be performed on different places. 
		/// </summary>
		/// <param name="text">The text</param>
		/// <param name="orgIndent">The original indent</param>
		/// <param name="newIndent">The new indent</param>
		/// <returns>The new text.</returns>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		private string ReplaceIndent(string text, string orgIndent, string newIndent)
		{
			string result = string.Empty;
			try 
			{
				string[] stmts = text.Split('\n');
				StringBuilder sb = new StringBuilder();

				foreach(string stmt in stmts)
				{
					// Only rows starting with the original indent are re-indented; other rows are
					// kept as they are.
					if(stmt.StartsWith(orgIndent))
					{
						result = stmt.Remove(0, orgIndent.Length);
						sb.Append(newIndent);
					}
					else
						result = stmt;
					
					sb.Append(result);
					
					sb.Append("\n");
					result = string.Empty;
				}
				result = sb.ToString();
				// Every row got a trailing line feed, so all line feeds at the end are trimmed,
				// including any the input text ended with.
				result = result.TrimEnd(("\n").ToCharArray());
			}
			catch(GeneralException e)
			{
				ExceptionHelp.ReThrowException(this, "ReplaceIndent", e);
			}
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "ReplaceIndent", e);
			}
			return result;
		}
		#endregion Copy/Paste methods

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes all resources held by this instance
		/// </summary>
		/// <remarks>
		/// Pre: 
		/// Post:
		/// </remarks>
		public void Dispose()
		{
			try 
			{
				// Dispose can run more than once; the second call finds the manager already null.
				if(_copyPasteManager != null)
					_copyPasteManager.Dispose();

				_copyPasteManager = null;
			} 
			catch(Exception e) 
			{
				ExceptionHelp.GenerateException(this, "Dispose", e);
			}
		}
		#endregion

		#region Private members
		/// <summary>A Pointer to the Rapid editor control</summary>
		private TpsCtrlRapidEditor _tpsCtrlRapidEditor;
		/// <summary>A Pointer to a ControllerServer instance</summary>
		private ControllerServer _cServer;
		/// <summary>For Undo and Redo functionality</summary>
		private Stack _txtInfoExStack;
		/// <summary>Maintain the undo stack and protects against to many undo performed, maximum 3.</summary>
		private FixedSizeStack _undoStack;
		/// <summary>Maintain the redo stack and protects against to many undo performed, maximum 3.</summary>
		private FixedSizeStack _redoStack;
		#endregion
    }
}
#endregion
