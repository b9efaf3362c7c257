// Stand-in for the controller's motion side: mechanical units, jogging settings and the robot's current position, configuration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Controllers.MotionDomain;
using DRAVEVIO.Robotics.Controllers.RapidDomain;

namespace DRAVEVIO.Robotics.Controllers.MotionDomain
{
	public enum MechanicalUnitType { Robot, ROBOT = Robot, Single, TCPRobot }
}

namespace DRAVEVIO.Robotics.Dcl.Motion
{
	public enum MotionModeType { Cartesian, Axis1To3, Axis4To6 }

	public enum ModalPayloadActive { ACTIVEPAYLOAD, TOTALLOAD }

	public enum RobNonMotionExecutionMode { MotionExecution, NonMotionExecution }

	public delegate void MechUnitDataEventHandler(object sender, EventArgs e);

	/// <summary>One robot per task: ROB_n moves task n.</summary>
	public class MechUnitInfo
	{
		internal MechUnitInfo(TaskState task) { Task = task; }

		internal TaskState Task { get; private set; }
		public string Name { get { return "ROB_" + Task.Number; } }
		public MechanicalUnitType Type { get { return MechanicalUnitType.Robot; } }
	}

	public class MechUnit : IDisposable
	{
		readonly MechUnitInfo _info;

		public MechUnit(MechUnitInfo info) { _info = info; }

		public string Task { get { return _info.Task.Name; } }

		/// <summary>The robot base stands at the world origin.</summary>
		public Pose BaseFrame { get { return Pose.Identity; } }

		public void Dispose() { }
	}

	public class Motion : IDisposable
	{
		public MechUnitInfo[] MechUnits { get { return ControllerStore.Tasks.Select(t => new MechUnitInfo(t)).ToArray(); } }

		public RobNonMotionExecutionMode RobNonMotionExecutionMode { get { return RobNonMotionExecutionMode.MotionExecution; } }

		public void Dispose() { }
	}
}

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>Jogging settings of the one pendant: the active unit, tool, work object, payload, and go-to-position.</summary>
	public class Jogging : IDisposable
	{
		static TaskState _active;
		static readonly Dictionary<string, string[]> _frames = new Dictionary<string, string[]>();
		static EventHandler _unitChanged;

		Jogging() { }

		public static Jogging CreateDclJogging() { return new Jogging(); }

		/// <summary>Back to the first task's unit and the default frames, as at start.</summary>
		internal static void Reset()
		{
			_active = null;
			_frames.Clear();
		}

		static TaskState Active { get { return _active ?? (_active = ControllerStore.Tasks[0]); } }

		/// <summary>tool, wobj and load names of a task's unit; the defaults until a test or the view changes them.</summary>
		static string[] Frames(TaskState t)
		{
			string[] f;
			if (!_frames.TryGetValue(t.Name, out f))
				_frames[t.Name] = f = new[] { "tool0", "wobj0", "load0" };
			return f;
		}

		public Motion.MechUnitInfo ActiveMechUnit { get { return new Motion.MechUnitInfo(Active); } }
		public string ActiveTool { get { return Frames(Active)[0]; } set { Frames(Active)[0] = value; } }
		public string ActiveWorkObject { get { return Frames(Active)[1]; } set { Frames(Active)[1] = value; } }
		public string ActivePayLoad { get { return Frames(Active)[2]; } }
		public string TotalPayLoad { get { return Frames(Active)[2]; } }
		public Motion.ModalPayloadActive ModalPayloadMode { get { return Motion.ModalPayloadActive.ACTIVEPAYLOAD; } }
		public Motion.MotionModeType ActiveMotionMode { get; set; }

		/// <summary>The robot's current position (robtarget text) of the active unit.</summary>
		public string CurrentPosition { get { return Active.RobTarget; } }

		public event EventHandler ActiveMechUnitChanged { add { _unitChanged += value; } remove { _unitChanged -= value; } }
		public event Motion.MechUnitDataEventHandler ActiveMechUnitDataChanged { add { } remove { } }

		/// <summary>Makes the unit of the task active; returns its name when it changed, else an empty string.</summary>
		public string SetLatestActiveMechUnitForTask(string task)
		{
			TaskState t = ControllerStore.FindTask(task);
			if (t == null || t == Active)
				return string.Empty;
			_active = t;
			EventHandler h = _unitChanged;
			if (h != null)
				h(this, EventArgs.Empty);
			return "ROB_" + t.Number;
		}

		/// <summary>Moves the robot: its current position becomes the target (a robtarget text).</summary>
		public void StartGoToPosition(string target)
		{
			RobTarget r = new RobTarget();
			r.FillFromString(target);
			Active.RobTarget = r.ToString();
		}

		public void StopGoToPosition() { }

		public void Dispose() { }
	}

	/// <summary>The configuration: "path = value" lines of config.cfg in the disk folder, paths after /CONFIG/.</summary>
	internal static class CfgFile
	{
		static Dictionary<string, string> _values;

		public static Dictionary<string, string> Values
		{
			get
			{
				if (_values == null)
				{
					_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					string file = Path.Combine(ControllerStore.Disk, "config.cfg");
					if (File.Exists(file))
						foreach (string line in File.ReadAllLines(file))
						{
							int i = line.IndexOf('=');
							if (i > 0 && !line.StartsWith("#"))
								_values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
						}
				}
				return _values;
			}
		}

		public static string Key(string url)
		{
			int i = url.IndexOf("/CONFIG/", StringComparison.OrdinalIgnoreCase);
			return (i < 0 ? url : url.Substring(i + 8)).Trim('/');
		}
	}

	/// <summary>Lists the configuration entries under a URL.</summary>
	public class ObjectBrowser : IDisposable
	{
		public string Url { get; set; }

		public void GetChildren(ref Rapid.RobObjectInfo[] children)
		{
			string key = CfgFile.Key(Url) + "/";
			children = CfgFile.Values.Keys.Where(k => k.StartsWith(key, StringComparison.OrdinalIgnoreCase))
				.Select(k => k.Substring(key.Length).Split('/')[0]).Distinct(StringComparer.OrdinalIgnoreCase)
				.Select(n => new Rapid.RobObjectInfo { Name = n }).ToArray();
		}

		public void Dispose() { }
	}
}

namespace DRAVEVIO.Robotics.Dcl.Cfg
{
	public class Cfg : IDisposable
	{
		/// <summary>The value at the URL, or an empty string when the configuration has none.</summary>
		public void ReadData(string url, out string value)
		{
			if (!CfgFile.Values.TryGetValue(CfgFile.Key(url), out value))
				value = string.Empty;
		}

		public void Dispose() { }
	}
}
