using System.Reflection;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Encapsulates information about a text list object which is supported
	/// for copy paste e.g. IdentifierDecl.VariableDecl and so on.
	/// </summary>
	///<remarks> None</remarks>
	internal class CopyPasteRange : CopyPasteObject
	{
		#region Member variables
		/// <summary>
		/// record the copy ID
		/// </summary>
		private object _myCopyID;

		/// <summary>
		/// record the number of rows in buffer for paste processing
		/// </summary>
		private int _rowsInBuffer = -1;

		/// <summary>
		/// Constant value for setting the copy id
		/// </summary>
		private const string COPY_ID = "RAPID Copy";

		/// <summary>
		/// Error code of a paste where the symbol data does not match
		/// </summary>
		private const int SYMBOL_DATA_MISMATCH = -1073442815;

		/// <summary>
		/// Error code of a paste where the routine call does not match
		/// </summary>
		private const int ROUTINE_CALL_MISMATCH = -1073442805;
		#endregion

		#region Constructors
		/// <summary>
		/// No argument constructor.
		/// </summary>
		///<remarks>None</remarks>
		public CopyPasteRange()
		{}
		#endregion

		#region public properties
		/// <summary>
		/// Retrieves the number of rows in the copy/paste buffer
		/// </summary>
		///<remarks> None</remarks>
		public int RowsInBuffer
		{
			// This is -1 until a copy succeeds, and again after any reset on failure.
			get { return _rowsInBuffer; }
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Performs the copy operation
		/// </summary>
		/// <param name="module">Reference to the module</param>
		/// <param name="range">Range to be copied</param>
		///<remarks> None</remarks>
		public void CopyRange(Dcl.Rapid.Module module, Dcl.Rapid.TextPos range)
		{
			try
			{
				// The returned id is kept so IsPasteAllowed can tell whether the shared buffer
				// still holds this copy.
				_myCopyID = CopyPasteManager.Copy(module, range, COPY_ID);
				// The row range is inclusive. For example, rows 4 to 6 give 3.
				_rowsInBuffer = range.EndRow - range.StartRow + 1;
				// Only the first copied row is used to take the indent.
				Indent = StringOperations.GetIndent(module.GetText(range.StartRow, range.StartRow));
			}
			catch (DRAVEVIO.Robotics.GeneralException e)
			{
				// A failed copy drops both the id and the row count, so no stale range can be
				// pasted.
				ResetOnFailure();
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
			catch(System.Exception e)
			{
				ResetOnFailure();
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
		}

		/// <summary>
		/// Performs the pase operation.
		/// </summary>
		/// <param name="module">Reference to the module</param>
		/// <param name="pastePos">Position to perform the paste at</param>
		/// <param name="replMode">replace mode</param>
		/// <param name="queryMode">query mode</param>
		///<remarks> None</remarks>
		public void PasteRange(Dcl.Rapid.Module module,
			Dcl.Rapid.TextPos pastePos, Dcl.Rapid.ReplaceMode replMode,
			Dcl.Rapid.QueryMode queryMode)
		{
			try
			{
				CopyPasteManager.Paste(module, pastePos, replMode, queryMode,
					_myCopyID);
			}
			catch (DRAVEVIO.Robotics.GeneralException e)
			{
				// A mismatch of symbol data or of a routine call keeps the copy, so the paste can
				// be tried again. Any other failure discards it. The exception is rethrown either
				// way.
				if(e.HResult != SYMBOL_DATA_MISMATCH &&
					e.HResult != ROUTINE_CALL_MISMATCH)
				{
					ResetOnFailure();
				}
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
			catch(System.Exception e)
			{
				ResetOnFailure();
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
		}

		/// <summary>
		/// Resets the member variables in case of failure in method.
		/// </summary>
		/// <remarks>None</remarks>
		private void ResetOnFailure()
		{
			_rowsInBuffer = -1;
			_myCopyID = null;
		}

		/// <summary>
		/// Verifies whether paste operation is allowed or not
		/// </summary>
		/// <param name="cServer">Reference to CS instance</param>
		/// <param name="selectedObject">Selected object info</param>
		/// <returns>Boolean value to indicate whether paste is allowed</returns>
		///<remarks> None</remarks>
		public override bool IsPasteAllowed(ControllerServer cServer,
			DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo selectedObject)
		{
			try
			{
				#region validate params
				if (cServer == null)
				{
					throw new System.ArgumentNullException(
						" cServer cannot be null! ");
				}

				if (selectedObject == null)
				{
					throw new System.ArgumentNullException(
						" selectedObject cannot be null! ");
				}
				#endregion

				//check if the buffer still contains the copied info
				if(_myCopyID != null)
				{
					// Another copy into the shared buffer can replace ours, and then this range
					// can no longer be pasted.
					if(!CopyPasteManager.IsMyCopyInTheBuffer(_myCopyID))
						return false;
				}
				else
					return false;

				// The result is not used, but a failure here still goes to the catch that resets
				// the copy.
				cServer.Module.GetObject(selectedObject.Position,
					ObjectDestination.Type);

				DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo selObjInfoValue;
				try
				{
					selObjInfoValue = cServer.Module.GetObject(
						selectedObject.Position, ObjectDestination.Value);
				}
				catch (DRAVEVIO.Robotics.GeneralException)
				{
					selObjInfoValue = new DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo(
						new TextPos(),ObjectType.None,string.Empty,0,0);
				}

				// A range can only go onto a name-like spot, or onto a string expression whose
				// value is itself a string expression.
				if( selectedObject.Type == ObjectType.VariableRef ||
					selectedObject.Type == ObjectType.ProcedureRef ||
					selectedObject.Type == ObjectType.PersistentRef ||
					selectedObject.Type == ObjectType.RecordRef ||
					selectedObject.Type == ObjectType.RoutineData ||
					selectedObject.Type == ObjectType.RoutineParam ||
					selectedObject.Type == ObjectType.Identifier ||
					selectedObject.Type == ObjectType.AliasRef ||
					selectedObject.Type == ObjectType.LabelRef ||
					selectedObject.Type == ObjectType.ProcedureDecl ||
					selectedObject.Type == ObjectType.VariableDecl ||
					selectedObject.Type == ObjectType.PersistentDecl ||
					selectedObject.Type == ObjectType.LabelDecl ||
					selectedObject.Type == ObjectType.RecordDecl ||
					selectedObject.Type == ObjectType.FieldName ||
					selectedObject.Type == ObjectType.TaskName ||
					selectedObject.Type == ObjectType.ParameterName ||
					selectedObject.Type == ObjectType.IdentifierTypeFile ||
					selectedObject.Type == ObjectType.IdentifierTypeParameter ||
					(selectedObject.Type == ObjectType.StringExpression &&
					selObjInfoValue.Type == ObjectType.StringExpression))
				{
					return true;
				}
			}
			catch (DRAVEVIO.Robotics.GeneralException e)
			{
				// Any error while checking also discards the copied range.
				ResetOnFailure();
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
			catch (System.Exception e)
			{
				ResetOnFailure();
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
			return false;
		}

		#endregion public methods
	}
}
