// Stand-in for the robot controller's RAPID compiler: parses module texts just enough for the editor's questions.
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Rapid;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>Where a routine stands in a module's text; rows are 1-based.</summary>
	internal sealed class RoutineSpan
	{
		public string Name;
		public string Kind;          // PROC, FUNC or TRAP
		public bool IsLocal;
		public int HeaderRow;
		public int FirstStatementRow; // the row of the first statement; EndRow when the routine has none
		public int EndRow;            // the row of ENDPROC/ENDFUNC/ENDTRAP
	}

	/// <summary>One token of a row: its text and 1-based start and end columns.</summary>
	internal struct Tok
	{
		public string T;
		public int R, C, E;
		public bool Word { get { return char.IsLetter(T[0]) || T[0] == '_'; } }
		public bool Comment { get { return T[0] == '!'; } }
	}

	/// <summary>A parsed RAPID object with its extent (1-based rows and columns, end inclusive).</summary>
	internal sealed class RNode
	{
		public ObjectType Type;
		public int SR, SC, ER, EC;
		public string Name = "", DataType = "", Storage = "";
		public bool Local;
		public int Dims;
		public RNode Parent, NameNode, Cond, Value;
		public List<RNode> Body = new List<RNode>(), Parts = new List<RNode>(), Args = new List<RNode>();

		public bool Contains(int r, int c)
		{
			return (r > SR || r == SR && c >= SC) && (r < ER || r == ER && c <= EC);
		}

		public IEnumerable<RNode> Children()
		{
			if (NameNode != null) yield return NameNode;
			if (Cond != null) yield return Cond;
			if (Value != null) yield return Value;
			foreach (RNode n in Args) yield return n;
			foreach (RNode n in Body) yield return n;
			foreach (RNode n in Parts) yield return n;
		}

		public bool IsRoutine { get { return Type == ObjectType.ProcDecl || Type == ObjectType.FuncDecl || Type == ObjectType.TrapDecl; } }
		public bool IsDecl { get { return Type == ObjectType.VariableDeclaration || Type == ObjectType.PersistentDecl || Type == ObjectType.Constant; } }
	}

	/// <summary>The parse of one module: its root, attributes, routines, data and errors.</summary>
	internal sealed class RModule
	{
		public RNode Root = new RNode { Type = ObjectType.Module };
		public List<string> Attributes = new List<string>();
		public List<RNode> Routines = new List<RNode>(), Data = new List<RNode>();
		public List<Tuple<int, int, string>> Errors = new List<Tuple<int, int, string>>();
		public int StructureErrors;
	}

	internal static partial class RapidParser
	{
		static readonly string[] BlockWords = { "ENDIF", "ELSE", "ELSEIF", "ENDWHILE", "ENDFOR", "ENDTEST", "CASE", "DEFAULT", "ERROR", "UNDO", "BACKWARD", "ENDPROC", "ENDFUNC", "ENDTRAP", "PROC", "FUNC", "TRAP", "ENDMODULE" };
		static readonly string[] Operators = { "AND", "OR", "XOR", "NOT", "DIV", "MOD" };

		public static List<RoutineSpan> Routines(ModuleText m)
		{
			return Parse(m).Routines.Select(r => new RoutineSpan
			{
				Name = r.Name, Kind = r.Storage, IsLocal = r.Local, HeaderRow = r.SR,
				FirstStatementRow = r.Body.Count > 0 ? r.Body[0].SR : r.ER, EndRow = r.ER
			}).ToList();
		}

		public static RoutineSpan FindRoutine(ModuleText m, string name)
		{
			return Routines(m).FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		static readonly Dictionary<ModuleText, Tuple<int, List<string>, RModule>> Cache = new Dictionary<ModuleText, Tuple<int, List<string>, RModule>>();

		/// <summary>The parse of a module's current text (kept until the text changes).</summary>
		public static RModule Parse(ModuleText m)
		{
			Tuple<int, List<string>, RModule> c;
			if (Cache.TryGetValue(m, out c) && c.Item1 == m.ChangeCount && c.Item2.SequenceEqual(m.Rows))
				return c.Item3;
			RModule r = Parse(m.Rows);
			Cache[m] = Tuple.Create(m.ChangeCount, new List<string>(m.Rows), r);
			return r;
		}

		public static List<Tok> Lex(IList<string> rows)
		{
			var toks = new List<Tok>();
			for (int r = 0; r < rows.Count; r++)
			{
				string s = rows[r];
				int i = 0;
				while (i < s.Length)
				{
					char ch = s[i];
					int j = i + 1;
					if (char.IsWhiteSpace(ch)) { i++; continue; }
					if (ch == '!')
						j = s.Length;
					else if (char.IsLetter(ch) || ch == '_')
						while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_')) j++;
					else if (char.IsDigit(ch))
						while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '.' || (s[j] == '-' || s[j] == '+') && char.ToUpper(s[j - 1]) == 'E')) j++;
					else if (ch == '"')
					{
						while (j < s.Length && !(s[j] == '"' && (j + 1 >= s.Length || s[j + 1] != '"'))) j += s[j] == '"' ? 2 : 1;
						j = Math.Min(j + 1, s.Length);
					}
					else if (j < s.Length && (ch == ':' && s[j] == '=' || ch == '<' && (s[j] == '>' || s[j] == '=') || ch == '>' && s[j] == '='))
						j++;
					toks.Add(new Tok { T = s.Substring(i, j - i), R = r + 1, C = i + 1, E = j });
					i = j;
				}
			}
			return toks;
		}

		public static RModule Parse(IList<string> rows)
		{
			var p = new Parser { t = Lex(rows), m = new RModule() };
			p.Module(rows.Count);
			SetParents(p.m.Root);
			return p.m;
		}

		static void SetParents(RNode n)
		{
			foreach (RNode c in n.Children())
			{
				c.Parent = n;
				SetParents(c);
			}
		}

		sealed class Parser
		{
			public List<Tok> t;
			public RModule m;
			int p;

			bool End { get { return p >= t.Count; } }
			Tok Cur { get { return t[p]; } }
			bool Is(string kw) { return !End && string.Equals(t[p].T, kw, StringComparison.OrdinalIgnoreCase); }
			bool IsAny(IEnumerable<string> kws) { return !End && kws.Contains(t[p].T.ToUpperInvariant()); }

			void Error(int row, int col, string text, bool structure)
			{
				m.Errors.Add(Tuple.Create(row, col, text));
				if (structure)
					m.StructureErrors++;
			}

			static RNode Node(ObjectType type, Tok a, Tok b)
			{
				return new RNode { Type = type, SR = a.R, SC = a.C, ER = b.R, EC = b.E };
			}

			static void Close(RNode n, Tok b)
			{
				n.ER = b.R;
				n.EC = b.E;
			}

			RNode Range(ObjectType type, int from, int to)
			{
				return from > to ? null : Node(type, t[from], t[to]);
			}

			public void Module(int rowCount)
			{
				RNode root = m.Root;
				root.SR = root.SC = 1;
				root.ER = Math.Max(rowCount, 1);
				root.EC = 1;
				while (!End && !Is("MODULE"))
					p++;
				if (End)
				{
					Error(1, 1, "MODULE missing", true);
					return;
				}
				root.SR = Cur.R;
				root.SC = Cur.C;
				p++;
				if (!End)
				{
					root.Name = Cur.T;
					root.NameNode = Node(ObjectType.Identifier, Cur, Cur);
					p++;
				}
				if (Is("("))
					for (p++; !End && !Is(")"); p++)
						if (Cur.Word)
							m.Attributes.Add(Cur.T.ToUpperInvariant());
				if (Is(")"))
					p++;
				while (true)
				{
					if (End)
					{
						Error(root.SR, root.SC, "ENDMODULE missing", true);
						break;
					}
					if (Is("ENDMODULE"))
					{
						Close(root, Cur);
						p++;
						break;
					}
					int start = p;
					RNode n = Declaration(root);
					if (n == null)
					{
						Error(Cur.R, Cur.C, "Unexpected " + Cur.T, true);
						p++;
						continue;
					}
					n.Parent = root;
					root.Body.Add(n);
				}
			}

			/// <summary>A comment, data declaration or routine at module level; null for anything else.</summary>
			RNode Declaration(RNode parent)
			{
				if (Cur.Comment)
					return Comment();
				int start = p;
				bool local = false;
				if (Is("LOCAL") || Is("TASK"))
				{
					local = Is("LOCAL");
					p++;
				}
				if (Is("VAR") || Is("PERS") || Is("CONST"))
				{
					RNode d = Data(start);
					d.Local = local;
					return d;
				}
				if (Is("PROC") || Is("FUNC") || Is("TRAP"))
					return Routine(start, local);
				if (Is("RECORD") || Is("ALIAS"))
				{
					string end = Is("RECORD") ? "ENDRECORD" : ";";
					while (!End && !Is(end)) p++;
					RNode r = Node(ObjectType.RecordDecl, t[start], t[Math.Min(p, t.Count - 1)]);
					p++;
					return r;
				}
				p = start;
				return null;
			}

			RNode Comment()
			{
				RNode c = Node(ObjectType.Comment, Cur, Cur);
				p++;
				return c;
			}

			RNode Data(int start)
			{
				var d = Node(ObjectType.VariableDeclaration, t[start], t[start]);
				d.Storage = Cur.T.ToUpperInvariant();
				d.Type = d.Storage == "PERS" ? ObjectType.PersistentDecl : d.Storage == "CONST" ? ObjectType.Constant : ObjectType.VariableDeclaration;
				p++;
				if (!End && Cur.Word)
				{
					d.DataType = Cur.T;
					p++;
				}
				if (!End && Cur.Word)
				{
					d.Name = Cur.T;
					d.NameNode = Node(ObjectType.IdentifierDeclaration, Cur, Cur);
					p++;
				}
				if (Is("{"))
					for (d.Dims = 1; !End && !Is("}"); p++)
						if (Is(",")) d.Dims++;
				if (Is("}"))
					p++;
				int semi = StatementEnd();
				if (Is(":="))
				{
					d.Value = Range(ObjectType.ValueExpr, p + 1, semi - 1);
					if (d.Value != null)
						d.Value.DataType = d.DataType;
				}
				Finish(d, semi);
				return d;
			}

			/// <summary>The index of the ';' that ends the statement at p (depth 0), or of the last token before a block word.</summary>
			int StatementEnd()
			{
				int depth = 0;
				for (int q = p; q < t.Count; q++)
				{
					string s = t[q].T;
					if (s == "(" || s == "[" || s == "{") depth++;
					else if (s == ")" || s == "]" || s == "}") depth--;
					else if (s == ";" && depth <= 0) return q;
					else if (q > p && t[q].Word && BlockWords.Contains(s.ToUpperInvariant()) && t[q].R > t[q - 1].R)
					{
						Error(t[q - 1].R, t[q - 1].E, "';' missing", true);
						return q - 1;
					}
				}
				Error(t[t.Count - 1].R, t[t.Count - 1].E, "';' missing", true);
				return t.Count - 1;
			}

			void Finish(RNode n, int last)
			{
				Close(n, t[last]);
				p = last + 1;
			}

			RNode Routine(int start, bool local)
			{
				string kind = Cur.T.ToUpperInvariant();
				var r = Node(kind == "PROC" ? ObjectType.ProcDecl : kind == "FUNC" ? ObjectType.FuncDecl : ObjectType.TrapDecl, t[start], Cur);
				r.Storage = kind;
				r.Local = local;
				p++;
				if (kind == "FUNC" && !End)
				{
					r.DataType = Cur.T;
					p++;
				}
				if (!End && Cur.Word)
				{
					r.Name = Cur.T;
					r.NameNode = Node(ObjectType.Identifier, Cur, Cur);
					p++;
				}
				if (Is("("))
					Parameters(r);
				m.Routines.Add(r);
				string endWord = "END" + kind;
				string[] stops = { "ERROR", "UNDO", "BACKWARD", endWord };
				r.Body = List(r, stops);
				while (Is("ERROR") || Is("UNDO") || Is("BACKWARD"))
				{
					var h = Node(Is("ERROR") ? ObjectType.ErrorHandler : Is("UNDO") ? ObjectType.UndoFunc : ObjectType.BackwardHandler, Cur, Cur);
					h.Parent = r;
					p++;
					if (Is("(") && t[p].R == h.SR)
						while (!End && !Is(")")) p++;
					if (Is(")"))
						Close(h, t[p++]);
					h.Body = List(h, stops);
					if (h.Body.Count > 0)
						Close(h, t[IndexAfter(h.Body.Last()) - 1]);
					r.Parts.Add(h);
				}
				if (Is(endWord))
					Close(r, t[p++]);
				else
				{
					Error(r.SR, r.SC, endWord + " missing", true);
					Close(r, t[Math.Max(p - 1, 0)]);
				}
				return r;
			}

			int IndexAfter(RNode n)
			{
				int i = t.FindIndex(k => k.R > n.ER || k.R == n.ER && k.C > n.EC);
				return i >= 0 ? i : t.Count;
			}

			void Parameters(RNode r)
			{
				p++;
				int from = p;
				for (int depth = 0; !End; p++)
				{
					if (Is("(")) depth++;
					bool last = Is(")") && depth-- == 0;
					if (last || depth == 0 && (Is(",") || Is("|")))
					{
						RNode par = Range(ObjectType.Parameter, from, p - 1);
						if (par != null)
						{
							List<Tok> words = t.GetRange(from, p - from).Where(k => k.Word && !new[] { "VAR", "PERS", "INOUT" }.Contains(k.T.ToUpperInvariant())).ToList();
							if (words.Count > 0)
								par.Name = words.Last().T;
							if (words.Count > 1)
								par.DataType = words[words.Count - 2].T;
							par.Parent = r;
							r.Args.Add(par);
						}
						from = p + 1;
						if (last)
						{
							p++;
							return;
						}
					}
				}
			}

			/// <summary>Statements until one of the stop words (or any word that ends an outer block).</summary>
			List<RNode> List(RNode parent, string[] stops)
			{
				var list = new List<RNode>();
				while (!End && !IsAny(stops))
				{
					if (IsAny(BlockWords))
					{
						if (Is("PROC") || Is("FUNC") || Is("TRAP") || Is("ENDMODULE") || Is("ENDPROC") || Is("ENDFUNC") || Is("ENDTRAP"))
							break;
						Error(Cur.R, Cur.C, "Unexpected " + Cur.T, true);
						p++;
						continue;
					}
					RNode n = Statement();
					n.Parent = parent;
					list.Add(n);
				}
				return list;
			}

			RNode Header(RNode n, string until)
			{
				int from = ++p;
				while (!End && !Is(until) && !Is(";") && (until != null || Cur.R == n.SR)) p++;
				n.Cond = Range(ObjectType.Expr, from, p - 1);
				if (n.Cond != null) n.Cond.Parent = n;
				if (until != null && Is(until)) p++;
				else if (until != null) Error(n.SR, n.SC, until + " missing", true);
				return n;
			}

			void EndBlock(RNode n, string endWord)
			{
				if (Is(endWord))
					Close(n, t[p++]);
				else
				{
					Error(n.SR, n.SC, endWord + " missing", true);
					Close(n, t[Math.Max(p - 1, 0)]);
				}
			}

			RNode Statement()
			{
				Tok k = Cur;
				string w = k.T.ToUpperInvariant();
				if (k.Comment)
					return Comment();
				if (w == "VAR" || w == "PERS" || w == "CONST" || w == "LOCAL" || w == "TASK")
				{
					int s = p;
					if (w == "LOCAL" || w == "TASK") p++;
					if (Is("VAR") || Is("PERS") || Is("CONST"))
						return Data(s);
					p = s;
				}
				if (w == "IF")
				{
					int then = p;
					while (then < t.Count && t[then].T != ";" && !string.Equals(t[then].T, "THEN", StringComparison.OrdinalIgnoreCase)) then++;
					if (then >= t.Count || t[then].T == ";")
						return CompactIf();
					RNode n = Header(Node(ObjectType.If, k, k), "THEN");
					n.Body = List(n, new[] { "ELSEIF", "ELSE", "ENDIF" });
					while (Is("ELSEIF") || Is("ELSE"))
					{
						bool elseIf = Is("ELSEIF");
						RNode part = Node(elseIf ? ObjectType.ElseIf : ObjectType.Else, Cur, Cur);
						part.Parent = n;
						if (elseIf) Header(part, "THEN"); else p++;
						part.Body = List(part, new[] { "ELSEIF", "ELSE", "ENDIF" });
						if (part.Body.Count > 0)
							Close(part, t[IndexAfter(part.Body.Last()) - 1]);
						n.Parts.Add(part);
					}
					EndBlock(n, "ENDIF");
					return n;
				}
				if (w == "WHILE" || w == "FOR")
				{
					RNode n = Header(Node(w == "FOR" ? ObjectType.For : ObjectType.While, k, k), "DO");
					if (w == "FOR" && n.Cond != null)
						n.Name = t[IndexOf(n.Cond)].T;
					n.Body = List(n, new[] { "END" + w });
					EndBlock(n, "END" + w);
					return n;
				}
				if (w == "TEST")
				{
					RNode n = Header(Node(ObjectType.Test, k, k), null);
					while (Is("CASE") || Is("DEFAULT"))
					{
						RNode part = Node(Is("CASE") ? ObjectType.Case : ObjectType.Default, Cur, Cur);
						part.Parent = n;
						Header(part, ":");
						part.Body = List(part, new[] { "CASE", "DEFAULT", "ENDTEST" });
						if (part.Body.Count > 0)
							Close(part, t[IndexAfter(part.Body.Last()) - 1]);
						n.Parts.Add(part);
					}
					EndBlock(n, "ENDTEST");
					return n;
				}
				if (k.T == "<" && p + 2 < t.Count && t[p + 2].T == ">")
				{
					RNode n = Node(ObjectType.Smt, k, t[p + 2]);
					p += 3;
					if (Is(";")) Close(n, t[p++]);
					return n;
				}
				if (k.Word && p + 1 < t.Count && t[p + 1].T == ":" && t[p + 1].R == k.R)
				{
					RNode n = Node(ObjectType.LabelDecl, k, t[p + 1]);
					n.Name = k.T;
					p += 2;
					return n;
				}
				return Simple();
			}

			int IndexOf(RNode n)
			{
				return t.FindIndex(k => k.R == n.SR && k.C == n.SC);
			}

			RNode CompactIf()
			{
				RNode n = Node(ObjectType.CompactIf, Cur, Cur);
				int q = p + 2;
				for (int depth = 0; q < t.Count && t[q].T != ";"; q++)
				{
					string s = t[q].T, prev = t[q - 1].T;
					if (s == "(" || s == "[") depth++;
					if (s == ")" || s == "]") depth--;
					if (depth == 0 && t[q].Word && !Operators.Contains(s.ToUpperInvariant()) &&
						(t[q - 1].Word && !Operators.Contains(prev.ToUpperInvariant()) || char.IsDigit(prev[0]) || prev[0] == '"' || prev == ")" || prev == "]"))
						break;
				}
				n.Cond = Range(ObjectType.Expr, p + 1, q - 1);
				if (n.Cond != null) n.Cond.Parent = n;
				p = q;
				if (End)
				{
					Error(n.SR, n.SC, "Statement missing", true);
					return n;
				}
				RNode inner = Simple();
				inner.Parent = n;
				n.Body.Add(inner);
				Close(n, t[p - 1]);
				return n;
			}

			RNode Simple()
			{
				int semi = StatementEnd();
				Tok k = Cur;
				string w = k.T.ToUpperInvariant();
				var n = Node(ObjectType.Statement, k, t[semi]);
				n.Name = k.T;
				int assign = -1;
				for (int q = p, depth = 0; q < semi; q++)
				{
					if (t[q].T == "(" || t[q].T == "[") depth++;
					if (t[q].T == ")" || t[q].T == "]") depth--;
					if (depth == 0 && t[q].T == ":=" && (q < 2 || t[q - 2].T != "\\") && assign < 0) assign = q;
				}
				if (assign > 0)
				{
					n.Type = ObjectType.Assignment;
					n.NameNode = Range(ObjectType.VariableRef, p, assign - 1);
					n.Value = Range(ObjectType.Expr, assign + 1, semi - 1);
					n.Name = ":=";
				}
				else if (k.Word)
				{
					n.Type = w == "RETURN" ? ObjectType.Return : w == "EXIT" ? ObjectType.Exit : w == "RAISE" ? ObjectType.Raise :
						w == "RETRY" || w == "TRYNEXT" ? ObjectType.Retry : w == "GOTO" ? ObjectType.Goto : ObjectType.Instruction;
					Arguments(n, p + 1, semi - 1);
				}
				foreach (RNode c in n.Children())
					c.Parent = n;
				Finish(n, semi);
				return n;
			}

			/// <summary>The arguments between from and to: split at ',' and before '\' at depth 0.</summary>
			void Arguments(RNode n, int from, int to)
			{
				int start = from, depth = 0, nr = 0;
				for (int q = from; q <= to + 1; q++)
				{
					string s = q <= to ? t[q].T : ",";
					if (s == "(" || s == "[" || s == "{") depth++;
					if (s == ")" || s == "]" || s == "}") depth--;
					if (depth == 0 && (s == "," || s == "\\" && q > start))
					{
						RNode a = Range(ObjectType.InstructionArgument, start, q - 1);
						if (a != null)
						{
							bool named = t[start].T == "\\";
							int val = start;
							if (named)
							{
								a.Name = start + 1 <= q - 1 ? t[start + 1].T : "";
								val = start + 3 <= q - 1 && t[start + 2].T == ":=" ? start + 3 : -1;
							}
							else
								a.Dims = nr++;
							if (val >= 0)
							{
								a.Value = Range(ObjectType.Expr, val, q - 1);
								a.Value.Parent = a;
							}
							a.Parent = n;
							n.Args.Add(a);
						}
						start = s == "," ? q + 1 : q;
					}
				}
			}
		}
	}
}
