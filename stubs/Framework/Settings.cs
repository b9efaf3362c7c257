// Stand-in for the pendant's settings store: values live for the run of the program, shared by every instance.
using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.Tps.Settings
{
	/// <summary>The program editor's settings.</summary>
	public class FPEditorSysSettings : IDisposable
	{
		static bool _hideDeclarations, _showOnlyServiceRoutines;
		static string _programPath = string.Empty, _modulePath = string.Empty;

		public bool HideDeclarations { get { return _hideDeclarations; } set { _hideDeclarations = value; } }
		public bool ShowOnlyServiceRoutinies { get { return _showOnlyServiceRoutines; } set { _showOnlyServiceRoutines = value; } }
		/// <summary>The folder a program was last saved to.</summary>
		public string ProgramPath { get { return _programPath; } set { _programPath = value ?? string.Empty; } }
		/// <summary>The folder a module was last saved to.</summary>
		public string ModulePath { get { return _modulePath; } set { _modulePath = value ?? string.Empty; } }
		/// <summary>The configured folder for programs: the controller's HOME.</summary>
		public string ProgramDefaultPath { get { return ControllerStore.Home; } }
		public string ModuleDefaultPath { get { return ControllerStore.Home; } }

		/// <summary>Gives the default program folder; true when there is one.</summary>
		public bool UseProgramDefaultPath(ref string path) { path = ProgramDefaultPath; return path.Length > 0; }
		public bool UseModuleDefaultPath(ref string path) { path = ModuleDefaultPath; return path.Length > 0; }

		/// <summary>The values are kept in memory for the run; nothing to write.</summary>
		public void StoreSettings() { }
		public void Dispose() { }
	}

	/// <summary>The user's settings.</summary>
	public class FPUserSysSettings : IDisposable
	{
		static int _loadFileFilterIndex;

		public int LoadFileFilterIndex { get { return _loadFileFilterIndex; } set { _loadFileFilterIndex = value; } }
		public void Dispose() { }
	}

	/// <summary>The system settings file: values by section and key, empty when not set.</summary>
	public class TpsFPSystemSettings
	{
		static readonly Dictionary<string, string> Values = new Dictionary<string, string>();

		public TpsFPSystemSettings(string file) { }

		public string GetProperty(string section, string key)
		{
			string v;
			return Values.TryGetValue(section + "/" + key, out v) ? v : string.Empty;
		}
	}
}
