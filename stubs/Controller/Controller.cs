// Stand-in for the robot controller's client object: state, operating mode, mastership, user rights, environment.
using System;
using System.Collections.Generic;
using System.IO;

namespace DRAVEVIO.Robotics.Dcl
{
	/// <summary>Resources that mastership is asked for; rap and Rapid are one.</summary>
	public enum MastershipResource { Edit, Rapid, rap = Rapid, RapidEditSetStart, RapidWorkspace, Config }

	/// <summary>User rights the view asks for.</summary>
	public enum UASGrant { Backup, Debug, Execution, Load, Modification, TextEdit, CurrentValue }

	/// <summary>User levels of the pendant's settings, compared by name.</summary>
	public enum UASViewLevelTypes { Standard, INEXPERIENCED, Active, MAN }

	/// <summary>Which tasks the task panel setting shows.</summary>
	public enum TaskPanelSetting { Normal, All, AllTasks = All }

	/// <summary>The host's question whether the program may start: the view answers ReadyToExecute.</summary>
	public class StartMessage
	{
		public bool ButtonCursorVisible { get; set; }
		public bool ReadyToExecute { get; set; }
	}

	/// <summary>A granted user right; null stands for denied.</summary>
	public class Grant
	{
		internal Grant(string name) { Name = name; }

		public string Name { get; private set; }
	}

	/// <summary>The controller. Every instance shares the one state; tests change it through the static switches.</summary>
	public class Controller : IDisposable
	{
		public enum StateType { NotDefined, Init, MotorsOn, MotorsOff, GuardStop, EmergencyStop, SystemFailure, Fail = SystemFailure, IFUI_SYSTEM_FAILURE = SystemFailure }

		public enum OperatingModeType { NotDefined, Undefined = NotDefined, Init, Automatic, Auto = Automatic, AutoChange, Manual, ModeManual = Manual, ManualFullSpeed, Limited, MotorsOff, Motors_Off = MotorsOff, RAPIDExecution, SysTest }

		public enum MastershipType { Rapid = MastershipResource.Rapid, Config = MastershipResource.Config }

		public class StateTypeArgs : EventArgs
		{
			public StateTypeArgs(StateType state) { State = state; }
			public StateType State { get; private set; }
		}

		public class OperatingModeTypeArgs : EventArgs
		{
			public OperatingModeTypeArgs(OperatingModeType mode) { OperatingMode = mode; }
			public OperatingModeType OperatingMode { get; private set; }
		}

		/// <summary>RequestType true: another client took mastership; false: it is free again.</summary>
		public class MastershipPrivilegesArgs : EventArgs
		{
			public MastershipPrivilegesArgs(bool taken) { RequestType = taken; }
			public bool RequestType { get; private set; }
		}

		public delegate void StateChangeHandler(object sender, StateTypeArgs e);
		public delegate void OperatingModeChangeHandler(object sender, OperatingModeTypeArgs e);
		public delegate void MastershipPrivilegesHandler(object sender, MastershipPrivilegesArgs e);

		static StateType _state = StateType.MotorsOff;
		static OperatingModeType _mode = OperatingModeType.Manual;
		static bool _masterFree = true;
		static readonly Dictionary<MastershipResource, int> _held = new Dictionary<MastershipResource, int>();
		static StateChangeHandler _stateChange;
		static OperatingModeChangeHandler _modeChange;
		static MastershipPrivilegesHandler _masterChange;

		/// <summary>Switch: the controller state; setting it raises StateChange.</summary>
		public static StateType CurrentState
		{
			get { return _state; }
			set { _state = value; StateChangeHandler h = _stateChange; if (h != null) h(null, new StateTypeArgs(value)); }
		}

		/// <summary>Switch: the operating mode (manual at start); setting it raises OperatingModeChange.</summary>
		public static OperatingModeType CurrentOperatingMode
		{
			get { return _mode; }
			set { _mode = value; OperatingModeChangeHandler h = _modeChange; if (h != null) h(null, new OperatingModeTypeArgs(value)); }
		}

		/// <summary>Switch: false when another client holds mastership; RequestMaster is then refused.</summary>
		public static bool MastershipAvailable
		{
			get { return _masterFree; }
			set
			{
				_masterFree = value;
				if (!value)
					_held.Clear();
				MastershipPrivilegesHandler h = _masterChange;
				if (h != null) h(null, new MastershipPrivilegesArgs(!value));
			}
		}

		/// <summary>Switch: false denies every user right.</summary>
		public static bool RightsGranted = true;

		public StateType State { get { return _state; } }

		public OperatingModeType OperatingMode { get { return _mode; } }

		public event StateChangeHandler StateChange { add { _stateChange += value; } remove { _stateChange -= value; } }

		public event OperatingModeChangeHandler OperatingModeChange { add { _modeChange += value; } remove { _modeChange -= value; } }

		public event MastershipPrivilegesHandler MasterShipOtherClient { add { _masterChange += value; } remove { _masterChange -= value; } }

		/// <summary>Takes mastership; requests nest, each needs its release.</summary>
		public void RequestMaster(MastershipResource resource)
		{
			if (!_masterFree)
				throw new GeneralException((int)Rapid.ReturnCodeRobAPI.MastershipRejected, "RequestMaster", "Controller", "Mastership held by another client");
			int n;
			_held.TryGetValue(resource, out n);
			_held[resource] = n + 1;
		}

		public void ReleaseMaster(MastershipResource resource)
		{
			ReleaseMaster(resource, false);
		}

		/// <summary>Releases one request, or every request on the resource when all is true.</summary>
		public void ReleaseMaster(MastershipResource resource, bool all)
		{
			int n;
			if (_held.TryGetValue(resource, out n))
				_held[resource] = all ? 0 : Math.Max(0, n - 1);
		}

		public bool IsMaster(MastershipResource resource)
		{
			int n;
			return _held.TryGetValue(resource, out n) && n > 0;
		}

		public Grant CheckUASRights(UASGrant grant)
		{
			return CheckUASRights(grant.ToString());
		}

		public Grant CheckUASRights(string grant)
		{
			return RightsGranted ? new Grant(grant) : null;
		}

		/// <summary>Only HOME is known: the HOME folder of the disk.</summary>
		public void GetEnvVariable(string name, ref string value)
		{
			value = new FileSystem().GetEnvironmentVariable(name);
		}

		/// <summary>The system path is HOME; drive is the root of the disk folder.</summary>
		public void GetSystemPath(ref string path, ref string drive)
		{
			path = ControllerStore.Home;
			drive = Path.GetPathRoot(path);
		}

		public void Dispose() { }
	}

	/// <summary>The controller's file system: the disk folder on this machine.</summary>
	public class FileSystem : IDisposable
	{
		public string GetEnvironmentVariable(string name)
		{
			if (name != "HOME")
				throw new GeneralException((int)Rapid.ReturnCodeRobAPI.InvalidArgument, "GetEnvironmentVariable", "FileSystem", "Unknown variable " + name);
			return ControllerStore.Home;
		}

		public bool DirectoryExists(string path) { return Directory.Exists(path); }

		public bool FileExists(string path) { return File.Exists(path); }

		/// <summary>Whether name exists (file or folder) in folder path; a missing folder is CantOpenControlFile.</summary>
		public bool FileInfoExist(string path, string name)
		{
			if (!Directory.Exists(path))
				throw new GeneralException((int)Rapid.ReturnCodeRobAPI.CantOpenControlFile, "FileInfoExist", "FileSystem", "No folder " + path);
			string p = Path.Combine(path, name);
			return File.Exists(p) || Directory.Exists(p);
		}

		public void RemoveDirectory(string path) { Directory.Delete(path, true); }

		public void RemoveFile(string path) { File.Delete(path); }

		public void Dispose() { }
	}
}
