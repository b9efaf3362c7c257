// Stand-in for the controller's RAPID text interface: the enums of its objects, searches, edits and return codes.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>The kind of a RAPID text object; names that mean one thing share a value. IfStatement is none of the parser's: the editor overwrites an object of that type on insert and paste, which a whole IF is not to be.</summary>
	public enum ObjectType
	{
		None, Unknown, Module, Program, Routine, RoutineHeading, Comment, Keyword, Symbol, Identifier, Dot, Alias, AliasRef,
		ProcDecl, ProcedureDecl = ProcDecl, ProcedureDeclaration = ProcDecl, FuncDecl, FuncImplementation, TrapDecl,
		ProtoTypeDeclaration, StmtList, StatementList = StmtList, Statement, Smt, MultiLine,
		Instruction, ProcedureRef = Instruction, InstructionMoveType = Instruction, WobjStat = Instruction, AltMoveType, ProcedureCall, CallStatement = ProcedureCall, RoutineCall,
		Assignment, If, IfStmt = If, CompactIf, ElseIf, Else, For, ForStatement = For, ForExpression,
		While, WhileStatement = While, RepeatStatement, Test, TestStatement = Test, TestLst, Case, CasePart, TestCase, Default,
		Return, RetValue, Raise, Retry, Exit, Stop, Goto, LabelDecl, LabelRef, Set, Entry, Forward,
		ErrorHandler, BackwardHandler, UndoFunc, TRAPCatcher, TRAPName, ConnectConnection, ConnectVariable,
		Declaration, DataDeclaration, VariableDeclaration, VarDecl = VariableDeclaration, VariableDecl = VariableDeclaration,
		ModVarDecl, VarInitDecl, PersistentDecl, PersistentRef, Const, Constant, ConstantTooldata, ExmoInstConstant, ExprConstant,
		IdentifierDeclaration, IdentifierTypeFile, IdentifierTypeParameter, TypeName, TypeAttribute, DeclareDataType, TaskDeclaration, TaskName,
		RecordDecl, RecordDeclaration = RecordDecl, RecordComponentDeclaration, RecordComp, RecordComponent = RecordComp, RecordRef, RecordData,
		Data, ModuleData, RoutineData, VariableData, VariableRef, ArrayData, ArrDim, ArrElem, ArrLen, WordData, PositionData, OrientationData,
		RobotTargetData, SignalName, StringExpression, StructureOrColumnOrDimPart, Enumeration,
		Argument, Arg = Argument, InstructionArgument, OptionalParams, Parameter, ParameterName, ParameterValue, RoutineParam,
		Expr, ValueExpr, PartialExpr, InternalBinaryExpr, WholeBinaryExpr, UnaryExpr, Operand, Terms, Literal, FunctionCall, FuncName,
		Aggregate, AggregateName, FieldInfo, FieldName, ElementInfo, Access, IfStatement
	}

	/// <summary>Which object GetObject looks for around a position.</summary>
	public enum ObjectDestination { Absolut, Deepest, RelativeNext, RelativePrev, PreferArgument, PreferBlock, PreferExplicitDecl, CallToRoutine, DestinationOnDeclaration, ObjEditor, ParamValue, Target, Type, Value, WobjName }

	/// <summary>The kind of an expression.</summary>
	public enum ObjectExpType { None, Aggregate, FunctionCall, Robtarget, TextValue }

	/// <summary>How SetText places its text.</summary>
	public enum ReplaceMode { Revert, Replace, Insert, Text, AtPosition, NoReplaceExtraLines, AppendAfter, beforePosition = AppendAfter, InsertAfter = AppendAfter, AppendBefore, addInstruction = AppendBefore, Previous = AppendBefore }

	/// <summary>How the controller asks before an edit.</summary>
	[Flags]
	public enum QueryMode { NormalQuery = 0, Nop = 256, Prompt = 1, Force = 2, Silent = 4, OnlyHeader = 8, QueryRoutineChanged = 16, NoQueryRoutineChanged = 32 | Force, asyncMethod = 64, syncUserMethod = 128 }

	/// <summary>The lists of objects whose extent GetObjectListExt gives.</summary>
	public enum RobObjectListType { All, AccessInfoStart, RaccessInfoStart, DataDecl, Decl, FirstSmt, LanguageStart, ProgDef, RoutineErrorHandler, RoutineTextPos, Statement }

	/// <summary>Symbol kinds of a search; a VAR data is Variable (the view offers no View Value for a ConstantVariable).</summary>
	[Flags]
	public enum SymbolType
	{
		None = 0, Const = 1, ConstantVariable = 2, Persistent = 4, Procedure = 8, Procedures = Procedure, Functions = 16, Traps = 32,
		Modules = 64, Typedata = 128, ImplicitHeader = 256, RDTwoDimensionalArray = 512, Variable = 1024
	}

	/// <summary>How a symbol search matches the name.</summary>
	public enum SymbolSearchMethod { All, Literal, Exact, CompleteSymbol, Delimited, BaseLocal, OnlyLocal, OrderByLocal, GlobalForChecking }

	public enum ValidIdentifierResult { OK, ValidIdentifier = OK, Empty, TooLong, InvalidCharacters }

	public enum BuildStatusType { Successful, Failed }

	/// <summary>The controller's return codes, as the HResult of its GeneralExceptions.</summary>
	[Flags]
	public enum ReturnCodeRobAPI
	{
		IllegalErrorHanding = 0x1000, LohError = 0x2000,
		NoProgram = unchecked((int)0xC0049007), NoProgramPointer = NoProgram, PP_INVALID_USE = NoProgram,
		ForceNeedsConfirmation = unchecked((int)0xC0048501), ForceWarningExists = unchecked((int)0xC0048502), ForceIllegalSourcePos = unchecked((int)0xC0048503),
		DataLossPP = unchecked((int)0xC0048504), SyntaxWarning = unchecked((int)0xC0048506), ClipBoardOverflow = unchecked((int)0xC0048507),
		InvalidArgument = unchecked((int)0xC0048508), BOFEdit = unchecked((int)0xC004850A), StkOverflowInInternalCalc = unchecked((int)0xC004850B),
		NotModuleObjectInfo = unchecked((int)0xC004850C), RegionOutsideModule = unchecked((int)0xC004850D), BUSY_DATA = unchecked((int)0xC004850E),
		NO_ACC_TO_VAR = unchecked((int)0xC004850F), MastershipRejected = unchecked((int)0xC004FFFE), TBasicSemanticError = unchecked((int)0xC004900E),
		TBasicParsingError = unchecked((int)0xC004900D), TPUSameFileName = unchecked((int)0xC0048512), CantOpenPlatformFile = unchecked((int)0xC0048513),
		CantOpenControlFile = unchecked((int)0xC0048514), WorkFileMissing = unchecked((int)0xC0048515), TBasicMLMemFull = unchecked((int)0xC0048516),
		EventRoutineExist = unchecked((int)0xC0048517), ErrorIncorrectRank = unchecked((int)0xC0048518), ProcedureCallError = unchecked((int)0xC0048519),
		UnexpectedError = unchecked((int)0xC004851A)
	}
}
