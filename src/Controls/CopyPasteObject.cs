/*
 * Decides whether a copied statement fragment may be pasted over the object currently selected in
 * a RAPID module. The base class refuses every paste, while the statement subclass holds the
 * copied text, object info and symbol and compares them with the selection. It looks up the type
 * and value objects at the selected position through the controller server's module, then matches
 * object kinds: type-name targets accept only file-typed identifiers, expression-like targets
 * accept expression-like copies of a compatible data type, and identifier-like targets accept
 * identifier-like copies. Caught errors go to the shared exception helper, and false is returned
 * otherwise.
 */
using System.Reflection;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	/// <summary>
	/// Base class for objects supported for copy paste
	/// </summary>
	///<remarks> None</remarks>
	internal class CopyPasteObject
	{
		#region Constructors
		/// <summary>
		/// No argument constructor.
		/// </summary>
		///<remarks>None</remarks>
		public  CopyPasteObject()
		{}
		#endregion

		#region Member Variables
		/// <summary>
		/// Leading whitespace of the copied text; the range subclass fills it from the first copied
		/// row.
		/// </summary>
		public string Indent = string.Empty;
		#endregion

		#region public methods
		/// <summary>
		/// Checks whether paste operation is allowed or not
		/// </summary>
		/// <param name="cServer">Reference to CS instance</param>
		/// <param name="selectedObject">Selected object info</param>
		/// <returns>Boolean value to indicate whether paste is allowed</returns>
		///<remarks> None</remarks>
		public virtual bool IsPasteAllowed(ControllerServer cServer, DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo selectedObject)
		{
			// Returning false means a subclass must override this method for any paste to be
			// offered.
			return false; //base class implementation
		}
		#endregion
	}

	/// <summary>
	/// Encapsulates information about a statement
	/// </summary>
	///<remarks> None</remarks>
	internal class CopyPasteStatement : CopyPasteObject
	{
		#region constructors

		/// <summary>
		/// No argument constructor
		/// </summary>
		///<remarks> None</remarks>
		public CopyPasteStatement()
		{}
		#endregion

		#region member variables
		public RobSymbolDynamic RobSymbol;
		/// <summary>
		/// Kind and data type of the copied object; it must be set before the kind checks run, or
		/// the resulting NullReferenceException is routed to the generic catch below.
		/// </summary>
		public DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo ObjectInfo;
		public string Text = string.Empty;
		#endregion

		#region public methods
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

				// An empty text means nothing was copied, so no target can accept it.
				if(Text == string.Empty)
				{
					return false;
				}

				// A failure here reaches the outer catch, unlike the value lookup below, which
				// tolerates it.
				DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo selObjInfoType =
					cServer.Module.GetObject(selectedObject.Position,
					ObjectDestination.Type);

				DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo selObjInfoValue;
				// Some selections have no value object, so a lookup failure here is expected
				// rather than fatal.
				try
				{
					selObjInfoValue = cServer.Module.GetObject(
						selectedObject.Position, ObjectDestination.Value);
				}
				catch (DRAVEVIO.Robotics.GeneralException)
				{
					// The placeholder has type None, so the StringExpression tests below treat
					// such a selection as not holding a string value.
					selObjInfoValue = new DRAVEVIO.Robotics.Dcl.Rapid.ObjectInfo(
						new TextPos(),ObjectType.None,string.Empty,0,0);
				}

				// The type-name case is tested first, so it decides the result even when the
				// selection's own kind also appears in a later list.
				if (selObjInfoType.Type == ObjectType.TypeName)
				{
					// Only a file-typed identifier may replace a type name.
					return (ObjectInfo.Type == ObjectType.IdentifierTypeFile);
				}
				else if( selectedObject.Type == ObjectType.Access ||
					selectedObject.Type == ObjectType.ParameterValue ||
					selectedObject.Type == ObjectType.Assignment ||
					selectedObject.Type == ObjectType.FunctionCall ||
					selectedObject.Type == ObjectType.Access ||
					(selectedObject.Type == ObjectType.StringExpression &&
					selObjInfoValue.Type != ObjectType.StringExpression))
				{
					//if the dataType are EQUAL then paste is allowed
					//check if dataType is "" then paste is always allowed
					if(selectedObject.DataType != ObjectInfo.DataType &&
						selectedObject.DataType != string.Empty && ObjectInfo.DataType != string.Empty)
						return false;

					// This point is reached only when the data types match or either one is empty;
					// for example, a num selection and a string copy return false above, while a
					// copy with an empty data type passes on to this kind check.
					return(((ObjectInfo.Type == ObjectType.Access ||
						ObjectInfo.Type == ObjectType.ParameterValue ||
						ObjectInfo.Type == ObjectType.Assignment  ||
						ObjectInfo.Type == ObjectType.FunctionCall||
						ObjectInfo.Type == ObjectType.Access)));
				}
				else if(selectedObject.Type == ObjectType.VariableRef ||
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
					// Identifier-like selections, including string expressions whose value is
					// itself a string expression, accept only identifier-like copies, so an
					// expression copy is refused here.
					return(ObjectInfo.Type == ObjectType.VariableRef  ||
						ObjectInfo.Type == ObjectType.PersistentRef ||
						ObjectInfo.Type == ObjectType.ProcedureRef ||
						ObjectInfo.Type == ObjectType.RecordRef ||
						ObjectInfo.Type == ObjectType.RoutineData ||
						ObjectInfo.Type == ObjectType.RoutineParam ||
						ObjectInfo.Type == ObjectType.Identifier ||
						ObjectInfo.Type == ObjectType.AliasRef ||
						ObjectInfo.Type == ObjectType.ProcedureDecl ||
						ObjectInfo.Type == ObjectType.VariableDecl ||
						ObjectInfo.Type == ObjectType.PersistentDecl ||
						ObjectInfo.Type == ObjectType.LabelDecl ||
						ObjectInfo.Type == ObjectType.LabelRef ||
						ObjectInfo.Type == ObjectType.FieldName ||
						ObjectInfo.Type == ObjectType.TaskName ||
						ObjectInfo.Type == ObjectType.ParameterName ||
						ObjectInfo.Type == ObjectType.RecordDecl ||
						ObjectInfo.Type == ObjectType.IdentifierTypeFile ||
						ObjectInfo.Type == ObjectType.IdentifierTypeParameter);
				}
			}
			catch(DRAVEVIO.Robotics.GeneralException e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.ReThrowException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
			catch(System.Exception e)
			{
				DRAVEVIO.Robotics.Dcl.ExceptionHelp.GenerateException(this,
					MethodInfo.GetCurrentMethod().Name, e);
			}
			// This is reached when the selection's kind matches none of the lists, or when the
			// exception helper returns without throwing.
			return false;
		}

		#endregion //public methods
	}
}
