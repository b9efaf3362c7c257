// Stand-in for the controller's RAPID object references: URLs, task/module/routine/symbol infos, text positions, pointers.
using System;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public enum TaskType { Normal, NORMAL = Normal, Standard = Normal, Static, SemiStatic }

	public enum ModuleType { ProgramModule, PROGRAM = ProgramModule, Normal = ProgramModule, SystemModule, SYSTEM = SystemModule, SysMod = SystemModule, Dynamic, DYNAMIC = Dynamic }

	[Flags]
	public enum ModuleAttributeType { SysModule = 1, NoView = 2, NoStepIn = 4, ViewOnly = 8, ReadOnly = 16 }

	public enum RobSymbolType { Undefined, Proc, Func, Trap }

	public enum LoadState { None, Loaded }

	public enum ModuleStates { ModDefault, Changed }

	/// <summary>URLs: DclBase.ControllerUrl + "/RAPID/" + task [+ "/" + module [+ "/" + routine]].</summary>
	internal static class RapidUrl
	{
		/// <summary>The parts after "RAPID" (a URL without it counts from its start).</summary>
		public static string[] Parts(string url)
		{
			string[] p = url.Trim('/').Split('/');
			int i = Array.FindIndex(p, s => string.Equals(s, "RAPID", StringComparison.OrdinalIgnoreCase));
			string[] r = new string[p.Length - i - 1];
			Array.Copy(p, i + 1, r, 0, r.Length);
			return r;
		}

		public static string Of(params string[] parts)
		{
			return DclBase.ControllerUrl + "/RAPID/" + string.Join("/", parts);
		}

		public static GeneralException NotFound(string what)
		{
			return new GeneralException((int)ReturnCodeRobAPI.InvalidArgument, "Find", "Rapid", what + " not found");
		}
	}

	public class TaskInfo
	{
		internal TaskInfo(string name) { Name = name; }

		public string Name { get; private set; }

		/// <summary>
		/// Always Normal in this stub, where the controller reports the task's configured type,
		/// which may be Static or SemiStatic.
		/// </summary>
		public TaskType Type { get { return TaskType.Normal; } }

		public string Url { get { return RapidUrl.Of(Name); } }

		public static TaskInfo CreateFromUrl(string url) { return new TaskInfo(RapidUrl.Parts(url)[0]); }

		internal TaskState State
		{
			get
			{
				TaskState t = ControllerStore.FindTask(Name);
				if (t == null)
					throw RapidUrl.NotFound("Task " + Name);
				return t;
			}
		}
	}

	/// <summary>A module's header flags, read from its MODULE line.</summary>
	public class ModuleAttributes
	{
		internal ModuleAttributes(ModuleText m)
		{
			string head = string.Empty;
			foreach (string row in m.Rows)
				if (row.TrimStart().StartsWith("MODULE ", StringComparison.OrdinalIgnoreCase)) { head = row.ToUpperInvariant(); break; }
			int i = head.IndexOf('(');
			string a = i < 0 ? string.Empty : head.Substring(i);
			SysModule = a.Contains("SYSMODULE") || (i < 0 && m.IsSystem);
			NoView = a.Contains("NOVIEW");
			NoStepIn = a.Contains("NOSTEPIN");
			ViewOnly = a.Contains("VIEWONLY");
			ReadOnly = a.Contains("READONLY");
		}

		public bool SysModule { get; private set; }
		public bool NoView { get; private set; }
		public bool NoStepIn { get; private set; }
		public bool ViewOnly { get; private set; }
		public bool ReadOnly { get; private set; }
		/// <summary>
		/// Always false in this stub, where the controller reports whether the module is stored
		/// encoded.
		/// </summary>
		public bool Encoded { get { return false; } }
	}

	public class ModuleInfo
	{
		internal ModuleInfo(TaskInfo task, string name) { TaskInfo = task; Name = name; }

		public ModuleInfo(ModuleInfo info) : this(info.TaskInfo, info.Name) { }

		public ModuleInfo(RobSymbolDynamic symbol) : this(CreateFromUrl(symbol.Url)) { }

		public static ModuleInfo CreateFromUrl(string url)
		{
			string[] p = RapidUrl.Parts(url);
			return new ModuleInfo(new TaskInfo(p[0]), p[1]);
		}

		public string Name { get; private set; }

		public TaskInfo TaskInfo { get; private set; }

		public string Url { get { return RapidUrl.Of(TaskInfo.Name, Name); } }

		/// <summary>The URL of the module's task.</summary>
		public string DomainPath { get { return TaskInfo.Url; } }

		internal ModuleText Text
		{
			get
			{
				ModuleText m = TaskInfo.State.FindModule(Name);
				if (m == null)
					throw RapidUrl.NotFound("Module " + Name);
				return m;
			}
		}

		ModuleAttributes Attr { get { return new ModuleAttributes(Text); } }

		public ModuleType Type { get { return Attr.SysModule ? ModuleType.SystemModule : ModuleType.ProgramModule; } }

		/// <summary>Changed since it was loaded or saved.</summary>
		public bool IsChanged { get { return Text.ChangeCount != Text.SavedChangeCount; } }

		/// <summary>
		/// Always false in this stub, as with Encoded, where the controller reports encoded
		/// modules.
		/// </summary>
		public bool IsEncoded { get { return false; } }
		public bool IsNoView { get { return Attr.NoView; } }
		public bool IsNoStepIn { get { return Attr.NoStepIn; } }
		public bool IsReadOnly { get { return Attr.ReadOnly; } }
		public bool IsViewOnly { get { return Attr.ViewOnly; } }
	}

	public class RoutineInfo : SymbolInfo
	{
		public RoutineInfo(string name, ModuleInfo module, SymbolType type) : base(name, module.Url + "/" + name, type)
		{
			ModuleInfo = module;
		}

		public RoutineInfo(string name, ModuleInfo module) : this(name, module, KindOf(name, module)) { }

		public RoutineInfo(RoutineInfo info) : this(info.Name, info.ModuleInfo, info.Type) { }

		public static RoutineInfo CreateFromUrl(string url)
		{
			string[] p = RapidUrl.Parts(url);
			return new RoutineInfo(p[2], new ModuleInfo(new TaskInfo(p[0]), p[1]));
		}

		static SymbolType KindOf(string name, ModuleInfo module)
		{
			RoutineSpan r = RapidParser.FindRoutine(module.Text, name);
			if (r == null)
				throw RapidUrl.NotFound("Routine " + name);
			return r.Kind == "FUNC" ? SymbolType.Functions : r.Kind == "TRAP" ? SymbolType.Traps : SymbolType.Procedure;
		}

		public ModuleInfo ModuleInfo { get; private set; }
	}

	public class SymbolInfo
	{
		public SymbolInfo(string name, string url, SymbolType type)
		{
			Name = name;
			Url = url;
			Type = type;
		}

		public string Name { get; private set; }
		public string Url { get; private set; }
		public SymbolType Type { get; private set; }
		public string SymbolUrl { get { return Url; } }

		/// <summary>The URL of the module that holds the symbol (the module itself for a module).</summary>
		public string ModuleUrl
		{
			get
			{
				string[] p = RapidUrl.Parts(Url);
				return RapidUrl.Of(p[0], p[1]);
			}
		}
	}

	/// <summary>A range of a module's text; rows and columns are 1-based, the end column inclusive, -1 the row's end.</summary>
	public class TextPos
	{
		public TextPos() { }

		public TextPos(int startRow, int startColumn, int endRow, int endColumn) : this(null, startRow, startColumn, endRow, endColumn) { }

		public TextPos(ModuleInfo module, int startRow, int startColumn, int endRow, int endColumn)
		{
			ModuleInfo = module;
			Init(startRow, startColumn, endRow, endColumn);
		}

		public static TextPos Empty { get { return new TextPos(); } }

		/// <summary>Two ranges are equal when they span the same rows and columns (so any empty range equals Empty).</summary>
		public static bool operator ==(TextPos a, TextPos b)
		{
			return ReferenceEquals(a, b) || !ReferenceEquals(a, null) && !ReferenceEquals(b, null) && Key(a.StartRow, a.StartColumn) == Key(b.StartRow, b.StartColumn) && Key(a.EndRow, a.EndColumn) == Key(b.EndRow, b.EndColumn);
		}

		public static bool operator !=(TextPos a, TextPos b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj as TextPos; }
		public override int GetHashCode() { return Key(StartRow, StartColumn).GetHashCode(); }

		public void Init(int startRow, int startColumn, int endRow, int endColumn)
		{
			StartRow = startRow;
			StartColumn = startColumn;
			EndRow = endRow;
			EndColumn = endColumn;
		}

		public ModuleInfo ModuleInfo { get; set; }
		public int StartRow { get; set; }
		public int StartColumn { get; set; }
		public int EndRow { get; set; }
		public int EndColumn { get; set; }

		/// <summary>Whether this range lies within ext; strict excludes ext's first and last position.</summary>
		public bool IsInExtension(TextPos ext, bool strict)
		{
			if (ext == null || ext.StartRow <= 0)
				return false;
			long s = Key(StartRow, StartColumn), e = Key(EndRow, EndColumn), es = Key(ext.StartRow, ext.StartColumn), ee = Key(ext.EndRow, ext.EndColumn);
			return strict ? s > es && e < ee : s >= es && e <= ee;
		}

		static long Key(int row, int col) { return (long)row * 100000 + (col < 0 ? 99999 : col); }
	}

	/// <summary>Where the task's program pointer is.</summary>
	public class ProgramPointer
	{
		public ProgramPointer(TextPos position, RoutineInfo routine, uint tick, RobExecutionType type)
		{
			Position = position;
			Routine = routine;
			Tick = tick;
			Type = type;
		}

		public TextPos Position { get; private set; }
		public RoutineInfo Routine { get; private set; }
		public uint Tick { get; private set; }
		public RobExecutionType Type { get; private set; }
		public ModuleInfo Module { get { return Position.ModuleInfo; } }
	}

	/// <summary>Where the task's motion pointer is.</summary>
	public class MotionPointer : ProgramPointer
	{
		public MotionPointer(TextPos position, RoutineInfo routine, uint tick) : base(position, routine, tick, RobExecutionType.Motion) { }
	}
}
