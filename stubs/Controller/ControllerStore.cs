// Stand-in for the robot controller's memory (the device itself is not part of this program).
// One controller per process: the tasks and the RAPID text of their modules, loaded at first use from a folder
// that stands for the controller's disk. The setting CONTROLLER_DISK names that folder; without it, the folder
// ControllerDisk beside the stubs assembly is used. Each sub-folder but HOME is a task whose .mod/.prg files are
// program modules and whose .sys files are system modules; HOME is where programs and modules are saved and loaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>One module's text, as rows without their line ends.</summary>
    internal sealed class ModuleText
    {
        public string Name;
        public List<string> Rows = new List<string>();
        public string FileName;
        public bool IsSystem;
        public int ChangeCount;
        public int SavedChangeCount;
        public TaskState Task;
    }

    /// <summary>One task of the controller: its program's modules and its pointers.</summary>
    internal sealed class TaskState
    {
        public string Name;
        public string ProgramName = string.Empty;
        public List<ModuleText> Modules = new List<ModuleText>();
        public int Number;
        public Pointer PP, MP;
        public uint Tick;
        public Pointer Before;            // the PP kept while a routine is called at user level
        public bool AtUserLevel;
        // The stand-in robot's position: Go To Position sets it, Modify Position reads it. No kinematics: joints stay.
        public string RobTarget = "[[500,0,600],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]";
        public string JointTarget = "[[0,0,0,0,30,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]]";
        public Rapid.Task.ProgramChangeHandler ProgramChange;
        public Rapid.Task.PCPChangeHandler PCPChange;
        public Rapid.Task.MotionPointerChangeHandler MotionPointerChange;

        public string RobTargetText() { return RobTarget; }

        public string JointTargetText() { return JointTarget; }

        public ModuleText FindModule(string name)
        {
            return Modules.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>A program or motion pointer: the statement row as an offset from its routine's header.</summary>
    internal sealed class Pointer
    {
        public ModuleText Module;
        public string Routine;
        public int Offset;
    }

    internal static class ControllerStore
    {
        public const string DiskSetting = "CONTROLLER_DISK";
        static List<TaskState> _tasks;
        static string _disk;

        /// <summary>The folder that stands for the controller's disk.</summary>
        public static string Disk
        {
            get
            {
                if (_disk == null)
                {
                    string dir = Environment.GetEnvironmentVariable(DiskSetting);
                    if (string.IsNullOrEmpty(dir))
                        dir = Path.Combine(Path.GetDirectoryName(typeof(ControllerStore).Assembly.Location), "ControllerDisk");
                    _disk = Path.GetFullPath(dir);
                }
                return _disk;
            }
        }

        public static string Home { get { return Path.Combine(Disk, "HOME"); } }

        /// <summary>A controller path as a path of this machine (without a "ctrl:" prefix).</summary>
        public static string OsPath(string path)
        {
            return path.StartsWith("ctrl:", StringComparison.OrdinalIgnoreCase) ? path.Substring(5) : path;
        }

        public static List<TaskState> Tasks
        {
            get
            {
                if (_tasks == null)
                    _tasks = Load();
                return _tasks;
            }
        }

        /// <summary>Raised after a module's text has changed (Module.SetText); the tasks turn it into their events.</summary>
        public static event Action<ModuleText> TextChanged;

        public static void ModuleTextChanged(ModuleText m)
        {
            m.ChangeCount++;
            Action<ModuleText> h = TextChanged;
            if (h != null)
                h(m);
        }

        public static TaskState FindTask(string name)
        {
            return Tasks.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Reads the text of a module file into rows.</summary>
        public static ModuleText ReadModuleFile(string path)
        {
            var m = new ModuleText();
            m.FileName = path;
            m.IsSystem = string.Equals(Path.GetExtension(path), ".sys", StringComparison.OrdinalIgnoreCase);
            m.Rows.AddRange(File.ReadAllText(path).Replace("\r\n", "\n").TrimEnd('\n').Split('\n'));
            m.Name = Path.GetFileNameWithoutExtension(path);
            foreach (string row in m.Rows)
            {
                string t = row.Trim();
                if (t.StartsWith("MODULE ", StringComparison.OrdinalIgnoreCase))
                {
                    m.Name = t.Substring(7).Trim().Split(' ', '(', '\t')[0];
                    break;
                }
            }
            return m;
        }

        /// <summary>Reads the disk named now, as at start: modules, pointers and robot position, in the same task objects, which forget their subscribers.</summary>
        internal static void Reload()
        {
            _disk = null;
            Jogging.Reset();
            foreach (TaskState fresh in Load())
            {
                TaskState t = FindTask(fresh.Name);
                t.Modules = fresh.Modules;
                t.Modules.ForEach(m => m.Task = t);
                t.ProgramName = fresh.ProgramName;
                t.PP = fresh.PP;
                t.MP = fresh.MP;
                t.Before = null;
                t.AtUserLevel = false;
                t.RobTarget = fresh.RobTarget;
                t.JointTarget = fresh.JointTarget;
                t.ProgramChange = null;
                t.PCPChange = null;
                t.MotionPointerChange = null;
            }
        }

        static List<TaskState> Load()
        {
            var tasks = new List<TaskState>();
            Directory.CreateDirectory(Home);
            foreach (string dir in Directory.GetDirectories(Disk).OrderBy(d => d, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(dir);
                if (name == "HOME")
                    continue;
                var task = new TaskState { Name = name, Number = tasks.Count + 1 };
                foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                {
                    string ext = Path.GetExtension(file).ToLowerInvariant();
                    if (ext == ".pgf")
                        task.ProgramName = Path.GetFileNameWithoutExtension(file);
                    else if (ext == ".mod" || ext == ".prg" || ext == ".sys")
                    {
                        ModuleText m = ReadModuleFile(file);
                        m.Task = task;
                        task.Modules.Add(m);
                    }
                }
                // A program at start has its program pointer on the first statement of its entry routine.
                foreach (ModuleText m in task.Modules.Where(x => !x.IsSystem))
                {
                    RoutineSpan main = RapidParser.FindRoutine(m, "main");
                    if (main != null && task.PP == null)
                        task.PP = task.MP = new Pointer { Module = m, Routine = main.Name, Offset = main.FirstStatementRow - main.HeaderRow };
                }
                tasks.Add(task);
            }
            return tasks;
        }
    }
}
