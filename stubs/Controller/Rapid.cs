// Stand-in for the controller's RAPID domain: its tasks, execution status and task panel. Nothing executes.
using System;
using System.Linq;

namespace DRAVEVIO.Robotics.Dcl.Rapid
{
	public enum ExecutionStatus { Stopped, Running, RUNNING = Running, Step }

	public enum ExecutionEvent { None, Started, Stopped }

	public enum ExecutionEventInfo { None, prg_first_instruction, event_routine_end }

	public enum TaskSelectionState { Selected, Deselected }

	/// <summary>Whether the view warns when the program is started from a moved PP.</summary>
	public static class WarnAtStartProperties
	{
		public static bool WarnAtStart = true;
	}

	public partial class Rapid : IDisposable
	{
		public class ExecutionArgs : EventArgs
		{
			public ExecutionArgs(ExecutionEventInfo info) { ExecutionEventInfo = info; }
			public ExecutionEventInfo ExecutionEventInfo { get; private set; }
		}

		public class ExecutionStatusArgs : EventArgs
		{
			public ExecutionStatusArgs(ExecutionStatus status) { Status = status; }
			public ExecutionStatus Status { get; private set; }
		}

		/// <summary>A task in the task panel: every task is selected for execution.</summary>
		public class TaskPanelItem
		{
			internal TaskPanelItem(string name) { Name = name; }
			public string Name { get; private set; }
			public TaskSelectionState State { get { return TaskSelectionState.Selected; } }
		}

		public delegate void ExecutionChangeHandler(object sender, ExecutionArgs e);
		public delegate void ExecutionStatusChangeHandler(object sender, ExecutionStatusArgs e);

		/// <summary>Set by the view when a program is started with unsynchronized tasks.</summary>
		public static bool IsRobStartInUnsync;

		public TaskInfo[] Tasks { get { return ControllerStore.Tasks.Select(t => new TaskInfo(t.Name)).ToArray(); } }

		public ExecutionStatus Execution { get { return ExecutionStatus.Stopped; } }

		public event ExecutionChangeHandler ExecutionChange { add { } remove { } }

		public event ExecutionStatusChangeHandler ExecutionStatusChange { add { } remove { } }

		public TaskPanelItem[] GetTaskPanel() { return ControllerStore.Tasks.Select(t => new TaskPanelItem(t.Name)).ToArray(); }

		public static Task GetTaskReference(string name) { return new Task(new TaskInfo(name)); }

		public void Dispose() { }
	}
}
