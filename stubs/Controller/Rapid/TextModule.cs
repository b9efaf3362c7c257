// Stand-in for the controller's RAPID module interface: reads, edits and answers questions on a module's text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	/// <summary>One module of a task: its text in the controller's memory.</summary>
	public class Module : IDisposable
	{
		internal const int BadPosition = unchecked((int)0xC0049001), NotStatements = unchecked((int)0xC0048409), NoErrorHandler = unchecked((int)0xC0048405);
		internal readonly ModuleText M;

		public Module(ModuleInfo info)
		{
			Info = info;
			M = Find(info.Url);
			if (M == null)
				throw new GeneralException(BadPosition, "Module", "Module", "No module " + info.Url);
		}

		/// <summary>The module text a URL ".../RAPID/task/module[/...]" names, or null.</summary>
		internal static ModuleText Find(string url)
		{
			string[] parts = (url ?? "").Split('/');
			int i = Array.IndexOf(parts, "RAPID");
			TaskState t = i >= 0 && i + 1 < parts.Length ? ControllerStore.FindTask(parts[i + 1]) : null;
			return t != null && i + 2 < parts.Length ? t.FindModule(parts[i + 2]) : null;
		}

		public static bool Exists(Rapid rapid, Module module)
		{
			return module != null && module.M.Task.Modules.Contains(module.M);
		}

		public ModuleInfo Info { get; private set; }
		public string Name { get { return M.Name; } }
		/// <summary>The module's file name (no folder).</summary>
		public string FileName { get { return M.FileName != null ? System.IO.Path.GetFileName(M.FileName) : M.Name + (M.IsSystem ? ".sys" : ".mod"); } }
		public int ChangeCount { get { return M.ChangeCount; } }
		public string Text { get { return string.Join("\n", M.Rows); } }
		public int RowCount { get { return M.Rows.Count; } }
		internal RModule Parse { get { return RapidParser.Parse(M); } }
		internal string Url { get { return DclBase.ControllerUrl + "/RAPID/" + M.Task.Name + "/" + M.Name; } }

		public ModuleType Type { get { return M.IsSystem || Parse.Attributes.Contains("SYSMODULE") ? ModuleType.SystemModule : ModuleType.ProgramModule; } }

		public ModuleAttributes Attributes { get { return new ModuleAttributes(M); } }

		public RoutineInfo[] Routines
		{
			get { return Parse.Routines.Select(r => RoutineInfo.CreateFromUrl(Url + "/" + r.Name)).ToArray(); }
		}

		public bool SyncPersStatus { get; private set; }

		public bool SyncPers()
		{
			SyncPersStatus = true;
			return true;
		}

		public void Dispose() { }

		#region text
		public string GetText(int startRow, int endRow)
		{
			return GetText(new TextPos(startRow, 1, endRow, -1));
		}

		public string GetText(TextPos tp)
		{
			int sr = Math.Max(tp.StartRow, 1), er = tp.EndRow < 0 || tp.EndRow > RowCount ? RowCount : tp.EndRow;
			if (sr > er)
				return string.Empty;
			int start = Offset(sr, Math.Min(Math.Max(tp.StartColumn, 1) - 1, M.Rows[sr - 1].Length));
			int end = Offset(er, tp.EndColumn < 0 ? M.Rows[er - 1].Length : Math.Min(tp.EndColumn, M.Rows[er - 1].Length));
			// end column -1: the whole end row with its line end, as the module's text (file) holds it
			return (end > start ? Text.Substring(start, end - start) : string.Empty) + (tp.EndColumn < 0 ? "\n" : string.Empty);
		}

		/// <summary>The character offset in the module's text of (row, col), col 0 = before the row.</summary>
		int Offset(int row, int col)
		{
			int off = 0;
			for (int r = 0; r < row - 1 && r < RowCount; r++)
				off += M.Rows[r].Length + 1;
			return off + Math.Max(0, col);
		}

		public void SetText(TextInfo ti, ReplaceMode mode, QueryMode query)
		{
			SetText(ti.Position, ti.Text, mode, query);
		}

		public void SetText(TextPos tp, string text, ReplaceMode mode, QueryMode query = QueryMode.NormalQuery)
		{
			text = (text ?? "").Replace("\r\n", "\n");
			string all = Text;
			int sr = Math.Max(tp.StartRow, 1), er = tp.EndRow < 0 ? RowCount : tp.EndRow;
			int rowEnd = Offset(er, 0) + (er <= RowCount ? M.Rows[er - 1].Length : 0);
			int start, end;
			if (mode == ReplaceMode.AppendAfter)
				start = end = tp.EndColumn < 0 ? rowEnd : Math.Min(Offset(er, tp.EndColumn), rowEnd);
			else if (mode == ReplaceMode.AppendBefore)
				start = end = Offset(sr, Math.Max(tp.StartColumn, 1) - 1);
			else
			{
				start = Offset(sr, Math.Max(tp.StartColumn, 1) - 1);
				end = tp.EndColumn < 0 ? rowEnd : Offset(er, tp.EndColumn);
				// to the end column -1 with a text ending in a line end (or none, from column 1): the rows' line ends go too
				if (tp.EndColumn < 0 && (text.EndsWith("\n") || text.Length == 0 && tp.StartColumn <= 1))
				{
					if (end < all.Length) end++; else if (text.Length > 0) text = text.Remove(text.Length - 1); else if (start > 0) start--;
				}
			}
			start = Math.Min(start, all.Length);
			end = Math.Max(start, Math.Min(end, all.Length));
			string now = all.Substring(0, start) + text + all.Substring(end);
			var rows = now.Split('\n').ToList();
			if ((query & QueryMode.Force) == 0 && Parse.StructureErrors == 0 && RapidParser.Parse(rows).StructureErrors > 0)
				throw new GeneralException((int)ReturnCodeRobAPI.ForceNeedsConfirmation, "SetText", "Module", "The edit breaks the program's structure");
			M.Rows.Clear();
			M.Rows.AddRange(rows);
			M.Name = Parse.Root.Name ?? M.Name; // the MODULE header names the module and gives its type
			M.IsSystem = Parse.Attributes.Contains("SYSMODULE");
			ControllerStore.ModuleTextChanged(M);
		}

		public TextPos SearchText(TextPos from, string text)
		{
			for (int r = Math.Max(from.StartRow, 1); r <= RowCount && (from.EndRow < 0 || r <= from.EndRow); r++)
			{
				int c = M.Rows[r - 1].IndexOf(text, r == from.StartRow ? Math.Min(Math.Max(from.StartColumn - 1, 0), M.Rows[r - 1].Length) : 0, StringComparison.OrdinalIgnoreCase);
				if (c >= 0)
					return Pos(r, c + 1, r, c + text.Length);
			}
			throw new GeneralException(BadPosition, "SearchText", "Module", text + " not found");
		}
		#endregion

		#region objects
		internal TextPos Pos(int sr, int sc, int er, int ec)
		{
			return new TextPos(Info, sr, sc, er, ec);
		}

		internal TextPos Pos(RNode n)
		{
			return n == null ? TextPos.Empty : Pos(n.SR, n.SC, n.ER, n.EC);
		}

		internal static GeneralException NotFound(string method)
		{
			return new GeneralException(BadPosition, method, "Module", "No object at the position");
		}

		/// <summary>The chain of nodes from the root down to the deepest one containing (row, col).</summary>
		internal List<RNode> Path(int row, int col)
		{
			var path = new List<RNode> { Parse.Root };
			for (RNode n = Parse.Root, next; (next = n.Children().FirstOrDefault(c => c.Contains(row, col))) != null; n = next)
				path.Add(next);
			return path;
		}

		/// <summary>The statement, declaration or routine at the position (not its parts), or null.</summary>
		internal RNode StatementAt(int row, int col)
		{
			RNode found = null;
			foreach (RNode n in Path(row, col))
				if (IsStatement(n) || n.IsDecl || n.IsRoutine || n.Type == ObjectType.Comment)
					found = n;
			return found;
		}

		static bool IsStatement(RNode n)
		{
			return n.Parent != null && (n.Parent.Body.Contains(n)) && n.Type != ObjectType.Comment && !n.IsDecl && !n.IsRoutine;
		}

		/// <summary>The first node starting at or after (row, col) when none contains it.</summary>
		RNode At(TextPos tp)
		{
			int c = Math.Max(tp.StartColumn, 1);
			List<RNode> path = Path(tp.StartRow, c);
			if (path.Count > 1)
				return null;
			return All(Parse.Root).FirstOrDefault(n => n.SR > tp.StartRow || n.SR == tp.StartRow && n.SC >= c);
		}

		internal static IEnumerable<RNode> All(RNode n)
		{
			foreach (RNode c in n.Children())
			{
				yield return c;
				foreach (RNode d in All(c))
					yield return d;
			}
		}

		internal RNode Routine(string name)
		{
			return Parse.Routines.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The type of data a name has: its declaration in the routine, module or task, or "".</summary>
		internal string TypeOf(string name, RNode where)
		{
			RNode d = Declaration(name, where);
			if (d != null)
				return d.DataType;
			return "";
		}

		internal RNode Declaration(string name, RNode where)
		{
			for (RNode r = where; r != null; r = r.Parent)
				if (r.IsRoutine)
				{
					RNode d = r.Body.Concat(r.Args).FirstOrDefault(n => (n.IsDecl || n.Type == ObjectType.Parameter) && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
					if (d != null)
						return d;
				}
			foreach (ModuleText mt in new[] { M }.Concat(M.Task.Modules.Where(x => x != M)))
			{
				RNode d = RapidParser.Parse(mt).Root.Body.FirstOrDefault(n => n.IsDecl && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase) && (mt == M || !n.Local));
				if (d != null)
					return d;
			}
			return null;
		}

		internal ObjectInfo Info2(RNode n, ObjectType type)
		{
			string dataType = n.DataType;
			ObjectExpType exp = ObjectExpType.None;
			RNode v = n.Value ?? n;
			string text = GetText(Pos(v)).Trim();
			if (n.Type == ObjectType.InstructionArgument || n.Type == ObjectType.Expr || n.Type == ObjectType.ValueExpr || n.Type == ObjectType.VariableRef)
			{
				if (text.StartsWith("["))
					exp = ObjectExpType.Aggregate;
				else if (text.Contains("("))
					exp = ObjectExpType.FunctionCall;
				else if (text.Length > 0 && !char.IsLetter(text[0]))
					exp = ObjectExpType.TextValue;
				if (dataType == "")
					dataType = TypeOf(text, n);
				if (dataType == "" && n.Parent != null && n.Type == ObjectType.InstructionArgument)
					dataType = PickList.ParameterType(n.Parent.Name, n.Name, n.Dims);
				if (exp == ObjectExpType.Aggregate && dataType == "robtarget")
					exp = ObjectExpType.Robtarget;
			}
			var info = new ObjectInfo(Pos(n), type, dataType ?? "", 0, 0) { ExpressionType = exp };
			RNode s = IsStatement(n) ? n : null;
			if (s != null)
			{
				List<RNode> list = s.Parent.Body;
				info.Index = list.IndexOf(s);
				info.StatementListLenght = list.Count;
				info.First = info.Index == 0;
				info.Last = info.Index == list.Count - 1;
			}
			return info;
		}

		internal ObjectInfo Info2(RNode n)
		{
			ObjectType type = n.Type;
			if (type == ObjectType.Instruction && Routine(n.Name) != null)
				type = ObjectType.ProcedureCall;
			return Info2(n, type);
		}

		public ObjectInfo GetObject(TextPos tp, ObjectDestination dest)
		{
			int row = tp.StartRow, col = Math.Max(tp.StartColumn, 1);
			List<RNode> path = Path(row, col);
			RNode deepest = path.Last(), stmt = StatementAt(row, col);
			switch (dest)
			{
				case ObjectDestination.Absolut:
				case ObjectDestination.ObjEditor:
					stmt = stmt ?? At(tp);
					if (stmt == null)
						throw NotFound("GetObject");
					return Info2(stmt);
				case ObjectDestination.RelativeNext:
				case ObjectDestination.RelativePrev:
				{
					if (stmt == null || stmt.Parent == null)
						throw NotFound("GetObject");
					List<RNode> list = stmt.Parent.Body;
					int i = list.IndexOf(stmt) + (dest == ObjectDestination.RelativeNext ? 1 : -1);
					if (i < 0 || i >= list.Count)
						throw NotFound("GetObject");
					return Info2(list[i]);
				}
				case ObjectDestination.PreferBlock:
					if (deepest.Type == ObjectType.CompactIf || stmt != null && stmt.Type == ObjectType.CompactIf)
						return Info2(stmt.Body.Count > 0 ? stmt.Body[0] : stmt, ObjectType.Instruction);
					return Info2(deepest.Cond ?? deepest, ObjectType.Expr);
				case ObjectDestination.DestinationOnDeclaration:
				{
					RNode d = deepest == stmt && stmt.Type == ObjectType.Instruction ? stmt : Declaration(GetText(Pos(deepest.Value ?? deepest)).Split('{')[0].Trim(), deepest);
					if (d == null)
						throw NotFound("GetObject");
					return Info2(d);
				}
				case ObjectDestination.Deepest: // the innermost statement that holds the position
				case ObjectDestination.Target:
				case ObjectDestination.WobjName: // the statement that uses the target (its tool and work object are its arguments)
					if (stmt == null)
						throw NotFound("GetObject");
					return Info2(stmt);
				case ObjectDestination.CallToRoutine:
					if (stmt == null || Routine(stmt.Name) == null)
						throw NotFound("GetObject");
					return Info2(Routine(stmt.Name), ObjectType.ProcDecl);
			}
			if (path.Count == 1)
				throw NotFound("GetObject");
			// a tap: the argument, the name of a declaration, or the statement when on its keyword
			if (deepest.Type == ObjectType.Expr && deepest.Parent != null && deepest.Parent.Type == ObjectType.InstructionArgument)
				deepest = deepest.Parent;
			if (deepest == stmt && (stmt.Type == ObjectType.Instruction || stmt.Type == ObjectType.Assignment) && dest == ObjectDestination.PreferArgument)
				return Info2(stmt, ObjectType.Instruction);
			if (deepest.Type == ObjectType.Identifier && deepest.Parent != null && deepest.Parent.IsRoutine)
				return Info2(deepest.Parent, ObjectType.ProcedureDeclaration);
			if (deepest.Type == ObjectType.Else || deepest.Type == ObjectType.ElseIf || deepest.Type == ObjectType.Case || deepest.Type == ObjectType.Default)
				deepest = deepest.Parent;
			if (deepest.Type == ObjectType.Expr && deepest.Parent != null && (deepest.Parent.Type == ObjectType.If || deepest.Parent.Type == ObjectType.While || deepest.Parent.Type == ObjectType.For || deepest.Parent.Type == ObjectType.Test))
				deepest = deepest.Parent;
			return Info2(deepest, deepest.Type == ObjectType.VariableRef ? ObjectType.Data : deepest.Type);
		}

		public TextPos GetStatementsRange(int startRow, int startCol, int endRow, int endCol)
		{
			RNode a = StatementAt(startRow, Math.Max(startCol, 1)) ?? At(new TextPos(startRow, startCol, startRow, startCol));
			RNode b = StatementAt(endRow, Math.Max(endCol, 1));
			if (b == null)
				b = All(Parse.Root).LastOrDefault(n => (IsStatement(n) || n.Type == ObjectType.Comment) && (n.ER < endRow || n.ER == endRow && n.EC <= Math.Max(endCol, 1)));
			while (a != null && b != null && a.Parent != b.Parent)
			{
				if (Depth(a) > Depth(b)) a = a.Parent; else b = b.Parent;
			}
			if (a == null || b == null || a.Parent == null || !a.Parent.Body.Contains(a) || a.Parent.Body.IndexOf(a) > a.Parent.Body.IndexOf(b))
				throw new GeneralException(NotStatements, "GetStatementsRange", "Module", "Not whole statements");
			return Pos(a.SR, a.SC, b.ER, b.EC);
		}

		static int Depth(RNode n)
		{
			int d = 0;
			for (; n.Parent != null; n = n.Parent) d++;
			return d;
		}

		/// <summary>The extent of the routine around the range (or of the module's declarations outside routines).</summary>
		public TextPos ProcedureExtension(TextPos range)
		{
			RNode r = Parse.Routines.FirstOrDefault(x => x.Contains(range.StartRow, Math.Max(range.StartColumn, 1)) || x.SR <= range.StartRow && x.ER >= range.StartRow);
			return r != null ? Pos(r) : Pos(Parse.Root);
		}

		public ObjectChildrenBase GetObjectChildren(TextPos tp)
		{
			RNode n = All(Parse.Root).FirstOrDefault(x => x.SR == tp.StartRow && x.SC == Math.Max(tp.StartColumn, 1) && x.Body.Count + x.Parts.Count > 0 || x.IsRoutine && x.SR == tp.StartRow)
				?? Path(tp.StartRow, Math.Max(tp.StartColumn, 1)).LastOrDefault(x => x.IsRoutine || x.Type == ObjectType.If || x.Type == ObjectType.While || x.Type == ObjectType.For || x.Type == ObjectType.Test);
			if (n == null)
				return new ObjectChildren(ObjectType.StmtList) { Statements = Pos(Parse.Root) };
			Func<RNode, TextPos> list = p => p == null ? TextPos.Empty : p.Body.Count == 0 ? Pos(p.SR, p.EC + 1, p.SR, p.EC) : Pos(p.Body[0].SR, p.Body[0].SC, p.Body.Last().ER, p.Body.Last().EC);
			Func<ObjectType, TextPos> part = t => list(n.Parts.FirstOrDefault(x => x.Type == t));
			ObjectChildren oc;
			if (n.Type == ObjectType.If)
				oc = new ObjectChildrenIfStatement { Else = n.Parts.Count > 0 ? Pos(n.Parts[0].SR, n.Parts[0].SC, n.Parts.Last().ER, n.Parts.Last().EC) : TextPos.Empty };
			else if (n.IsRoutine && n.Type != ObjectType.TrapDecl)
				oc = new ObjectChildrenProcDecl(n.Type);
			else if (n.Type == ObjectType.For)
				oc = new ObjectChildrenForStatement();
			else if (n.Type == ObjectType.Test)
				oc = new ObjectChildrenTestStatement { Statements = n.Parts.Count > 0 ? Pos(n.Parts[0].SR, n.Parts[0].SC, n.Parts.Last().ER, n.Parts.Last().EC) : TextPos.Empty };
			else
				oc = new ObjectChildren(n.Type);
			oc.Name = Pos(n.NameNode);
			oc.Expression = Pos(n.Cond);
			if (n.Type != ObjectType.Test)
				oc.Statements = list(n);
			oc.Error = part(ObjectType.ErrorHandler);
			oc.Undo = part(ObjectType.UndoFunc);
			oc.Backward = part(ObjectType.BackwardHandler);
			return oc;
		}

		public void GetObjectListExt(string url, RobObjectListType kind, out TextPos tp)
		{
			RModule pm = Parse;
			RNode routine = Routine(url.Substring(url.LastIndexOf('/') + 1));
			bool ofRoutine = routine != null && !string.Equals(url.TrimEnd('/'), Url, StringComparison.OrdinalIgnoreCase) && Find(url) == M;
			RNode scope = ofRoutine ? routine : pm.Root;
			List<RNode> decls = scope.Body.Where(n => n.IsDecl).ToList();
			List<RNode> items;
			switch (kind)
			{
				case RobObjectListType.AccessInfoStart:
					items = ofRoutine ? routine.Body : pm.Routines;
					break;
				case RobObjectListType.RaccessInfoStart:
					tp = Pos(scope.ER, 1, scope.ER, scope.EC);
					return;
				case RobObjectListType.LanguageStart:
					items = new List<RNode>();
					break;
				case RobObjectListType.All:
					items = scope.Body;
					break;
				case RobObjectListType.ProgDef:
				case RobObjectListType.DataDecl:
					items = ofRoutine && kind == RobObjectListType.ProgDef ? routine.Body.Where(n => !n.IsDecl).ToList() : decls;
					break;
				case RobObjectListType.Statement:
				case RobObjectListType.FirstSmt:
					items = ofRoutine ? routine.Body.Where(n => !n.IsDecl).ToList() : pm.Routines.SelectMany(r => r.Body).Take(1).ToList();
					break;
				case RobObjectListType.RoutineErrorHandler:
					RNode h = ofRoutine ? routine.Parts.FirstOrDefault(p => p.Type == ObjectType.ErrorHandler) : null;
					if (h == null)
						throw new GeneralException(NoErrorHandler, "GetObjectListExt", "Module", "No error handler");
					tp = Pos(h);
					return;
				default: // Decl, RoutineTextPos: the whole declaration
					tp = Pos(scope);
					return;
			}
			if (items.Count > 0)
			{
				tp = Pos(items[0].SR, items[0].SC, items.Last().ER, items.Last().EC);
				return;
			}
			// empty: just after the header (the routine's or the module's last declaration)
			RNode before = kind == RobObjectListType.ProgDef && ofRoutine ? decls.LastOrDefault() : null;
			int row = before != null ? before.ER : (ofRoutine ? (routine.Args.Count > 0 ? routine.Args.Last().ER : routine.SR) : scope.SR);
			if (!ofRoutine && kind != RobObjectListType.DataDecl && kind != RobObjectListType.ProgDef && pm.Root.Body.Count > 0)
				row = pm.Root.Body.Last().ER;
			int len = M.Rows[Math.Min(row, RowCount) - 1].Length;
			tp = Pos(row, len + 1, row, len);
		}

		/// <summary>The whole declaration, and its name (a routine or module) or its initial value (a data; empty when it has none).</summary>
		public void GetSymbolDeclaration(string url, out TextPos declaration, out TextPos name)
		{
			RNode n = string.Equals(url.TrimEnd('/'), Url, StringComparison.OrdinalIgnoreCase) ? Parse.Root : Symbol(url);
			if (n == null)
				throw NotFound("GetSymbolDeclaration");
			declaration = Pos(n);
			name = n.IsDecl ? Pos(n.Value) : Pos(n.NameNode ?? n);
		}

		/// <summary>The routine or data a symbol URL names in this module.</summary>
		RNode Symbol(string url)
		{
			string[] parts = url.Split('/');
			int i = Array.FindIndex(parts, s => string.Equals(s, M.Name, StringComparison.OrdinalIgnoreCase));
			if (i < 0 || i + 1 >= parts.Length)
				return null;
			RNode r = Routine(parts[i + 1]);
			if (r != null && i + 2 < parts.Length)
				return r.Body.Concat(r.Args).FirstOrDefault(n => string.Equals(n.Name, parts[i + 2], StringComparison.OrdinalIgnoreCase));
			return r ?? Parse.Root.Body.FirstOrDefault(n => n.IsDecl && string.Equals(n.Name, parts[i + 1], StringComparison.OrdinalIgnoreCase));
		}

		internal SymbolInfo SymbolOf(RNode n)
		{
			if (n.IsRoutine)
				return new SymbolInfo(n.Name, Url + "/" + n.Name, n.Type == ObjectType.FuncDecl ? SymbolType.Functions : n.Type == ObjectType.TrapDecl ? SymbolType.Traps : SymbolType.Procedure);
			string url = Url + "/" + n.Name;
			for (RNode r = n.Parent; r != null; r = r.Parent)
				if (r.IsRoutine)
					url = Url + "/" + r.Name + "/" + n.Name;
			return new SymbolInfo(n.Name, url, n.Storage == "CONST" ? SymbolType.Const : n.Storage == "PERS" ? SymbolType.Persistent : SymbolType.Variable);
		}

		public SymbolInfo GetRoutine(TextPos tp)
		{
			RNode r = Parse.Routines.FirstOrDefault(x => x.SR <= tp.StartRow && x.ER >= tp.StartRow);
			return r == null ? null : SymbolOf(r);
		}

		/// <summary>The symbol used at the position: a called routine or instruction, or a declared data.</summary>
		public SymbolInfo GetSymbol(TextPos tp)
		{
			List<RNode> path = Path(tp.StartRow, Math.Max(tp.StartColumn, 1));
			RNode n = path.Last();
			if (n.IsDecl || n.IsRoutine)
				return SymbolOf(n);
			if (n.Type == ObjectType.IdentifierDeclaration || n.Type == ObjectType.Identifier)
				return SymbolOf(n.Parent);
			if (n.Type == ObjectType.Instruction || n.Type == ObjectType.Statement)
			{
				RNode r = Routine(n.Name);
				return r != null ? SymbolOf(r) : new SymbolInfo(n.Name, "RAPID/" + n.Name, SymbolType.Procedure);
			}
			RNode d = Declaration(GetText(Pos(n.Value ?? n)).Split('{')[0].Trim(), n); // an element "a{2}" is a use of the array a
			if (d == null)
				throw NotFound("GetSymbol");
			return d.Parent == Parse.Root || d.Parent.IsRoutine ? SymbolOf(d) : new SymbolInfo(d.Name, "RAPID/" + d.Name, SymbolType.ConstantVariable);
		}

		public SymbolData GetSymbolProperties(string symbolUrl)
		{
			string name = symbolUrl.Substring(symbolUrl.LastIndexOf('/') + 1);
			RNode n = Symbol(symbolUrl);
			if (n == null)
			{
				foreach (ModuleText mt in M.Task.Modules)
					n = n ?? RapidParser.Parse(mt).Root.Body.FirstOrDefault(x => x.IsDecl && x.Name == name);
			}
			if (n != null)
				return new SymbolData { DataType = n.DataType, SymbolType = n.Storage == "CONST" ? SymbolType.Const : n.Storage == "PERS" ? SymbolType.Persistent : SymbolType.Variable, ParameterNumber = n.Parent != null ? n.Parent.Args.IndexOf(n) + 1 : -1, Required = !GetText(Pos(n)).StartsWith("\\") };
			string[] parts = symbolUrl.Split('/');
			PickListInstruction.Param par = parts.Length >= 3 ? PickList.Params(parts[parts.Length - 2]).FirstOrDefault(x => x.Name == name) : null;
			if (par == null)
				throw NotFound("GetSymbolProperties");
			return new SymbolData { DataType = par.Type, ParameterNumber = par.Number + 1, Required = !par.Optional, SymbolType = SymbolType.ConstantVariable };
		}

		public SymbolInfo[] GetRoutineParameters(string routineUrl)
		{
			string name = routineUrl.Substring(routineUrl.LastIndexOf('/') + 1);
			RNode r = Routine(name);
			if (r != null)
				return r.Args.Select(a => new SymbolInfo(a.Name, Url + "/" + r.Name + "/" + a.Name, SymbolType.ConstantVariable)).ToArray();
			return PickList.Params(name).Select(p => new SymbolInfo(p.Name, "RAPID/" + name + "/" + p.Name, SymbolType.ConstantVariable)).ToArray();
		}

		public ArgumentInfo[] GetRoutineArguments(TextPos tp)
		{
			RNode s = StatementAt(tp.StartRow, Math.Max(tp.StartColumn, 1));
			if (s == null)
				throw NotFound("GetRoutineArguments");
			List<PickListInstruction.Param> pars = PickList.Params(s.Name);
			RNode r = Routine(s.Name);
			return s.Args.Select((a, i) => new ArgumentInfo
			{
				Position = Pos(a),
				ArgumentNumber = 1 + (a.Name == "" ? a.Dims : (r != null ? r.Args.FindIndex(x => x.Name == a.Name) : pars.FindIndex(x => x.Name == a.Name)))
			}).ToArray();
		}

		/// <summary>The written argument nr of the statement; arguments (and parameter numbers) count from 1, 0 being the statement.</summary>
		public TextPos GetTextPosFromArgumentNr(TextPos tp, int nr)
		{
			RNode s = StatementAt(tp.StartRow, Math.Max(tp.StartColumn, 1));
			if (s == null || nr < 1 || nr > s.Args.Count)
				throw NotFound("GetTextPosFromArgumentNr");
			return Pos(s.Args[nr - 1]);
		}

		/// <summary>The robot targets used by the instructions in the range that a position can be written to: a data name, or "*" for a value written in the statement (not an expression such as Offs(p, ...)).</summary>
		public TargetCollection ModPossible(TextPos range)
		{
			var targets = new TargetCollection();
			foreach (RNode a in All(Parse.Root).Where(n => n.Type == ObjectType.InstructionArgument && n.SR >= range.StartRow && (range.EndRow < 0 || n.ER <= range.EndRow)))
			{
				ObjectInfo oi = Info2(a);
				string name = GetText(Pos(a.Value ?? a)).Trim();
				if ((oi.DataType == "robtarget" || oi.DataType == "jointtarget") && (name.StartsWith("[") || System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z]\w*$")))
					targets.Add(new TargetInfo { Name = name.StartsWith("[") ? "*" : name, TextRange = Pos(a.Value ?? a) });
			}
			return targets;
		}

		public bool ContainsModPosObjects(TextPos range)
		{
			return range != null && ModPossible(range).Count > 0;
		}

		public TextCollection GenerateInstructionTemplate(PickListInstruction instruction, TextPos tp, ref int argumentIndex)
		{
			return PickList.Template(this, instruction, ref argumentIndex);
		}

		public RapidRulesArgument[] GenerateInstruction(string name, int parameterNumber, int alternativeNumber, TextPos tp)
		{
			RNode r = Routine(name);
			if (r != null)
				return r.Args.Select(a => new RapidRulesArgument { ArgumentName = a.Name, DataType = a.DataType, Required = !GetText(Pos(a)).TrimStart().StartsWith("\\"), ArgumentSymbolName = "<ARG>" }).ToArray();
			return PickList.Params(name).Select(p => new RapidRulesArgument { ArgumentName = p.Name, DataType = p.Type, Required = !p.Optional, ArgumentSymbolName = p.Optional ? "" : "<ARG>" }).ToArray();
		}
		#endregion
	}
}
