// Stand-in for the controller's RAPID text objects: what the module answers about positions, routines and symbols.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>An object of the text: its extent (a reference the callers may shift) and kind.</summary>
	public class ObjectInfo
	{
		public ObjectInfo(TextPos position, ObjectType type, string dataType, int index, int statementListLength)
		{
			Position = position;
			Type = type;
			DataType = dataType;
			Index = index;
			StatementListLenght = statementListLength;
		}

		public TextPos Position;
		public ObjectType Type;
		public string DataType;
		public int Index, StatementListLenght;
		public bool First, Last;
		public ObjectExpType ExpressionType;
	}

	public class ObjectChildrenBase
	{
		public ObjectChildrenBase(ObjectType type) { Type = type; }
		public ObjectType Type { get; private set; }
	}

	/// <summary>The parts of a block: its name, expression and statement lists.</summary>
	public class ObjectChildren : ObjectChildrenBase
	{
		internal TextPos Name = TextPos.Empty, Expression = TextPos.Empty, Statements = TextPos.Empty, Error = TextPos.Empty, Undo = TextPos.Empty, Backward = TextPos.Empty;
		public ObjectChildren(ObjectType type) : base(type) { }
		public TextPos GetName() { return Name; }
		public TextPos GetExpression() { return Expression; }
		public TextPos GetStatements() { return Statements; }
		public TextPos GetErrorStatements() { return Error; }
		public TextPos GetUndoStatements() { return Undo; }
		public TextPos GetBackwardStatements() { return Backward; }
	}

	public class ObjectChildrenProcDecl : ObjectChildren
	{
		public ObjectChildrenProcDecl(ObjectType type) : base(type) { }
	}

	public class ObjectChildrenIfStatement : ObjectChildren
	{
		internal TextPos Else = TextPos.Empty;
		public ObjectChildrenIfStatement() : base(ObjectType.If) { }
		public TextPos GetThenStatement() { return Statements; }
		public TextPos GetElseStatement() { return Else; }
	}

	public class ObjectChildrenForStatement : ObjectChildren
	{
		public ObjectChildrenForStatement() : base(ObjectType.For) { }
	}

	public class ObjectChildrenTestStatement : ObjectChildren
	{
		public ObjectChildrenTestStatement() : base(ObjectType.Test) { }
	}

	/// <summary>A routine of a module, read from its text.</summary>
	public class Routine : IDisposable
	{
		public Routine(RoutineInfo info, Module module)
		{
			RoutineInfo = info;
			RNode r = module.Routine(info.Name);
			if (r == null)
				throw Module.NotFound("Routine");
			Name = r.Name;
			TextPos = module.Pos(r);
			Properties = new SymbolData { DataType = r.DataType, SymbolType = module.SymbolOf(r).Type, ParameterNumber = r.Args.Count, Required = true };
		}

		public string Name { get; private set; }
		public RoutineInfo RoutineInfo { get; private set; }
		public TextPos TextPos { get; private set; }
		public SymbolData Properties { get; private set; }
		public void Dispose() { }
	}

	/// <summary>The properties of a symbol: its data type and, for a parameter, its number.</summary>
	public class SymbolData
	{
		public string DataType = "";
		public SymbolType SymbolType;
		public int ParameterNumber;
		public bool Required;
	}

	public class ArgumentInfo
	{
		public int ArgumentNumber;
		public TextPos Position;
	}

	/// <summary>One error found by Task.Build.</summary>
	public class BuildError
	{
		public string Module, Text;
		public int Line, Column;
	}

	/// <summary>A text with the place it goes to.</summary>
	public class TextInfo
	{
		public TextInfo(string text, TextPos position)
		{
			Text = text;
			Position = position;
		}

		public string Text;
		public TextPos Position;
	}

	public class TextCollection : ArrayList { }

	public class TargetInfo
	{
		public string Name;
		public TextPos TextRange;
	}

	public class TargetCollection : List<TargetInfo> { }

	public class RobObjectInfo
	{
		public string Name;
	}

	/// <summary>A symbol found by a search: name, URL, kind and properties (routines: Prop2/Prop3 = parameters; modules: Prop2..Prop4 = NOSTEPIN, NOVIEW, VIEWONLY).</summary>
	public class RobSymbolDynamic
	{
		public string Name, Url;
		public RobSymbolType Type;
		public LoadState Prop1;
		public int Prop2, Prop3, Prop4, Dimension;
		public ModuleStates Prop9;

		public static int GetDimension(RobSymbolDynamic symbol)
		{
			return symbol == null ? 0 : symbol.Dimension;
		}
	}

	/// <summary>What a symbol search looks for.</summary>
	public struct SearchPropertiesLimited
	{
		public SymbolType Types;
		public SymbolSearchMethod Method;
		public bool LocalVisibility, AliasEqualToBase, OnlyUsed;

		public static void ResetSearchProperties(out SearchPropertiesLimited search)
		{
			search = new SearchPropertiesLimited { LocalVisibility = true, Method = SymbolSearchMethod.Literal };
		}
	}

	/// <summary>An argument of an instruction as the picklist generates it.</summary>
	public class RapidRulesArgument
	{
		public string ArgumentName = "", ArgumentSymbolName = "", DataType = "", DataValue = "";
		public bool Required;
	}
}
