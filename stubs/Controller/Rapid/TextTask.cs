// Stand-in for the controller's task and RAPID text services: symbol search, build, picklist, service routines, targets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public partial class Task
	{
		BuildError[] _buildErrors = new BuildError[0];

		public event EventHandler BuildStatus;

		internal TaskState TextState { get { return ControllerStore.FindTask(Name); } }

		/// <summary>
		/// Always "main" in this stub, where the controller reports the entry routine configured
		/// for the task.
		/// </summary>
		public string ProductionEntryPoint { get { return "main"; } }

		public PickListCategory[] PickListCategories { get { return PickList.Categories; } }

		public PickList GetPickList(PickListCategory category)
		{
			return PickList.Of(category);
		}

		/// <summary>Symbols of the task (routines and data) whose names match the pattern.</summary>
		public SymbolInfo[] SearchSymbolsByRegularExpression(TextPos range, string pattern, SymbolSearchMethod method, string blockUrl, bool recursive)
		{
			var re = new Regex(method == SymbolSearchMethod.CompleteSymbol || method == SymbolSearchMethod.Exact ? "^(" + pattern + ")$" : pattern, RegexOptions.IgnoreCase);
			return TextState.Modules.SelectMany(m =>
			{
				var module = new Module(ModuleInfo.CreateFromUrl(RapidUrl.Of(Name, m.Name)));
				return RapidParser.Parse(m).Root.Body.Where(n => (n.IsDecl || n.IsRoutine) && re.IsMatch(n.Name)).Select(module.SymbolOf);
			}).ToArray();
		}

		/// <summary>Checks every module of the task: blocks that don't close, statements without ';', calls to unknown routines.</summary>
		public BuildStatusType Build()
		{
			TaskState t = TextState;
			var routines = new HashSet<string>(t.Modules.SelectMany(m => RapidParser.Parse(m).Routines).Select(r => r.Name), StringComparer.OrdinalIgnoreCase);
			var errors = new List<BuildError>();
			foreach (ModuleText m in t.Modules)
			{
				RModule p = RapidParser.Parse(m);
				errors.AddRange(p.Errors.Select(e => new BuildError { Module = m.Name, Line = e.Item1, Column = e.Item2, Text = e.Item3 }));
				foreach (RNode n in Module.All(p.Root).Where(n => n.Type == ObjectType.Instruction && !routines.Contains(n.Name) && !PickList.IsBuiltIn(n.Name)))
					errors.Add(new BuildError { Module = m.Name, Line = n.SR, Column = n.SC, Text = "Reference to unknown routine " + n.Name });
			}
			_buildErrors = errors.ToArray();
			BuildStatusType status = errors.Count == 0 ? BuildStatusType.Successful : BuildStatusType.Failed;
			EventHandler h = BuildStatus;
			if (h != null)
				h(this, EventArgs.Empty);
			if (status == BuildStatusType.Failed)
				throw new GeneralException((int)ReturnCodeRobAPI.TBasicSemanticError, "Build", "Task", errors.Count + " errors");
			return status;
		}

		public BuildError[] GetBuildErrors()
		{
			return _buildErrors;
		}

		/// <summary>The procedures without parameters; service routines are those of system modules.</summary>
		public ServiceRoutineInfo[] GetServiceRoutines(bool all)
		{
			return TextState.Modules.SelectMany(m => RapidParser.Parse(m).Routines.Where(r => r.Type == ObjectType.ProcDecl && r.Args.Count == 0)
				.Select(r => new ServiceRoutineInfo(r.Name, m.IsSystem))).Where(s => all || s.IsServiceRoutine).ToArray();
		}

		public string GetRobTargetString()
		{
			return TextState.RobTargetText();
		}

		public string GetJointTargetString()
		{
			return TextState.JointTargetText();
		}
	}

	public class ServiceRoutineInfo
	{
		public ServiceRoutineInfo(string name, bool isServiceRoutine)
		{
			Name = name;
			IsServiceRoutine = isServiceRoutine;
		}

		public string Name { get; private set; }
		public bool IsServiceRoutine { get; private set; }
	}

	public partial class Rapid
	{
		/// <summary>The routines, data and modules under a URL (controller, task or module) that the search asks for.</summary>
		public RobSymbolDynamic[] SearchSymbolsAndGetProperties(SearchPropertiesLimited search, string blockUrl, string name, string scopeUrl)
		{
			string[] scope = RapidUrl.Parts(scopeUrl ?? "");
			var found = new List<RobSymbolDynamic>();
			foreach (TaskState t in ControllerStore.Tasks.Where(x => scope.Length == 0 || scope[0] == "" || string.Equals(x.Name, scope[0], StringComparison.OrdinalIgnoreCase)))
				foreach (ModuleText m in t.Modules.Where(x => scope.Length < 2 || string.Equals(x.Name, scope[1], StringComparison.OrdinalIgnoreCase)))
				{
					RModule p = RapidParser.Parse(m);
					string url = RapidUrl.Of(t.Name, m.Name);
					if ((search.Types & SymbolType.Modules) != 0 && Match(m.Name, name))
						found.Add(new RobSymbolDynamic { Name = m.Name, Url = url, Type = RobSymbolType.Undefined, Prop1 = LoadState.Loaded, Prop2 = p.Attributes.Contains("NOSTEPIN") ? 1 : 0, Prop3 = p.Attributes.Contains("NOVIEW") ? 1 : 0, Prop4 = p.Attributes.Contains("VIEWONLY") ? 1 : 0 });
					foreach (RNode r in p.Routines.Where(r => Match(r.Name, name) && (search.LocalVisibility || !r.Local)))
					{
						SymbolType kind = r.Type == ObjectType.FuncDecl ? SymbolType.Functions : r.Type == ObjectType.TrapDecl ? SymbolType.Traps : SymbolType.Procedure;
						if ((search.Types & kind) != 0)
							found.Add(new RobSymbolDynamic { Name = r.Name, Url = url + "/" + r.Name, Type = kind == SymbolType.Functions ? RobSymbolType.Func : kind == SymbolType.Traps ? RobSymbolType.Trap : RobSymbolType.Proc, Prop2 = kind == SymbolType.Functions ? 1 : 0, Prop3 = r.Args.Count });
					}
				}
			foreach (RobSymbolDynamic s in found.Where(s => s.Type == RobSymbolType.Proc))
				s.Prop2 = s.Prop3;
			return found.ToArray();
		}

		static bool Match(string symbol, string name)
		{
			return string.IsNullOrEmpty(name) || string.Equals(symbol, name, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The symbol a URL names: module, routine, data or a routine's parameter (Dimension = its array dimensions).</summary>
		public RobSymbolDynamic GetRobSymbolDynamic(string url)
		{
			string[] p = RapidUrl.Parts(url);
			ModuleText m = p.Length > 1 ? Module.Find(url) : null;
			if (m == null)
				throw RapidUrl.NotFound(url);
			var s = new RobSymbolDynamic { Name = p.Last(), Url = url };
			RModule pm = RapidParser.Parse(m);
			RNode r = p.Length > 2 ? pm.Routines.FirstOrDefault(x => string.Equals(x.Name, p[2], StringComparison.OrdinalIgnoreCase)) : null;
			RNode n = p.Length > 3 && r != null ? r.Args.Concat(r.Body).FirstOrDefault(x => string.Equals(x.Name, p[3], StringComparison.OrdinalIgnoreCase))
				: r ?? pm.Root.Body.FirstOrDefault(x => x.IsDecl && p.Length > 2 && string.Equals(x.Name, p[2], StringComparison.OrdinalIgnoreCase));
			if (p.Length > 2 && n == null)
				throw RapidUrl.NotFound(url);
			if (n != null)
			{
				s.Type = n.Type == ObjectType.FuncDecl ? RobSymbolType.Func : n.Type == ObjectType.ProcDecl ? RobSymbolType.Proc : RobSymbolType.Undefined;
				s.Dimension = n.Type == ObjectType.Parameter ? Math.Max(0, n.Name.Length > 0 && n.DataType.Length > 0 ? CountDims(m, n) : 0) : n.Dims;
				s.Prop3 = n.Args.Count;
			}
			return s;
		}

		static int CountDims(ModuleText m, RNode par)
		{
			int c = 0;
			for (int row = par.SR; row <= par.ER; row++)
				c += m.Rows[row - 1].Count(ch => ch == '*');
			return c;
		}

		public bool RobSymbolExist(string url)
		{
			try
			{
				GetRobSymbolDynamic(url);
				return true;
			}
			catch (GeneralException)
			{
				return false;
			}
		}

		static readonly string[] ReservedWords = ("ALIAS AND BACKWARD CASE CONNECT CONST DEFAULT DIV DO ELSE ELSEIF ENDFOR ENDFUNC ENDIF ENDMODULE ENDPROC ENDRECORD ENDTEST ENDTRAP ENDWHILE ERROR EXIT FALSE FOR FROM FUNC GOTO IF INOUT LOCAL MOD MODULE NOSTEPIN NOT NOVIEW OR PERS PROC RAISE READONLY RECORD RETRY RETURN STEP SYSMODULE TEST THEN TO TRAP TRUE TRYNEXT UNDO VAR VIEWONLY WHILE WITH XOR").Split(' ');

		public static bool IsReservedWord(string name)
		{
			return Array.IndexOf(ReservedWords, (name ?? string.Empty).ToUpperInvariant()) >= 0;
		}

		public static ValidIdentifierResult IsValidIdentifier(string name)
		{
			if (string.IsNullOrEmpty(name))
				return ValidIdentifierResult.Empty;
			if (name.Length > 32)
				return ValidIdentifierResult.TooLong;
			return Regex.IsMatch(name, "^[A-Za-z][A-Za-z0-9_]*$") ? ValidIdentifierResult.OK : ValidIdentifierResult.InvalidCharacters;
		}
	}
}
