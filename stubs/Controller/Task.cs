// Stand-in for a controller task: its program's modules, files, program and motion pointers, and their events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public enum RobExecutionType
	{
		NotDefined, Program, Main = Program, Service, ServiceRoutine = Service, TaskService = Service,
		Trap, ForwardInTrap, RestartProgram, Trouble, Forever, Motion
	}

	public enum RobExecutionLevel { Normal, ServiceRoutine }

	public enum ExecutionState { Unavailable, Stopped, Running, Moving }

	public enum TaskMotionState { Independent, InSync, Forward }

	public enum LoadMode { AddLast, AddReplace, Replace, ReplaceSilent }

	public partial class Task : IDisposable
	{
		public enum ProgramChangeType { ModuleChanged, ModuleReloaded, ModuleLoaded, ModuleUnloaded, ProgramNameChanged, ProgramLoaded, ProgramUnloaded }

		/// <summary>Which module a program change is about.</summary>
		public struct RapidModuleChangeInfo
		{
			public RapidModuleChangeInfo(string name) { Name = name; }
			public string Name { get; private set; }
		}

		public class ProgramArgs : EventArgs
		{
			public ProgramArgs(RapidModuleChangeInfo changeInfo, ProgramChangeType type, DateTime time)
			{
				ChangeInfo = changeInfo;
				Type = type;
				Time = time;
			}

			public RapidModuleChangeInfo ChangeInfo { get; private set; }
			public ProgramChangeType Type { get; private set; }
			public DateTime Time { get; private set; }
		}

		/// <summary>A pointer change: PCPPos is null when the pointer is gone.</summary>
		public class PCPArgs : EventArgs
		{
			public PCPArgs(TextPos position, RoutineInfo routine, RobExecutionType type, DateTime time, uint tick)
			{
				PCPPos = position;
				Routine = routine;
				Type = type;
				Time = time;
				Tick = tick;
			}

			public TextPos PCPPos { get; private set; }
			public RoutineInfo Routine { get; private set; }
			public RobExecutionType Type { get; private set; }
			public DateTime Time { get; private set; }
			public uint Tick { get; private set; }
		}

		public class ExecutionStateArgs : EventArgs
		{
			public ExecutionStateArgs(ExecutionState state) { ExecutionState = state; }
			public ExecutionState ExecutionState { get; private set; }
		}

		public delegate void ProgramChangeHandler(object sender, ProgramArgs e);
		public delegate void PCPChangeHandler(object sender, PCPArgs e);
		public delegate void MotionPointerChangeHandler(object sender, PCPArgs e);
		public delegate void ExecutionStateChangeHandler(object sender, ExecutionStateArgs e);

		internal const int NoMotionPointer = -1073445883;
		internal const string EntryRoutine = "main";

		static Task()
		{
			ControllerStore.TextChanged += m => RaiseProgramChange(m.Task, ProgramChangeType.ModuleReloaded, m.Name);
		}

		readonly TaskState _t;

		public Task(TaskInfo info)
		{
			_t = info.State;
			Info = new TaskInfo(_t.Name);
		}

		public TaskInfo Info { get; private set; }
		public string Name { get { return _t.Name; } }
		public TaskType Type { get { return TaskType.Normal; } }
		public int Number { get { return _t.Number; } }
		/// <summary>
		/// Always true in this stub, where the controller gives false for a task that moves no
		/// mechanical unit.
		/// </summary>
		public bool Motion { get { return true; } }

		/// <summary>Each task moves one robot, ROB_n for task number n.</summary>
		public string[] MechUnits { get { return new[] { "ROB_" + _t.Number }; } }

		/// <summary>
		/// Always Stopped in this stub, where the controller reports whether the task is running.
		/// </summary>
		public ExecutionState ExecutionState { get { return ExecutionState.Stopped; } }
		public RobExecutionType ExecutionType { get { return _t.AtUserLevel ? RobExecutionType.ServiceRoutine : RobExecutionType.Main; } }
		public RobExecutionLevel ExecutionLevel { get { return _t.AtUserLevel ? RobExecutionLevel.ServiceRoutine : RobExecutionLevel.Normal; } }
		/// <summary>
		/// Fixed to Independent in this stub, as is MotionPointerState, where the controller
		/// reports the task's synchronization state.
		/// </summary>
		public TaskMotionState MotionState { get { return TaskMotionState.Independent; } }
		public TaskMotionState MotionPointerState { get { return TaskMotionState.Independent; } }

		public string ProgramName
		{
			get { return _t.ProgramName; }
			set
			{
				_t.ProgramName = value;
				RaiseProgramChange(_t, ProgramChangeType.ProgramNameChanged, null);
			}
		}

		public bool ProgramExist { get { return _t.ProgramName.Length > 0 || ProgramModules.Any(); } }

		public ModuleInfo[] Modules { get { return _t.Modules.Select(m => new ModuleInfo(Info, m.Name)).ToArray(); } }

		IEnumerable<ModuleText> ProgramModules { get { return _t.Modules.Where(m => !new ModuleAttributes(m).SysModule); } }

		public event ProgramChangeHandler ProgramChange { add { _t.ProgramChange += value; } remove { _t.ProgramChange -= value; } }
		public event PCPChangeHandler PCPChange { add { _t.PCPChange += value; } remove { _t.PCPChange -= value; } }
		public event MotionPointerChangeHandler MotionPointerChange { add { _t.MotionPointerChange += value; } remove { _t.MotionPointerChange -= value; } }
		/// <summary>
		/// Handlers are dropped, so this event is never raised in this stub, where the controller
		/// raises it when execution starts or stops.
		/// </summary>
		public event ExecutionStateChangeHandler ExecutionStateChange { add { } remove { } }

		public ProgramPointer ProgramPointer
		{
			get
			{
				TextPos p = Place(_t.PP);
				if (p == null)
					throw new GeneralException((int)(ProgramExist ? ReturnCodeRobAPI.NoProgramPointer : ReturnCodeRobAPI.NoProgram), "ProgramPointer", Name, "No program pointer");
				return new ProgramPointer(p, new RoutineInfo(_t.PP.Routine, p.ModuleInfo), _t.Tick, _t.AtUserLevel ? RobExecutionType.Service : RobExecutionType.Program);
			}
		}

		public MotionPointer MotionPointer
		{
			get
			{
				TextPos p = Place(_t.MP);
				if (p == null)
					throw new GeneralException(NoMotionPointer, "MotionPointer", Name, "No motion pointer");
				return new MotionPointer(p, new RoutineInfo(_t.MP.Routine, p.ModuleInfo), _t.Tick);
			}
		}

		/// <summary>The statement row of a pointer, or null when the pointer or its routine is gone.</summary>
		TextPos Place(Pointer p)
		{
			if (p == null || !_t.Modules.Contains(p.Module))
				return null;
			RoutineSpan r = RapidParser.FindRoutine(p.Module, p.Routine);
			int row = r == null ? 0 : r.HeaderRow + p.Offset;
			if (r == null || row > r.EndRow)
				return null;
			string text = p.Module.Rows[row - 1];
			int start = text.Length - text.TrimStart().Length + 1;
			return new TextPos(new ModuleInfo(Info, p.Module.Name), row, start, row, Math.Max(start, text.TrimEnd().Length));
		}

		/// <summary>Moves the program pointer (and the motion pointer with it) and raises both events.</summary>
		void SetPointer(ModuleText m, RoutineSpan r, int row)
		{
			_t.PP = m == null ? null : new Pointer { Module = m, Routine = r.Name, Offset = row - r.HeaderRow };
			_t.MP = _t.PP;
			_t.Tick++;
			RaisePointers();
		}

		/// <summary>
		/// Raises the pointer events after the call that moved the pointers has returned, as the controller's events
		/// arrive: posted to the caller's thread when it has a message loop.
		/// </summary>
		void RaisePointers()
		{
			System.Threading.SynchronizationContext ui = System.Threading.SynchronizationContext.Current;
			if (ui != null)
				ui.Post(delegate { RaisePointersNow(); }, null);
			else
				RaisePointersNow();
		}

		void RaisePointersNow()
		{
			TextPos p = Place(_t.PP);
			RoutineInfo ri = p == null ? null : new RoutineInfo(_t.PP.Routine, p.ModuleInfo);
			PCPChangeHandler h = _t.PCPChange;
			if (h != null)
				h(this, new PCPArgs(p, ri, _t.AtUserLevel ? RobExecutionType.Service : RobExecutionType.Program, DateTime.Now, _t.Tick));
			MotionPointerChangeHandler mh = _t.MotionPointerChange;
			if (mh != null)
				mh(this, new PCPArgs(p, ri, RobExecutionType.Motion, DateTime.Now, _t.Tick));
		}

		static void RaiseProgramChange(TaskState t, ProgramChangeType type, string module)
		{
			ProgramChangeHandler h = t.ProgramChange;
			if (h != null)
				h(null, new ProgramArgs(new RapidModuleChangeInfo(module), type, DateTime.Now));
		}

		/// <summary>The module that declares the routine, program modules first.</summary>
		ModuleText Holder(string routine, out RoutineSpan span)
		{
			foreach (ModuleText m in ProgramModules.Concat(_t.Modules))
			{
				span = RapidParser.FindRoutine(m, routine);
				if (span != null)
					return m;
			}
			span = null;
			return null;
		}

		/// <summary>PP to the first statement of the entry routine main.</summary>
		public void ResetPCP()
		{
			RoutineSpan r;
			ModuleText m = Holder(EntryRoutine, out r);
			if (m == null)
				throw new GeneralException((int)ReturnCodeRobAPI.NoProgram, "ResetPCP", Name, "No routine " + EntryRoutine);
			_t.AtUserLevel = false;
			SetPointer(m, r, r.FirstStatementRow);
		}

		public void SetPCPToRoutineByUrl(RoutineInfo routine)
		{
			ModuleText m = routine.ModuleInfo.Text;
			RoutineSpan r = RapidParser.FindRoutine(m, routine.Name);
			if (r == null)
				throw RapidUrl.NotFound("Routine " + routine.Name);
			SetPointer(m, r, r.FirstStatementRow);
		}

		/// <summary>PP to the statement at the position; a position outside every routine is refused.</summary>
		public void SetPCPToPosition(TextPos position)
		{
			ModuleText m = position.ModuleInfo.Text;
			RoutineSpan r = RapidParser.Routines(m).FirstOrDefault(s => s.HeaderRow <= position.StartRow && position.StartRow <= s.EndRow);
			if (r == null)
				throw new GeneralException((int)ReturnCodeRobAPI.ForceIllegalSourcePos, "SetPCPToPosition", Name, "Not inside a routine");
			SetPointer(m, r, Math.Max(position.StartRow, r.FirstStatementRow));
		}

		/// <summary>Calls a routine at user level: PP goes to it; AbortExecutionLevel brings the old PP back.</summary>
		public void SetToRoutineAtUserLevel(string routine)
		{
			RoutineSpan r;
			ModuleText m = Holder(routine, out r);
			if (m == null)
				throw RapidUrl.NotFound("Routine " + routine);
			if (!_t.AtUserLevel)
				_t.Before = _t.PP;
			_t.AtUserLevel = true;
			SetPointer(m, r, r.FirstStatementRow);
		}

		public void AbortExecutionLevel()
		{
			if (!_t.AtUserLevel)
				return;
			_t.AtUserLevel = false;
			_t.PP = _t.MP = _t.Before;
			_t.Tick++;
			RaisePointers();
		}

		void ClearPointers()
		{
			_t.PP = _t.MP = _t.Before = null;
			_t.AtUserLevel = false;
			_t.Tick++;
			RaisePointers();
		}

		/// <summary>Removes the program modules; system modules stay.</summary>
		public void UnloadProgram()
		{
			_t.Modules.RemoveAll(m => !new ModuleAttributes(m).SysModule);
			_t.ProgramName = string.Empty;
			ClearPointers();
			RaiseProgramChange(_t, ProgramChangeType.ProgramUnloaded, null);
		}

		/// <summary>A new program of one module with an empty main routine.</summary>
		public void NewDefaultProgram(string moduleName, string fileName)
		{
			_t.Modules.RemoveAll(m => !new ModuleAttributes(m).SysModule);
			if (_t.ProgramName.Length == 0)
				_t.ProgramName = moduleName;
			var mt = new ModuleText { Name = moduleName, FileName = Path.Combine(ControllerStore.Home, fileName), Task = _t };
			mt.Rows.AddRange(new[] { "MODULE " + moduleName, "\tPROC " + EntryRoutine + "()", "\tENDPROC", "ENDMODULE" });
			_t.Modules.Add(mt);
			ClearPointers();
			RaiseProgramChange(_t, ProgramChangeType.ProgramLoaded, null);
		}

		static ModuleText Read(string path)
		{
			path = ControllerStore.OsPath(path);
			if (!File.Exists(path))
				throw new GeneralException((int)ReturnCodeRobAPI.WorkFileMissing, "Load", "Task", "No file " + path);
			return ControllerStore.ReadModuleFile(path);
		}

		/// <summary>Loads a program file (.pgf: its &lt;Module&gt; entries name the module files beside it) in place of the program.</summary>
		public BuildStatusType LoadProgram(string path, LoadMode mode, bool build)
		{
			path = ControllerStore.OsPath(path);
			if (!File.Exists(path))
				throw new GeneralException((int)ReturnCodeRobAPI.WorkFileMissing, "LoadProgram", Name, "No file " + path);
			string dir = Path.GetDirectoryName(path);
			List<ModuleText> mods = Regex.Matches(File.ReadAllText(path), "<Module>(.*?)</Module>")
				.Cast<Match>().Select(x => Read(Path.Combine(dir, x.Groups[1].Value.Trim()))).ToList();
			_t.Modules.RemoveAll(m => !new ModuleAttributes(m).SysModule);
			foreach (ModuleText m in mods)
				Add(m);
			_t.ProgramName = Path.GetFileNameWithoutExtension(path);
			ClearPointers();
			RaiseProgramChange(_t, ProgramChangeType.ProgramLoaded, null);
			if (!build)
				return BuildStatusType.Successful;
			try { return Build(); }
			catch (GeneralException) { return BuildStatusType.Failed; }
		}

		/// <summary>An old-style program: one .prg module file that becomes the whole program.</summary>
		public void LoadS4Program(string path)
		{
			ModuleText m = Read(path);
			_t.Modules.RemoveAll(x => !new ModuleAttributes(x).SysModule);
			Add(m);
			_t.ProgramName = Path.GetFileNameWithoutExtension(m.FileName);
			ClearPointers();
			RaiseProgramChange(_t, ProgramChangeType.ProgramLoaded, null);
		}

		void Add(ModuleText m)
		{
			m.Task = _t;
			_t.Modules.Add(m);
		}

		/// <summary>Loads a module file; a module of that name is replaced, except with AddLast, which refuses it.</summary>
		public void LoadModule(string path, LoadMode mode)
		{
			ModuleText m = Read(path);
			if (RapidParser.Parse(m).Errors.Count > 0)
				throw new GeneralException((int)ReturnCodeRobAPI.TBasicParsingError, "LoadModule", Name, "Syntax errors in " + path);
			ModuleText old = _t.FindModule(m.Name);
			if (old != null && mode == LoadMode.AddLast)
				throw new GeneralException((int)ReturnCodeRobAPI.TPUSameFileName, "LoadModule", Name, "Module " + m.Name + " exists");
			if (old != null)
			{
				m.Task = _t;
				_t.Modules[_t.Modules.IndexOf(old)] = m;
			}
			else
				Add(m);
			RaiseProgramChange(_t, old != null ? ProgramChangeType.ModuleReloaded : ProgramChangeType.ModuleLoaded, m.Name);
		}

		public void DeleteModule(ModuleInfo module)
		{
			DeleteModule(module.Name);
		}

		public void DeleteModule(string module)
		{
			ModuleText m = _t.FindModule(module);
			if (m == null)
				throw RapidUrl.NotFound("Module " + module);
			_t.Modules.Remove(m);
			RaiseProgramChange(_t, ProgramChangeType.ModuleUnloaded, module);
		}

		/// <summary>Writes the program into the folder: its .pgf and each program module.</summary>
		public void SaveProgram(string path)
		{
			path = ControllerStore.OsPath(path);
			Directory.CreateDirectory(path);
			var pgf = new StringBuilder("<?xml version=\"1.0\" encoding=\"ISO-8859-1\" ?>\n<Program>\n");
			foreach (ModuleText m in ProgramModules)
			{
				string file = m.Name + (m.FileName == null ? ".mod" : Path.GetExtension(m.FileName));
				Write(m, Path.Combine(path, file));
				pgf.Append("\t<Module>").Append(file).Append("</Module>\n");
			}
			File.WriteAllText(Path.Combine(path, (_t.ProgramName.Length > 0 ? _t.ProgramName : Name) + ".pgf"), pgf.Append("</Program>\n").ToString());
		}

		/// <summary>Writes a module into the folder, in the file named.</summary>
		public void SaveModule(ModuleInfo module, string path, string fileName)
		{
			ModuleText m = module.Text;
			path = ControllerStore.OsPath(path);
			Directory.CreateDirectory(path);
			Write(m, Path.Combine(path, fileName));
		}

		static void Write(ModuleText m, string file)
		{
			File.WriteAllText(file, string.Join("\n", m.Rows) + "\n");
			m.FileName = file;
			m.SavedChangeCount = m.ChangeCount;
		}

		public void Dispose() { }
	}
}
