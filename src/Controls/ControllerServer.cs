/*
 * Keeps one shared connection to a controller and its Rapid and Motion objects, tracks which task,
 * module and routine are current, and republishes controller and task events to its own
 * subscribers. State for each task lives in a private TaskData, keyed by task name, and state for
 * each module lives in a ModuleData, keyed by module name. Both are cached in hashtables, so
 * switching back to a task or module reuses the earlier object. Init must run before use; after
 * Dispose, most members throw ObjectDisposedException. Reads of the current task take
 * _hashTaskData.SyncRoot first and then the task's SyncRoot. Sleep/Watch pairs and an internal
 * switch flag suppress events, and pointer events are deduplicated and ordered by tick before
 * reaching subscribers.
 */
using System;
using System.Collections;

namespace DRAVEVIO.Robotics.Tps.Controls
{	
	public class ControllerServer : IDisposable
	{
		/// <summary>
		/// Controller created in Init. It supplies state, operating mode and mastership events, and
		/// it is passed into every TaskData and ModuleData. It is null again after Dispose.
		/// </summary>
		private Dcl.Controller _c;
		/// <summary>
		/// Rapid object created in Init. Its Tasks array is read once, and the same instance is
		/// handed to every TaskData for symbol searches.
		/// </summary>
		private Dcl.Rapid.Rapid _r;
		private Dcl.Motion.Motion _motion;
		/// <summary>
		/// TaskData instances keyed by task name. Entries are only removed in Dispose, so a task
		/// keeps its cached modules and pointers across switches. Its SyncRoot is the outer lock
		/// for every read or change of _currentTask.
		/// </summary>
		private Hashtable _hashTaskData = new Hashtable();
		/// <summary>
		/// Task selected by SetTask, SetModule or SetRoutine. It stays null until one of them gets
		/// a non-null argument. Most task-related members throw ArgumentException while it is null.
		/// </summary>
		private TaskData _currentTask;
		/// <summary>
		/// Guards only the subscriber delegate fields below. Handlers are copied out under this
		/// lock and invoked after it is released.
		/// </summary>
		private object _lockObj = new object();
		/// <summary>
		/// When true, Sleep detaches pointer and execution-state events from the current TaskData
		/// and Watch reattaches them. When false, they stay attached, and Watch refreshes the
		/// pointers instead.
		/// </summary>
		private bool _bUnsubscribeAtSleep = true;
		/// <summary>
		/// Snapshot taken in Init. Nothing in this class refreshes it afterwards.
		/// </summary>
		private Dcl.Rapid.TaskInfo [] _tasks;
		private System.EventHandler _ActiveModuleChangedHandler;
		private System.EventHandler _ActiveTaskChangedHandler;
		private System.EventHandler _TitleTextChangedHandler;
		private System.EventHandler _ScopeChangedHandler;
		private Dcl.Controller.StateChangeHandler _ControllerStateChangedHandler;
		private Dcl.Controller.OperatingModeChangeHandler _ControllerOperatingModeChangedHandler;
		private Dcl.Rapid.Rapid.ExecutionStatusChangeHandler _RapidExecutionStatusChangedHandler;
		private Dcl.Controller.MastershipPrivilegesHandler _MastershipPrevilegesChangedHandler;
		private Dcl.Rapid.Task.ExecutionStateChangeHandler _exeStateChangeHandler;
		private Dcl.Rapid.Task.ProgramChangeHandler _programChangeHandler;
		private Dcl.Rapid.Task.PCPChangeHandler _ppChangeHandler;
		private Dcl.Rapid.Task.MotionPointerChangeHandler _mpChangeHandler;
		/// <summary>
		/// Last program pointer actually forwarded, used by OnPCPChange to drop repeats.
		/// ConnectTaskEvents(true) clears it, so the first pointer after reconnecting is forwarded.
		/// </summary>
		private Dcl.Rapid.Task.PCPArgs _lastPPsent2subscribers;
		private Dcl.Rapid.Task.PCPArgs _lastMPsent2subscribers;
		/// <summary>
		/// Mirrors the controller state; Init seeds it and OnStateChange keeps it current, even
		/// while asleep.
		/// </summary>
		private Dcl.Controller.StateType _state = Dcl.Controller.StateType.NotDefined;
		private Dcl.Controller.OperatingModeType _mode = Dcl.Controller.OperatingModeType.NotDefined;
		/// <summary>
		/// Starts as Running until Init reads the real status. OnRapidExecutionStatusChange updates
		/// it before any sleep filtering.
		/// </summary>
		private Dcl.Rapid.ExecutionStatus _exeStatus = Dcl.Rapid.ExecutionStatus.Running;
		private bool _IsDisposed = false;
		/// <summary>
		/// Set by Sleep and cleared by Watch. While set, most forwarded events are dropped.
		/// </summary>
		private bool _bSleep = false;
		/// <summary>
		/// Set only for the duration of a task or module switch, in try/finally blocks. Events
		/// raised meanwhile by the On... methods that check it are dropped, so subscribers do not
		/// see half-switched state.
		/// </summary>
		private bool _bSleepInternal = false;
		/// <summary>
		/// Pointer-event suppression with a counter behind it. For example, two SleepPPChange calls
		/// need two WatchPPChange calls before pointer events flow again.
		/// </summary>
		private bool _bSleepPcPChange = false;
		private int _cntSleepPcpChange = 0;
		/// <summary>
		/// Plain flag, not counted. One WatchProgramChange undoes any number of SleepProgramChange
		/// calls.
		/// </summary>
		private bool _bSleepPrgChange = false;
		/// <summary>
		/// Set when a program change arrives while suppressed. Callers read and reset it through
		/// UpdatedNeeded to learn that a refresh was missed.
		/// </summary>
		private bool _bUpdate = false;
		/// <summary>
		/// Prevents ConnectTaskEvents(true) from subscribing to the same TaskData twice.
		/// </summary>
		private bool _eventsConnected = false;
		/// <summary>
		/// Stored and returned as is; this class does not interpret it.
		/// </summary>
		private Dcl.Rapid.TextPos _prevSmtListExtension = null;
		private bool _bExeServiceRout = false;
		private System.Windows.Forms.Control _activeCtrl;
		internal System.Windows.Forms.Control MsgBox = null;

        #region Central event handler

        /// <summary>
        /// Every event accessor here follows the same pattern. Add rejects subscribers after
        /// Dispose, and remove does not check, so unsubscribing late is allowed. Both change the
        /// delegate field under _lockObj.
        /// </summary>
        public event System.EventHandler ActiveTaskChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_ActiveTaskChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_ActiveTaskChangedHandler -= value;
				}
			}
		}

		public event System.EventHandler ActiveModuleChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_ActiveModuleChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_ActiveModuleChangedHandler -= value;
				}
			}
		}

		public event System.EventHandler TitleTextChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_TitleTextChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_TitleTextChangedHandler -= value;
				}
			}
		}

		public event System.EventHandler ScopeChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_ScopeChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_ScopeChangedHandler -= value;
				}
			}
		}

		public event Dcl.Controller.StateChangeHandler ControllerStateChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_ControllerStateChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_ControllerStateChangedHandler -= value;
				}
			}
		}

		public event Dcl.Controller.OperatingModeChangeHandler ControllerOperatingModeChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_ControllerOperatingModeChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_ControllerOperatingModeChangedHandler -= value;
				}
			}
		}

		public event Dcl.Rapid.Rapid.ExecutionStatusChangeHandler RapidExecutionStatusChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_RapidExecutionStatusChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_RapidExecutionStatusChangedHandler -= value;
				}
			}
		}

		public event Dcl.Rapid.Task.ProgramChangeHandler TaskProgramChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_programChangeHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_programChangeHandler -= value;
				}
			}
		}

		public event Dcl.Rapid.Task.PCPChangeHandler TaskProgramPointerChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_ppChangeHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_ppChangeHandler -= value;
				}
			}
		}

		public event Dcl.Rapid.Task.MotionPointerChangeHandler TaskMotionPointerChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_mpChangeHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_mpChangeHandler -= value;
				}
			}
		}

		public event Dcl.Rapid.Task.ExecutionStateChangeHandler TaskExecutionStateChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_exeStateChangeHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_exeStateChangeHandler -= value;
				}
			}
		}

		/// <summary>
		/// Unlike the other forwarded events, this one is not filtered by any sleep flag in
		/// OnMastershipPrivilegesChanged.
		/// </summary>
		public event Dcl.Controller.MastershipPrivilegesHandler MastershipPrevilegesChanged
		{
			add
			{
				CheckDisposed();
				lock(_lockObj)
				{
					_MastershipPrevilegesChangedHandler += value;
				}
			}
			remove
			{
				lock(_lockObj)
				{
					_MastershipPrevilegesChangedHandler -= value;
				}
			}
		}
        #endregion
      
        /// <summary>
        /// Does nothing. Init must be called before any member that needs the controller, Rapid or
        /// a task.
        /// </summary>
        public ControllerServer()
		{
		}


        #region Public methods

        /// <summary>
        /// Creates the controller, Rapid and Motion objects and subscribes to their events. Current
        /// state, mode and execution status are read so the cached values are valid before any
        /// change event arrives.
        /// </summary>
        public void Init()
		{
			try
			{
				_c = new Dcl.Controller();
				// Read right after construction, so State and Mode return real values even if no
				// change event ever fires.
				_state = _c.State;
				_mode = _c.OperatingMode;
				_c.StateChange += new Dcl.Controller.StateChangeHandler(OnStateChange);
				_c.OperatingModeChange += new Dcl.Controller.OperatingModeChangeHandler(OnOperatingModeChanged);
				_c.MasterShipOtherClient += new Dcl.Controller.MastershipPrivilegesHandler(OnMasterShipOtherClient);
				_r = new Dcl.Rapid.Rapid();
				_r.ExecutionStatusChange += new Dcl.Rapid.Rapid.ExecutionStatusChangeHandler(OnRapidExecutionStatusChange);
				_exeStatus = _r.Execution;
				_motion = new Dcl.Motion.Motion();
				// Later selection calls pass TaskInfo objects; only their Name is used as the
				// hashtable key.
				_tasks = _r.Tasks;
			} 
			catch (GeneralException ex)
			{
				// GeneralException and other exceptions go to separate helper calls labelled with
				// the method name; this pair recurs throughout the class.
				Dcl.ExceptionHelp.ReThrowException(this, "Init", ex);
			}
			catch(Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "Init 2", exc);
			}
		}

		/// <summary>
		/// A second call does nothing, because of _IsDisposed. Handlers are removed from the
		/// controller and Rapid before those objects are disposed. Task teardown runs under the
		/// task-table lock, so a concurrent property read either finishes first or throws
		/// ObjectDisposedException afterwards.
		/// </summary>
		public void Dispose()
		{
			try
			{
				if (!_IsDisposed)
				{
					if (_c != null)
					{
						// Removing with a new delegate instance works because delegates compare
						// equal when target and method match.
						_c.MasterShipOtherClient -= new Dcl.Controller.MastershipPrivilegesHandler(OnMasterShipOtherClient);
						_c.OperatingModeChange -= new Dcl.Controller.OperatingModeChangeHandler(OnOperatingModeChanged);
						_c.StateChange -= new Dcl.Controller.StateChangeHandler(OnStateChange);
						_c.Dispose();
					}
					_c = null;
					if (_r != null)
					{
						_r.ExecutionStatusChange -= new Dcl.Rapid.Rapid.ExecutionStatusChangeHandler(OnRapidExecutionStatusChange);
						_r.Dispose();
					}
					_r = null;
					if (_motion != null)
					{
						_motion.Dispose();
						_motion = null;
					}
					// _IsDisposed is set inside the same lock as the teardown, so members that
					// call CheckDisposed under this lock cannot see a half-cleared table.
					lock(_hashTaskData.SyncRoot)
					{
						// ResetTask runs first so the current TaskData stops calling back into
						// this object before it is disposed in the loop.
						ResetTask();
						foreach(TaskData td in _hashTaskData.Values)
						{
							td.Dispose();
						}
						_hashTaskData.Clear();
						_IsDisposed = true;
					}
				}
			} 
			catch(Exception ex)
			{
                // Set on failure as well, so a partly failed Dispose still makes later calls throw
                // instead of touching released objects.
                _IsDisposed = true;
                Dcl.ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }

        #endregion

        #region public properties

        public System.Windows.Forms.Control ActiveControl 
		{
			get
			{
				CheckDisposed();
				return _activeCtrl;
			}
			set
			{
				CheckDisposed();
				_activeCtrl = value;
			}
		}

		/// <summary>
		/// Stored and returned only; nothing in this class reads it.
		/// </summary>
		public bool ExecuteServiceRoutine
		{
			get
			{
				CheckDisposed();
				return _bExeServiceRout;
			}
			set
			{
				CheckDisposed();
				_bExeServiceRout = value;
			}
		}

		public bool UnSubscribeAtSleep
		{
			get
			{
				CheckDisposed();
				return _bUnsubscribeAtSleep;
			}
			set
			{
				CheckDisposed();
				_bUnsubscribeAtSleep = value;
			}
		}

		/// <summary>
		/// Unlike its siblings, this throws ArgumentException both when there is no task and when
		/// the task has no current module, instead of returning a default.
		/// </summary>
		public bool DynamicModule
		{
			get
			{
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						// Lock order is always _hashTaskData.SyncRoot, then the task's SyncRoot.
						// Keeping this order everywhere avoids two threads each holding one lock
						// while waiting for the other.
						lock(_currentTask.SyncRoot)
						{
							// CurrentModuleData takes both locks again. Monitor locks are
							// reentrant on the same thread, so this nested acquire does not block.
							ModuleData md = CurrentModuleData;
							if (md != null)
							{
								return md.DynamicModule;
							}
							else
							{
								throw new ArgumentException(" No module instance present! ");
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in DynamicModule\n");
						throw new ArgumentException("No active task present!");
					}
				}
			}
		}

		/// <summary>
		/// Defaults to true, so a task without a current module reports its module as protected.
		/// </summary>
		public bool ProtectedModule
		{
			get
			{
				bool bRet = true;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							ModuleData md = CurrentModuleData;
							if (md != null)
							{
								bRet = md.ProtectedModule;
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_ProtectedModule\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return bRet;
			}
		}

		/// <summary>
		/// Returns -1 when the task has no current module, the same marker ModuleData uses for an
		/// unread count.
		/// </summary>
		public int ModuleRowCount
		{
			get
			{
				int nCount = -1;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							ModuleData md = CurrentModuleData;
							if (md != null)
							{
								nCount = md.ModuleRowCount;
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_ModuleRowCount\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return nCount;
			}
		}

		/// <summary>
		/// Returns null when the task has no current module; otherwise ModuleData reads the
		/// attributes once and caches them until the module reloads.
		/// </summary>
		public Dcl.Rapid.ModuleAttributes ModuleAttributes
		{
			get
			{
				Dcl.Rapid.ModuleAttributes attr = null;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							ModuleData md = CurrentModuleData;
							if (md != null)
							{
								attr = md.ModuleAttributes;
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_ModuleAttributes\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return attr;
			}
		}

		public Dcl.Rapid.ExecutionStatus RapidExecutionStatus
		{
			get
			{
				CheckDisposed();
				return _exeStatus;
			}
		}

		/// <summary>
		/// Raised by OnProgramChange when a program change was suppressed by sleep. The setter lets
		/// the caller clear it after refreshing.
		/// </summary>
		public bool UpdatedNeeded
		{
			get
			{
				CheckDisposed();
				return _bUpdate;
			}
			set
			{
				CheckDisposed();
				_bUpdate = value;
			}
		}

		/// <summary>
		/// TaskData caches the state from execution-state events and reads it from the task only
		/// while its cache holds Unavailable.
		/// </summary>
		public Dcl.Rapid.ExecutionState TaskExecutionState
		{
			get
			{
				Dcl.Rapid.ExecutionState es = Dcl.Rapid.ExecutionState.Unavailable;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							es = _currentTask.TaskExecutionState;
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_TaskExecutionState\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return es;
			}
		}

		public Dcl.Controller.OperatingModeType Mode
		{
			get
			{
				CheckDisposed();
				return _mode;
			}
		}

		public Dcl.Controller.StateType State
		{
			get
			{
				CheckDisposed();
				return _state;
			}
		}

		public Dcl.Controller Controller
		{
			get
			{
				CheckDisposed();
				return _c;
			}
		}

		public Dcl.Motion.Motion Motion
		{
			get
			{
				CheckDisposed();
				return _motion;
			}
		}

		public Dcl.Rapid.Rapid Rapid
		{
			get
			{
				CheckDisposed();
				return _r;
			}
		}

		/// <summary>
		/// Returns null rather than throwing when no task is selected, unlike most task-related
		/// members here.
		/// </summary>
		public Dcl.Rapid.Task Task
		{
			get
			{
				Dcl.Rapid.Task t = null;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							t = _currentTask.Task;
						}
					}
				}
				return t;
			}
		}

		/// <summary>
		/// Null when there is no task or no current module; OnMotionPointerChange relies on this to
		/// hold back motion pointer events.
		/// </summary>
		public Dcl.Rapid.Module Module
		{
			get
			{
				Dcl.Rapid.Module m = null;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							ModuleData md = CurrentModuleData;
							if (md != null)
							{
								m = md.Module;
							}
						}
					}
				}
				return m;
			}
		}

		/// <summary>
		/// Null when a module is current but no routine has been chosen in it; throws only when no
		/// task is selected.
		/// </summary>
		public Dcl.Rapid.RoutineInfo RoutineInfo
		{
			get
			{
				Dcl.Rapid.RoutineInfo ri = null;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							ModuleData md = CurrentModuleData;
							if (md != null)
							{
								ri = md.RoutineInfo;
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_RoutineInfo\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return ri;
			}
		}
		
		public Dcl.Rapid.TaskInfo [] Tasks
		{
			get
			{
				CheckDisposed();
				return _tasks;
			}
		}

		/// <summary>
		/// TaskData searches the module list lazily on first read and then returns its cached array
		/// until UpdateModuleList or a reload.
		/// </summary>
		public Dcl.Rapid.RobSymbolDynamic [] Modules
		{
			get
			{
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							if (_currentTask != null)
							{
								return _currentTask.Modules;
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_Modules\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Null when no module is current; ModuleData searches the routine list lazily and caches
		/// it.
		/// </summary>
		public Dcl.Rapid.RobSymbolDynamic [] Routines
		{
			get
			{
				Dcl.Rapid.RobSymbolDynamic [] routines = null;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							ModuleData md = CurrentModuleData;
							if (md != null)
							{
								routines = md.Routines;
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_Routines\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return routines;
			}
		}

		/// <summary>
		/// The getter reads the pointer live from the task while TaskData has no pointer
		/// subscriber, and returns the event-maintained cache otherwise. The setter replaces only
		/// that cached value; nothing is written to the task.
		/// </summary>
		public Dcl.Rapid.MotionPointer MotionPointer
		{
			get
			{
				Dcl.Rapid.MotionPointer mp = null;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							mp = _currentTask.MotionPointer;
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_MotionPointer\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return mp;
			}
			set
			{
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							_currentTask.MotionPointer = value;
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in set_MotionPointer\n");
						throw new ArgumentException("No active task present!");
					}
				}
			}
		}

		/// <summary>
		/// Same rules as MotionPointer. The setter changes only TaskData's cached program pointer.
		/// </summary>
		public Dcl.Rapid.ProgramPointer ProgramPointer
		{
			get
			{
				Dcl.Rapid.ProgramPointer pp = null;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							pp = _currentTask.ProgramPointer;
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_ProgramPointer\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return pp;
			}
			set
			{
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							_currentTask.ProgramPointer = value;
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in set_ProgramPointer\n");
						throw new ArgumentException("No active task present!");
					}
				}
			}
		}

		/// <summary>
		/// Builds the title from resource formats. With program "P" and task "T",
		/// VIEWRCO_TXT_TITLEURL is formatted with (P, T); with no program name,
		/// VIEWRCO_TXT_TITLEURL2 gets T alone. "/Module" is appended when a module is current, and
		/// "/Routine" after it only then. Any exception inside yields an empty title, but a missing
		/// task still throws.
		/// </summary>
		public string TitleText
		{
			get
			{
				string st = string.Empty;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							try
							{
								string stName = string.Empty,
									stProgName = string.Empty,
									stModule = string.Empty,
									stRoutine = string.Empty;
								stProgName = _currentTask.ProgramName;
								stName = _currentTask.Name;
								ModuleData md = CurrentModuleData;
								if (md != null)
								{
									stModule = md.Name;
									Dcl.Rapid.RoutineInfo ri = md.RoutineInfo;
									if (ri != null)
									{
										stRoutine = ri.Name;
									}
								}
								if (stProgName != string.Empty)
								{
									st = string.Format(Resources.Manager.GetString("VIEWRCO_TXT_TITLEURL"),
										stProgName, stName);
								}
								else
								{
									st = string.Format(Resources.Manager.GetString("VIEWRCO_TXT_TITLEURL2"),
										stName);
								}
								if (stModule != string.Empty)
								{
									st = st + '/' + stModule;
									if (stRoutine != string.Empty)
									{
										st = st + '/' + stRoutine;
									}
								}
							} 
							catch (Exception caught)
							{
								Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "get_TitleText", caught);
								st = string.Empty;
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_TitleText\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return st;
			}
		}

		public Dcl.Rapid.TextPos PrevSmtListExtension
		{
			get 
			{
				CheckDisposed();
				return _prevSmtListExtension;
			}
			set
			{
				CheckDisposed();
				_prevSmtListExtension = value;
			}
		}

		/// <summary>
		/// Looks up the current task's name in the controller's task panel and reports whether its
		/// entry is Selected. It returns false when the name is not listed. With no current task,
		/// Task is null and the Name access throws, which lands in the general catch.
		/// </summary>
		public bool TaskActiveInTaskPanel
		{
			get
			{
				bool bRet = false;
				try
				{
					Dcl.Rapid.Rapid.TaskPanelItem[] tpis = Rapid.GetTaskPanel();
                    string stTask = Task.Name;
					foreach(Dcl.Rapid.Rapid.TaskPanelItem item in tpis)
					{
						if (item.Name == stTask)
						{
							bRet = (item.State == Dcl.Rapid.TaskSelectionState.Selected);
							break;
						}
					}
				} 
				catch(GeneralException ex)
				{
					Dcl.ExceptionHelp.ReThrowException(this, "TaskActiveInTaskPanel", ex);
				}
				catch (Exception exc)
				{
					Dcl.ExceptionHelp.GenerateException(this, "TaskActiveInTaskPanel", exc);
				}
				return bRet;
			}
		}
        #endregion

        #region Public functions

        /// <summary>
        /// Only discards the cached count, which is stored as -1. The next ModuleRowCount read
        /// fetches it from the module again.
        /// </summary>
        public void UpdateModuleRowCount()
		{
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						ModuleData md = CurrentModuleData;
						if (md != null)
						{
							md.UpdateModuleRowCount();
						}
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in UpdateModuleRowCount\n");
					throw new ArgumentException("No active task present!");
				}
			}
        }

        /// <summary>
        /// Runs the non-forced sync, which TaskData skips while the task is running or when mode
        /// and mastership do not allow it.
        /// </summary>
        public void SyncronizePersistens()
		{
			try
			{
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							_currentTask.SynchronizePersistens();
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in SyncronizePersistens\n");
						throw new ArgumentException("No active task present!");
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "SynchronizePersistens 2 ", ex);
			}
			catch(Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "SynchronizePersistens 3 ", exc);
			}
		}

        /// <summary>
        /// Finds the task's production entry point as a global procedure by literal name within the
        /// task's URL. The first hit becomes a RoutineInfo; with no hit the result is null.
        /// </summary>
        public Dcl.Rapid.RoutineInfo GetTaskEntry()
		{
			Dcl.Rapid.RoutineInfo ri = null;
			try
			{
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							string stEntry = _currentTask.Task.ProductionEntryPoint;
							Dcl.Rapid.SearchPropertiesLimited search;
							Dcl.Rapid.SearchPropertiesLimited.ResetSearchProperties(out search);
							// Only procedures are searched and local symbols are excluded, so an
							// entry point declared local or as a function is not found.
							search.Types = Dcl.Rapid.SymbolType.Procedures;
							search.Method = Dcl.Rapid.SymbolSearchMethod.Literal;
							search.LocalVisibility = false;
							Dcl.Rapid.RobSymbolDynamic [] rsds = 
								_r.SearchSymbolsAndGetProperties(search, string.Empty, 
								stEntry, _currentTask.Task.Info.Url);
							if (rsds.Length > 0)
							{
								ri = new Dcl.Rapid.RoutineInfo(Dcl.Rapid.RoutineInfo.CreateFromUrl(rsds[0].Url));
							}
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in GetTaskEntry\n");
						throw new ArgumentException("No active task present!");
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "GetTaskEntry", ex);
			}
			catch(Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "GetTaskEntry 2", exc);
			}
			return ri;
        }

        /// <summary>
        /// Affects only OnProgramChange forwarding. Sleep and Watch also set and clear this flag.
        /// </summary>
        public void SleepProgramChange()
		{
			_bSleepPrgChange = true;
		}

		public void WatchProgramChange()
		{
			_bSleepPrgChange = false;
		}

		/// <summary>
		/// Counted together with Sleep/Watch. Every call must be matched by a WatchPPChange or a
		/// Watch before pointer events resume.
		/// </summary>
		public void SleepPPChange()
		{
			_cntSleepPcpChange++;
			_bSleepPcPChange = true;
		}

		public void WatchPPChange()
		{
			// Clamped at zero so surplus calls cannot drive the counter negative. Each call that
			// reaches zero refreshes both pointers and forwards them.
			_cntSleepPcpChange--;
			if (_cntSleepPcpChange <= 0)
			{
				_cntSleepPcpChange = 0;
				_bSleepPcPChange = false;
				// These throw ArgumentException when no task is selected, so WatchPPChange fails
				// in that case after the counter has already been lowered.
				UpdateProgramPointer();
				UpdateMotionPointer();
			}
		}

		/// <summary>
		/// Requires a current task, otherwise it throws before any flag is changed. It raises the
		/// same pointer counter as SleepPPChange, so each Sleep needs a matching Watch.
		/// </summary>
		public void Sleep()
		{
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						_bSleep = true;
						_cntSleepPcpChange++;
						_bSleepPcPChange = true;
						_bSleepPrgChange = true;
						if (_bUnsubscribeAtSleep)
						{
							// Disconnecting makes TaskData drop its pointer subscription when this
							// was its only subscriber, so the task's pointer events stop at the
							// source.
							ConnectTaskEvents(false);
						}
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in Sleep\n");
					throw new ArgumentException("No active task present!");
				}
			}
		}

		/// <summary>
		/// Clears the sleep flags, lowers the pointer counter and reconnects or refreshes. After
		/// releasing the locks, it re-sends the current pointers through the same filters as live
		/// events. It also refreshes the program name, which queues a ProgramNameChanged event when
		/// a cached name differs.
		/// </summary>
		public void Watch()
		{
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						_bSleep = false;
						_cntSleepPcpChange--;
						if (_cntSleepPcpChange <= 0)
						{
							_cntSleepPcpChange = 0;
							_bSleepPcPChange = false;
						}
						_bSleepPrgChange = false;
						if (_bUnsubscribeAtSleep)
						{
							// Reconnecting clears the last-sent pointers, so the re-sent pointers
							// below are forwarded even if they did not move during sleep.
							ConnectTaskEvents(true);
						}
						else if (!_bSleepPcPChange)
						{
							// Events stayed attached, so the pointers are re-read and queued as
							// events. This is skipped while SleepPPChange is still in force.
							_currentTask.UpdateProgramPointer(true);
							_currentTask.UpdateMotionPointer(true);
						}
						_currentTask.UpdateProgramName();
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in Watch\n");
					throw new ArgumentException("No active task present!");
				}
			}
			// One timestamp is shared by both synthetic events; ordering in TaskData uses Tick,
			// which is copied from the pointers.
			System.DateTime dt = System.DateTime.Now;
			Dcl.Rapid.ProgramPointer pp = ProgramPointer;
			if (pp != null)
			{
				Dcl.Rapid.Task.PCPArgs args = new Dcl.Rapid.Task.PCPArgs(pp.Position, pp.Routine, 
					pp.Type, dt, pp.Tick);
				OnPCPChange(this, args);
			}
			Dcl.Rapid.MotionPointer mp = MotionPointer;
			if (mp != null)
			{
				Dcl.Rapid.Task.PCPArgs args = new Dcl.Rapid.Task.PCPArgs(mp.Position, mp.Routine, 
					Dcl.Rapid.RobExecutionType.Motion, dt, mp.Tick);
				OnMotionPointerChange(this, args);
			}
        }

        /// <summary>
        /// Opens the module named in the text position just long enough to find the routine
        /// containing it, then selects that routine with SetRoutine. A GeneralException from the
        /// lookup is only traced, so an unknown position leaves the selection unchanged.
        /// </summary>
        public void InitFromTextPos(Dcl.Rapid.TextPos tp)
		{
			try
			{
				try
				{
					// The temporary module is disposed by using; SetRoutine creates its own module
					// objects.
					using(Dcl.Rapid.Module m = new Dcl.Rapid.Module(tp.ModuleInfo))
					{
						Dcl.Rapid.SymbolInfo si = m.GetRoutine(tp);
						Dcl.Rapid.RoutineInfo ri = new Dcl.Rapid.RoutineInfo(si.Name,
						Dcl.Rapid.ModuleInfo.CreateFromUrl(si.ModuleUrl), si.Type);
						SetRoutine(ri);
					}
				} 
				catch(GeneralException ex)
				{
					Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "InitFromTextPos", ex);
				}
			}
			catch(GeneralException ex1)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "InitFromTextPos 1", ex1);
			}
			catch(Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "InitFromTextPos 2", exc);
			}
		}

		/// <summary>
		/// Selects a task by name. Reselecting the current task, or null when none is set, returns
		/// at once without events. A null argument clears the task without raising events. A new
		/// task raises ActiveTaskChanged, ScopeChanged, ActiveModuleChanged and TitleTextChanged,
		/// then the current pointers. All of this happens after the lock is released, so subscriber
		/// code does not run while the task lock is held.
		/// </summary>
		public void SetTask(Dcl.Rapid.TaskInfo ti)
		{
			try
			{
				System.DateTime dt;
				Dcl.Rapid.ProgramPointer pp;
				Dcl.Rapid.Task.PCPArgs args;
				Dcl.Rapid.MotionPointer mp;
				Dcl.Rapid.Task.PCPArgs args2;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if ((_currentTask == null && ti == null) ||
						(_currentTask != null && ti != null && _currentTask.Name == ti.Name))
					{
						// no change needed
						return;
					}
					try
					{
						// Any of this class's events that check _bSleepInternal are dropped while
						// it is set. The finally block clears it even if the switch throws.
						_bSleepInternal = true;
						SwitchTask(ti);
					} 
					finally
					{
						_bSleepInternal = false;
					}
				}
				if (ti != null)
				{
					OnActiveTaskChanged(EventArgs.Empty);
					OnScopeChanged(EventArgs.Empty);
					// OnActiveModuleChanged itself raises ScopeChanged and TitleTextChanged again,
					// so subscribers see those events twice per switch.
					OnActiveModuleChanged(this, EventArgs.Empty);
					OnTitleTextChanged(EventArgs.Empty);
					dt = System.DateTime.Now;
					pp = ProgramPointer;
					if (pp != null)
					{
						args = new Dcl.Rapid.Task.PCPArgs(pp.Position, pp.Routine, pp.Type, dt, pp.Tick);
						OnPCPChange(this, args);
					}
					mp = MotionPointer;
					if (mp != null)
					{
						args2 = new Dcl.Rapid.Task.PCPArgs(mp.Position, mp.Routine, 
							Dcl.Rapid.RobExecutionType.Motion, dt, mp.Tick);
						OnMotionPointerChange(this, args2);
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "SetTask 3", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "SetTask 4", exc);
			}
		}

		/// <summary>
		/// Rebuilds the module list and keeps only the re-created current module in TaskData's
		/// cache.
		/// </summary>
		public void UpdateModuleList()
		{
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						_currentTask.UpdateModuleList();
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in UpdateModuleList\n");
					throw new ArgumentException("No active task present!");
				}
			}
		}

		public void UpdateRoutineList()
		{
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						ModuleData md = CurrentModuleData;
						if (md != null)
						{
							md.UpdateRoutineList();
						}
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in UpdateRoutineList\n");
					throw new ArgumentException("No active task present!");
				}
			}
		}

		public void UpdateProgramName()
		{
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						_currentTask.UpdateProgramName();
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in UpdateProgramName\n");
					throw new ArgumentException("No active task present!");
				}
			}
		}

		/// <summary>
		/// Switches task when the module belongs to another task, and switches module when the name
		/// differs or mi is null. With mi null, the current module is cleared but no event is
		/// raised. Task events fire only on a task change; scope, module and title events fire on
		/// either change.
		/// </summary>
		public void SetModule(Dcl.Rapid.ModuleInfo mi)
		{
			try
			{
				bool bNewTask = false, bNewModule = false;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if(mi != null)
					{
						if (_currentTask == null || _currentTask.Name != mi.TaskInfo.Name)
						{
							try
							{
								_bSleepInternal = true;
								bNewTask = true;
								SwitchTask(mi.TaskInfo);
							} 
							finally
							{
								_bSleepInternal = false;
							}
						}
					}
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							// Modules are compared by name only, so reselecting an equally named
							// module keeps the existing ModuleData.
							if (mi == null ||
								CurrentModuleData == null ||
								mi.Name != CurrentModuleData.Name)
							{
								try
								{
									_bSleepInternal = true;
									SwitchModule(mi);
									bNewModule = true;
								} 
								finally
								{
									_bSleepInternal = false;
								}
							}
						}
					}
				}
				if (mi != null)
				{
					if (bNewTask)
					{
						OnActiveTaskChanged(EventArgs.Empty);
					}
					if (bNewTask || bNewModule)
					{
						OnScopeChanged(EventArgs.Empty);
						OnActiveModuleChanged(this, EventArgs.Empty);
						OnTitleTextChanged(EventArgs.Empty);
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "SetModule 2", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "SetModule 3", exc);
			}
        }

        /// <summary>
        /// Switches task and module as needed, then sets the routine when its name differs. A null
        /// ri leaves task and module alone and clears the current routine. TitleTextChanged is
        /// raised on every call, even when nothing changed.
        /// </summary>
        public void SetRoutine(Dcl.Rapid.RoutineInfo ri)
		{
			try
			{
				bool bNewTask = false, bNewModule = false;
				Dcl.Rapid.RoutineInfo tmp;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if(ri != null)
					{
						if (_currentTask == null || _currentTask.Name != ri.ModuleInfo.TaskInfo.Name)
						{
							try
							{
								_bSleepInternal = true;
								bNewTask = true;
								SwitchTask(ri.ModuleInfo.TaskInfo);
							} 
							finally
							{
								_bSleepInternal = false;
							}
						}
					}
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							if (ri != null)
							{
								if (_currentTask.CurrentModuleData == null ||
									ri.ModuleInfo.Name != _currentTask.CurrentModuleData.Name)
								{
									try
									{
										_bSleepInternal = true;
										SwitchModule(ri.ModuleInfo);
										bNewModule = true;
									} 
									finally
									{
										_bSleepInternal = false;
									}
								}
							}
							if (_currentTask.CurrentModuleData != null)
							{
								tmp = _currentTask.CurrentModuleData.RoutineInfo;
								if (tmp == null || ri == null || tmp.Name != ri.Name)
								{
									// ModuleData returns a previously cached RoutineInfo with the
									// same name, so the stored object may not be the one passed
									// in.
									_currentTask.CurrentModuleData.SetRoutine(ri);
								}
							}
						}
					}
				}
				// A new task already implies a new module, so ActiveModuleChanged is raised only
				// once in that case.
				if (bNewTask)
				{
					OnActiveTaskChanged(EventArgs.Empty);
					OnScopeChanged(EventArgs.Empty);
					OnActiveModuleChanged(this, EventArgs.Empty);
				}
				else if (bNewModule)
				{
					OnScopeChanged(EventArgs.Empty);
					OnActiveModuleChanged(this, EventArgs.Empty);
				}
				OnTitleTextChanged(EventArgs.Empty);
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "SetRoutine", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "SetRoutine 2", exc);
			}
        }

        /// <summary>
        /// TaskData re-reads the pointer and queues an asynchronous event. This method then
        /// forwards the cached pointer synchronously as well. Whichever of the two arrives second
        /// is dropped by IsEqualPCPArgs when the position has not changed.
        /// </summary>
        public void UpdateProgramPointer()
		{
			System.DateTime dt;
			Dcl.Rapid.ProgramPointer pp;
			Dcl.Rapid.Task.PCPArgs args2;
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						_currentTask.UpdateProgramPointer(true);
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in UpdateProgramPointer\n");
					throw new ArgumentException("No active task present!");
				}
			}
			dt = System.DateTime.Now;
			pp = ProgramPointer;
			if (pp != null)
			{
				args2 = new Dcl.Rapid.Task.PCPArgs(pp.Position, pp.Routine, pp.Type, dt, pp.Tick);
				OnPCPChange(this, args2);
			}
		}

		/// <summary>
		/// Motion-pointer counterpart of UpdateProgramPointer, with the same double delivery and
		/// duplicate filtering.
		/// </summary>
		public void UpdateMotionPointer()
		{
			System.DateTime dt;
			Dcl.Rapid.MotionPointer mp;
			Dcl.Rapid.Task.PCPArgs args2;
			lock(_hashTaskData.SyncRoot)
			{
				CheckDisposed();
				if (_currentTask != null)
				{
					lock(_currentTask.SyncRoot)
					{
						_currentTask.UpdateMotionPointer(true);
					}
				}
				else
				{
					Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in UpdateMotionPointer\n");
					throw new ArgumentException("No active task present!");
				}
			}
			dt = System.DateTime.Now;
			mp = MotionPointer;
			if (mp != null)
			{
				args2 = new Dcl.Rapid.Task.PCPArgs(mp.Position, mp.Routine, 
					Dcl.Rapid.RobExecutionType.Motion, dt, mp.Tick);
				OnMotionPointerChange(this, args2);
			}
		}
        #endregion 
	
        #region Non-public methods

        /// <summary>
        /// Dispatch pattern used by all raisers here. An unlocked null check skips work cheaply,
        /// the invocation list is copied under _lockObj, and handlers run one by one outside the
        /// lock. An exception from one subscriber is traced and the rest still run. This event is
        /// dropped while sleeping or switching.
        /// </summary>
        protected virtual void OnActiveTaskChanged(EventArgs e)
		{
			try
			{
				if (!_bSleepInternal && !_bSleep && _ActiveTaskChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_ActiveTaskChangedHandler != null)
						{
							targets = _ActiveTaskChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((EventHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnActiveTaskChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "OnActiveTaskChanged", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnActiveTaskChanged 2", exc);
			}
		}

		/// <summary>
		/// After its own subscribers, it always raises ScopeChanged and TitleTextChanged, even when
		/// it has no subscribers. Those calls still pass through their own sleep checks.
		/// </summary>
		private void OnActiveModuleChanged(object sender, EventArgs e)
		{
			try
			{
				if (!_bSleepInternal && !_bSleep && _ActiveModuleChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_ActiveModuleChangedHandler != null)
						{
							targets = _ActiveModuleChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((EventHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnActiveModuleChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
				OnScopeChanged(EventArgs.Empty);
				OnTitleTextChanged(EventArgs.Empty);
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "OnActiveModuleChanged", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnActiveModuleChanged 2", exc);
			}
		}

		/// <summary>
		/// Same dispatch and sleep rules as OnActiveTaskChanged.
		/// </summary>
		protected virtual void OnScopeChanged(EventArgs e)
		{
			try
			{
				if (!_bSleepInternal && !_bSleep && _ScopeChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_ScopeChangedHandler != null)
						{
							targets = _ScopeChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((EventHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnScopeChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "OnScopeChanged", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnScopeChanged 2", exc);
			}
		}

		/// <summary>
		/// Same dispatch and sleep rules; many paths raise it more than once per change, so
		/// handlers should tolerate repeats.
		/// </summary>
		protected virtual void OnTitleTextChanged(EventArgs e)
		{
			try
			{
				if (!_bSleepInternal && !_bSleep && _TitleTextChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_TitleTextChangedHandler != null)
						{
							targets = _TitleTextChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((EventHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnTitleTextChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "OnTitleTextChanged", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnTitleTextChanged 2", exc);
			}
		}

		/// <summary>
		/// No sleep flag is checked, so mastership changes reach subscribers even between Sleep and
		/// Watch.
		/// </summary>
		protected virtual void OnMastershipPrivilegesChanged(Dcl.Controller.MastershipPrivilegesArgs mp)
		{
			try
			{
				if (_MastershipPrevilegesChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_MastershipPrevilegesChangedHandler != null)
						{
							targets = _MastershipPrevilegesChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((Dcl.Controller.MastershipPrivilegesHandler) target).Invoke(this, mp);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnMastershipPrivilegesChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
			} 
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnMastershipPrivilegesChanged", exc);
			}
		}

		/// <summary>
		/// Only _bSleep is checked; a task or module switch in progress does not hold this event
		/// back.
		/// </summary>
		protected virtual void OnControllerStateChanged(Dcl.Controller.StateTypeArgs e)
		{
			try
			{
				if (!_bSleep && _ControllerStateChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_ControllerStateChangedHandler != null)
						{
							targets = _ControllerStateChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((Dcl.Controller.StateChangeHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnControllerStateChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "OnControllerStateChanged", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnControllerStateChanged 2", exc);
			}
		}

		/// <summary>
		/// Checks only _bSleep, like the state event; OnOperatingModeChanged has already pushed the
		/// mode into every TaskData.
		/// </summary>
		protected virtual void OnControllerOperatingModeChanged(Dcl.Controller.OperatingModeTypeArgs e)
		{
			try
			{
				if (!_bSleep && _ControllerOperatingModeChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_ControllerOperatingModeChangedHandler != null)
						{
							targets = _ControllerOperatingModeChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((Dcl.Controller.OperatingModeChangeHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnControllerOperatingModeChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "OnControllerOperatingModeChanged", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnControllerOperatingModeChanged 2", exc);
			}
		}

		/// <summary>
		/// Checks only _bSleep; the cached status in _exeStatus is updated before this point
		/// regardless.
		/// </summary>
		protected virtual void OnRapidExecutionStatusChanged(Dcl.Rapid.Rapid.ExecutionStatusArgs e)
		{
			try
			{
				if (!_bSleep && _RapidExecutionStatusChangedHandler != null)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_RapidExecutionStatusChangedHandler != null)
						{
							targets = _RapidExecutionStatusChangedHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((Dcl.Rapid.Rapid.ExecutionStatusChangeHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnRapidExecutionStatusChanged", caught, "Exception from called subscriber");
							}
						}
					}
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "OnRapidExecutionStatusChanged", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "OnRapidExecutionStatusChanged 2", exc);
			}
		}
		#endregion

		#region Event handlers

		/// <summary>
		/// Records the new status first, so RapidExecutionStatus is current even while asleep. When
		/// execution starts, it forces a persistent sync of the current module and queues refreshed
		/// pointers. Failures there are traced and do not stop forwarding of the status event.
		/// </summary>
		private void OnRapidExecutionStatusChange(object sender, Dcl.Rapid.Rapid.ExecutionStatusArgs e)
		{
			try
			{
				_exeStatus = e.Status;
				// _currentTask is read here without a lock and checked again after the lock is
				// taken, because another thread may have switched or cleared it meanwhile.
				if (_exeStatus == Dcl.Rapid.ExecutionStatus.Running && _currentTask != null)
				{
					try
					{
						lock(_hashTaskData.SyncRoot)
						{
							if (_currentTask != null)
							{
								lock(_currentTask.SyncRoot)
								{
									//force sync at controller start
									_currentTask.SynchronizePersistens(true);
									_currentTask.UpdateMotionPointer(true);
									_currentTask.UpdateProgramPointer(true);
								}
							}
						}
					} 
					catch(Exception caught)
					{
						Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "OnRapidExecutionStatusChange", caught);
					}
				}
				OnRapidExecutionStatusChanged(e);
			} 
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnRapidExecutionStatusChange", exc);
			}
		}

		private void OnMasterShipOtherClient(object sender, Dcl.Controller.MastershipPrivilegesArgs mp)
		{
			try
			{
				OnMastershipPrivilegesChanged(mp);
			} 
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnMasterShipOtherClient", exc);
			}
		}

		private void OnStateChange(object sender, Dcl.Controller.StateTypeArgs e)
		{
			try
			{
				_state = e.State;
				OnControllerStateChanged(e);
			} 
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnStateChange", exc);
			}
		}

		/// <summary>
		/// Pushes the new mode into every cached TaskData, because TaskData.SynchronizePersistens
		/// decides from its own copy of the mode whether syncing is allowed.
		/// </summary>
		private void OnOperatingModeChanged(object sender, Dcl.Controller.OperatingModeTypeArgs e)
		{
			try
			{
				_mode = e.OperatingMode;
				lock(_hashTaskData.SyncRoot)
				{
					foreach(TaskData td in _hashTaskData.Values)
					{
						td.Mode = _mode;
					}
				}
				OnControllerOperatingModeChanged(e);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnOperatingModeChanged", exc);
			}
		}

		/// <summary>
		/// Receives program changes from the current TaskData. They are forwarded unless program
		/// changes are asleep, except that SyncPers reloads are forwarded regardless. A suppressed
		/// change sets _bUpdate. Scope and module events follow unless the module was only
		/// reloaded; then the title and both pointers are re-sent.
		/// </summary>
		private void OnProgramChange(object sender, ProgramArgsEx e)
		{
			try
			{
				if ((!_bSleep && !_bSleepPrgChange) ||
					(e.InternalReason == ProgramChangeInt.SyncPers))
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_programChangeHandler != null)
						{
							targets = _programChangeHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((Dcl.Rapid.Task.ProgramChangeHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnProgramChange", caught, "Exception from called subscriber");
							}
						}
					}
				}
				else
				{
					_bUpdate = true;
				}
				// A plain ModuleReloaded keeps the same module selected, so only the title and
				// pointers are refreshed.
				if (e.Type != Dcl.Rapid.Task.ProgramChangeType.ModuleReloaded)
				{
					OnScopeChanged(EventArgs.Empty);
					OnActiveModuleChanged(this, EventArgs.Empty);
				}
				OnTitleTextChanged(EventArgs.Empty);
				System.DateTime dt = System.DateTime.Now;
				Dcl.Rapid.ProgramPointer pp = ProgramPointer;
				if (pp != null)
				{
					Dcl.Rapid.Task.PCPArgs args = new Dcl.Rapid.Task.PCPArgs(pp.Position, pp.Routine, pp.Type, dt, pp.Tick);
					OnPCPChange(this, args);
				}
				Dcl.Rapid.MotionPointer mp = MotionPointer;
				if (mp != null)
				{
					Dcl.Rapid.Task.PCPArgs args2 = new Dcl.Rapid.Task.PCPArgs(mp.Position, mp.Routine,
						Dcl.Rapid.RobExecutionType.Motion, dt, mp.Tick);
					OnMotionPointerChange(this, args2);
				}
			}
			catch(Exception caught)
			{
				// Unlike the other handlers here, every exception, not only GeneralException, goes
				// to ReThrowException.
				Dcl.ExceptionHelp.ReThrowException(this, "OnProgramChange", caught);
			}
		}

		/// <summary>
		/// Returns true when both are null, or when routine name, module name, task name and start
		/// and end row and column all match. Type and Tick are ignored. For example, the same
		/// position reported with tick 100 and then tick 200 counts as equal.
		/// </summary>
		private bool IsEqualPCPArgs(Dcl.Rapid.Task.PCPArgs arg1, Dcl.Rapid.Task.PCPArgs arg2)
		{
			if (arg1 == null && arg2 == null)
			{
				return true;
			}
			if ((arg1 == null && arg2 != null) ||
				(arg1 != null && arg2 == null))
			{
				return false;
			}
			if ((arg1.Routine == null && arg2.Routine != null) ||
				(arg1.Routine != null && arg2.Routine == null) || 
				(arg1.Routine != null && arg2.Routine != null && 
				arg1.Routine.Name != arg2.Routine.Name))
			{
				return false;
			}
			if ((arg1.PCPPos == null && arg2.PCPPos != null) ||
				(arg1.PCPPos != null && arg2.PCPPos == null))
			{
				return false;
			}
			if(arg1.PCPPos != null && arg2.PCPPos != null)
			{
				if (arg1.PCPPos.ModuleInfo.Name != arg2.PCPPos.ModuleInfo.Name)
				{
					return false;
				}
				if (arg1.PCPPos.ModuleInfo.TaskInfo.Name != arg2.PCPPos.ModuleInfo.TaskInfo.Name)
				{
					return false;
				}
				if (arg1.PCPPos.StartColumn != arg2.PCPPos.StartColumn ||
					arg1.PCPPos.StartRow != arg2.PCPPos.StartRow ||
					arg1.PCPPos.EndColumn != arg2.PCPPos.EndColumn ||
					arg1.PCPPos.EndRow != arg2.PCPPos.EndRow)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Filters program pointer events for subscribers. An event without a position clears the
		/// memory and is not forwarded, so the next real position goes out. A change that arrives
		/// while asleep is not remembered, so the same position is forwarded once it is reported
		/// again after waking.
		/// </summary>
		private void OnPCPChange(object sender, Dcl.Rapid.Task.PCPArgs e)
		{
			try
			{
				if (e.PCPPos == null)
				{
					//may generate false errors in combination with sync pers
					_lastPPsent2subscribers = null;
				}
				else if (!IsEqualPCPArgs(_lastPPsent2subscribers, e))
				{
					_lastPPsent2subscribers = null;
					if (!_bSleepInternal && !_bSleep && !_bSleepPcPChange)
					{
						_lastPPsent2subscribers = e;
						Delegate [] targets = null;
						lock(_lockObj)
						{
							if (_ppChangeHandler != null)
							{
								targets = _ppChangeHandler.GetInvocationList();
							}
						}
						if (targets != null)
						{
							for (int i = 0; i < targets.Length; i++)
							{
								Delegate target = targets[i];
								try
								{
									((Dcl.Rapid.Task.PCPChangeHandler) target).Invoke(this, e);
								} 
								catch(Exception caught)
								{
                                    Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnPCPChange", caught, "Exception from called subscriber");
								}
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnPCPChange", exc);
			}
		}

		/// <summary>
		/// Same filtering as OnPCPChange, but it also waits for a current module. Reading
		/// this.Module takes both task locks and throws after Dispose, which the catch here
		/// handles.
		/// </summary>
		private void OnMotionPointerChange(object sender, Dcl.Rapid.Task.PCPArgs e)
		{
			try
			{
				if (e.PCPPos == null)
				{
					//may generate false errors in combination with sync pers
					_lastMPsent2subscribers = null;
				}
				else if (!IsEqualPCPArgs(_lastMPsent2subscribers, e))
				{
					Delegate [] targets = null;
					_lastMPsent2subscribers = null;
					if (!_bSleepInternal && !_bSleep && !_bSleepPcPChange && this.Module != null)
					{
						_lastMPsent2subscribers = e;
						lock(_lockObj)
						{
							if (_mpChangeHandler != null)
							{
								targets = _mpChangeHandler.GetInvocationList();
							}
						}
						if (targets != null)
						{
							for (int i = 0; i < targets.Length; i++)
							{
								Delegate target = targets[i];
								try
								{
									((Dcl.Rapid.Task.MotionPointerChangeHandler) target).Invoke(this, e);
								} 
								catch(Exception caught)
								{
                                    Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnMotionPointerChange", caught, "Exception from called subscriber");
								}
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnMotionPointerChange", exc);
			}
		}

		/// <summary>
		/// Forwarded unless Sleep is active; TaskData has already cached the state and refreshed
		/// the pointers before calling here.
		/// </summary>
		private void OnExecutionStateChange(object sender, Dcl.Rapid.Task.ExecutionStateArgs e)
		{
			try
			{
				if (!_bSleep)
				{
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_exeStateChangeHandler != null)
						{
							targets = _exeStateChangeHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((Dcl.Rapid.Task.ExecutionStateChangeHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnExecutionStateChange", caught, "Exception from called subscriber");
							}
						}
					}
				}
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.HandleException(this, "OnExecutionStateChange", exc);
			}
		}
		#endregion

		#region Internal functions

		/// <summary>
		/// Called first inside the task-table lock in most members, so a concurrent Dispose is seen
		/// consistently.
		/// </summary>
		private void CheckDisposed()
		{
			if(_IsDisposed)
			{
				throw new ObjectDisposedException("ControllerServer");
			}
		}

		/// <summary>
		/// Connecting happens only when not yet connected, while disconnecting is unconditional,
		/// because removing an absent handler has no effect. Connecting clears both last-sent
		/// pointers so fresh values are forwarded. With no current task, only the flag is reset and
		/// a warning traced.
		/// </summary>
		private void ConnectTaskEvents(bool connect)
		{
			try
			{
				if (_currentTask != null)
				{
					if (connect)
					{
						if (!_eventsConnected)
						{
							_lastPPsent2subscribers = null;
							_lastMPsent2subscribers = null;
							_currentTask.TaskProgramPointerChanged 
								+= new Dcl.Rapid.Task.PCPChangeHandler(OnPCPChange);
							_currentTask.TaskMotionPointerChanged 
								+= new Dcl.Rapid.Task.MotionPointerChangeHandler(OnMotionPointerChange);
							_currentTask.TaskExecutionStateChanged 
								+= new Dcl.Rapid.Task.ExecutionStateChangeHandler(OnExecutionStateChange);
						}
					}
					else
					{
						_currentTask.TaskProgramPointerChanged 
							-= new Dcl.Rapid.Task.PCPChangeHandler(OnPCPChange);
						_currentTask.TaskMotionPointerChanged 
							-= new Dcl.Rapid.Task.MotionPointerChangeHandler(OnMotionPointerChange);
						_currentTask.TaskExecutionStateChanged 
							-= new Dcl.Rapid.Task.ExecutionStateChangeHandler(OnExecutionStateChange);
					}
					_eventsConnected = connect;
				}
				else
				{
					// Happens when routines are not cleanuped after use, such as tooldata dialog.
					Dcl.NetTrace.Write("TpsViewRapid/ControllerServer.cs Warning. ConnectTaskEvents but _currentTask == null\n");
					_eventsConnected = false;
				}
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "ConnectTaskEvents", ex);
			}
			catch(Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "ConnectTaskEvents 2", exc);
			}

		}

		/// <summary>
		/// Detaches all handlers from the current TaskData and clears the selection. The TaskData
		/// stays in _hashTaskData with its cached modules and pointers.
		/// </summary>
		private void ResetTask()
		{
			try
			{
				if (_currentTask != null)
				{
					_currentTask.TaskProgramChanged -= new TaskData.ProgramChangeHandler(OnProgramChange);
					ConnectTaskEvents(false);
				}
				_currentTask = null;
			} 
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "ResetTask", ex);
			}
			catch (Exception exc)
			{
				Dcl.ExceptionHelp.GenerateException(this, "ResetTask 2", exc);
			}
		}

		/// <summary>
		/// Reuses the TaskData cached under the task name or creates one with the current operating
		/// mode, then attaches program-change and pointer handlers. Callers hold
		/// _hashTaskData.SyncRoot, and the nested lock here reenters it.
		/// </summary>
		private void SwitchTask(Dcl.Rapid.TaskInfo ti)
		{
			ResetTask();
            if (ti != null)
			{
				lock(_hashTaskData.SyncRoot)
				{
					_currentTask = (TaskData) _hashTaskData[ti.Name];
					if (_currentTask == null)
					{
						_currentTask = new TaskData(_r, _c, ti, _mode);
						_hashTaskData.Add(ti.Name, _currentTask);
					}
				}
				_currentTask.TaskProgramChanged += new TaskData.ProgramChangeHandler(OnProgramChange);
				ConnectTaskEvents(true);
			}
		}
		
		/// <summary>
		/// Callers check that _currentTask is set before calling this.
		/// </summary>
		private void SwitchModule(Dcl.Rapid.ModuleInfo mi)
		{
			_currentTask.SetModule(mi);
		}
		#endregion

		#region ModuleData class
		/// <summary>
		/// Central accessor for the current task's module. It throws when no task is selected and
		/// returns null when the task has no current module.
		/// </summary>
		private ModuleData CurrentModuleData 
		{
			get 
			{
				ModuleData md;
				lock(_hashTaskData.SyncRoot)
				{
					CheckDisposed();
					if (_currentTask != null)
					{
						lock(_currentTask.SyncRoot)
						{
							md = _currentTask.CurrentModuleData;
						}
					}
					else
					{
						Dcl.NetTrace.Write("WARNING: ControllerServer. No active task in get_CurrentModuleData\n");
						throw new ArgumentException("No active task present!");
					}
				}
				return md;
			}
		}

		#endregion

		#region TaskData class
		/// <summary>
		/// Wraps one task. It caches program and task names, execution state, both pointers, the
		/// module list, and a ModuleData per module name. Execution-state and program-change events
		/// are attached at construction. Pointer events from the task are attached only while
		/// someone subscribes, and otherwise the pointer properties read live values.
		/// </summary>
		private class TaskData : IDisposable
		{
            #region Nested types

            /// <summary>
            /// Like the task's program-change handler, but with ProgramArgsEx, which carries an
            /// internal reason so SyncPers reloads can be recognized downstream.
            /// </summary>
            internal delegate void ProgramChangeHandler(object sender, ProgramArgsEx args);
			#endregion

            #region Events
            public event Dcl.Rapid.Task.ExecutionStateChangeHandler TaskExecutionStateChanged
			{
				add
				{
					lock(_lockObj)
					{
						_exeStateChangeHandler += value;
					}
				}
				remove
				{
					lock(_lockObj)
					{
						_exeStateChangeHandler -= value;
					}
				}
			}

            public event ProgramChangeHandler TaskProgramChanged
			{
				add
				{
					lock(_lockObj)
					{
						_programChangeHandler += value;
					}
				}
				remove
				{
					lock(_lockObj)
					{
						_programChangeHandler -= value;
					}
				}
			}

			/// <summary>
			/// The first subscriber attaches this object to the task's PCPChange and refreshes the
			/// cached pointer without raising an event. Removing the last subscriber detaches it.
			/// While attached, ProgramPointer returns the cached value.
			/// </summary>
			public event Dcl.Rapid.Task.PCPChangeHandler TaskProgramPointerChanged
			{
				add
				{
					lock(_lockObj)
					{
						if (_ppChangeHandler == null)
						{
							_ppChangeHandler += value;
							_t.PCPChange += new Dcl.Rapid.Task.PCPChangeHandler(OnPCPChange);
							UpdateProgramPointer(false);
						}
						else
						{
							_ppChangeHandler += value;
						}
					}
				}
				remove
				{
					lock(_lockObj)
					{
						_ppChangeHandler -= value;
						if (_ppChangeHandler == null)
						{
							_t.PCPChange -= new Dcl.Rapid.Task.PCPChangeHandler(OnPCPChange);
						}
					}
				}
			}

			/// <summary>
			/// Mirrors TaskProgramPointerChanged for the motion pointer: attaches to the task on
			/// the first subscriber and detaches after the last.
			/// </summary>
			public event Dcl.Rapid.Task.MotionPointerChangeHandler TaskMotionPointerChanged
			{
				add
				{
					lock(_lockObj)
					{
						if (_mpChangeHandler == null)
						{
							_mpChangeHandler += value;
							_t.MotionPointerChange += new Dcl.Rapid.Task.MotionPointerChangeHandler(OnMotionPointerChange);
							UpdateMotionPointer(false);
						}
						else
						{
						    _mpChangeHandler += value;
						}
					}
				}
				remove
				{
					lock(_lockObj)
					{
						_mpChangeHandler -= value;
						if (_mpChangeHandler == null)
						{
							_t.MotionPointerChange -= new Dcl.Rapid.Task.MotionPointerChangeHandler(OnMotionPointerChange);
						}
					}
				}
			}
            #endregion

            #region Fields

            /// <summary>
            /// HResult values that UpdateProgramPointer and UpdateMotionPointer treat as "no
            /// pointer", clearing the cache without reporting an error.
            /// </summary>
            private const int ProgramPointerNotDefined = -1073442809;
            private const int MotionPointerNotDefined = -1073445883;
            private Dcl.Rapid.Task _t;
			private Hashtable _hashModuleData = new Hashtable();
			private Dcl.Rapid.RobSymbolDynamic [] _modules;
			private ModuleData _currentModule;
			private Dcl.Rapid.ProgramPointer _pp;
			private Dcl.Rapid.MotionPointer _mp;
			private string _stPrgName = null;
			private string _stName = null;
			private ProgramChangeHandler _programChangeHandler;
			private Dcl.Rapid.Task.ExecutionStateChangeHandler _exeStateChangeHandler;
			private Dcl.Rapid.Task.PCPChangeHandler _ppChangeHandler;
			private Dcl.Rapid.Task.MotionPointerChangeHandler _mpChangeHandler;
			private Dcl.Rapid.ExecutionState _exeState = Dcl.Rapid.ExecutionState.Unavailable;
			private object _lockObj = new object();
			private Dcl.Rapid.Rapid _r;
			/// <summary>
			/// Public lock used by ControllerServer as its inner lock and by OnProgramChange here,
			/// so program-change handling and outer reads of this task do not interleave.
			/// </summary>
			public object SyncRoot = new object();
			/// <summary>
			/// Pending pointer events. The thread that adds to an empty list becomes the one that
			/// processes it; later arrivals only enqueue.
			/// </summary>
			private System.Collections.ArrayList _receivedPP = null;
			private System.Collections.ArrayList _receivedMP = null;
			/// <summary>
			/// Tick of the last accepted event, used to reject stale or duplicate pointer events.
			/// </summary>
			private uint _processedPPtime = 0;
			private uint _processedMPtime = 0;
			private Dcl.Controller _c;
			private Dcl.Controller.OperatingModeType _mode;
			/// <summary>
			/// Set only while TryReload runs; OnTaskProgramChanged delivers nothing while it is
			/// set.
			/// </summary>
			private bool _bSleepInternal = false;

            #endregion

            #region Constructors

            /// <summary>
            /// Pointer queues are created before subscribing, so an early event never finds them
            /// missing.
            /// </summary>
            public TaskData(Dcl.Rapid.Rapid r, Dcl.Controller c, Dcl.Rapid.TaskInfo ti,
				Dcl.Controller.OperatingModeType mode)
			{
				try
				{
					_processedPPtime = 0;
					_processedMPtime = 0;
					_receivedPP = new System.Collections.ArrayList();
					_receivedMP = new System.Collections.ArrayList();
					_r = r;
					_c = c;
					_mode = mode;
					_t = new Dcl.Rapid.Task(ti);
					_t.ExecutionStateChange += new Dcl.Rapid.Task.ExecutionStateChangeHandler(OnExecutionStateChange);
					_t.ProgramChange += new Dcl.Rapid.Task.ProgramChangeHandler(OnProgramChange);
				} 
				catch(GeneralException ex)
				{
					Dcl.ExceptionHelp.ReThrowException(this, "TaskData", ex);
				}
				catch(Exception exc)
				{
					Dcl.ExceptionHelp.GenerateException(this, "TaskData", exc);
				}
			}
            #endregion

            #region Public functions

            /// <summary>
            /// Disposes every cached ModuleData and detaches from the task before disposing it.
            /// </summary>
            public void Dispose()
			{
				_currentModule = null;
				lock(_hashModuleData.SyncRoot)
				{
					foreach(ModuleData md in _hashModuleData.Values)
					{
						md.Dispose();
					}
					_hashModuleData.Clear();
				}
				if (_t != null)
				{
					_t.ProgramChange -= new Dcl.Rapid.Task.ProgramChangeHandler(OnProgramChange);
					_t.ExecutionStateChange -= new Dcl.Rapid.Task.ExecutionStateChangeHandler(OnExecutionStateChange);
					_t.Dispose();
					_t = null;
				}
			}

			public Dcl.Rapid.Task Task
			{
				get
				{
					return _t;
				}
			}

			/// <summary>
			/// Cached on first read. Reload clears the cache, and UpdateProgramName compares
			/// against it to detect renames.
			/// </summary>
			public string ProgramName
			{
				get
				{
					if (_stPrgName == null)
					{
						_stPrgName = _t.ProgramName;
					}
					return _stPrgName;
				}
			}

			public string Name
			{
				get
				{
					if (_stName == null)
					{
						_stName = _t.Name;
					}
					return _stName;
				}
			}

			/// <summary>
			/// Unavailable doubles as "not yet read", so if the task really reports Unavailable, it
			/// is read again on every get.
			/// </summary>
			public Dcl.Rapid.ExecutionState TaskExecutionState
			{
				get
				{
					if (_exeState == Dcl.Rapid.ExecutionState.Unavailable)
					{
						//Init when no event on this one
						_exeState = _t.ExecutionState;
					}
					return _exeState;
				}
			}

			public Dcl.Rapid.RobSymbolDynamic [] Modules
			{
				get
				{
					if (_modules == null)
					{
						UpdateModuleList();
					}
					return _modules;
				}
			}

			public Dcl.Controller.OperatingModeType Mode
			{
				set
				{
					_mode = value;
				}
			}

			public ModuleData CurrentModuleData 
			{
				get 
				{
					return _currentModule;
				}
			}

			/// <summary>
			/// With no subscriber, the value is read live from the task on every get, null when the
			/// task has none, as UpdateMotionPointer reads it. Once someone subscribes, the cached
			/// value is returned, and pointer events keep it current.
			/// </summary>
			public Dcl.Rapid.MotionPointer MotionPointer
			{
				get
				{
					if (_mpChangeHandler == null)
					{
						UpdateMotionPointer(false);
					}
					return _mp;
				}
				set
				{
					_mp = value;
				}
			}

			public Dcl.Rapid.ProgramPointer ProgramPointer
			{
				get
				{
					if (_ppChangeHandler == null)
					{
						UpdateProgramPointer(false);
					}
					return _pp;
				}
				set
				{
					_pp = value;
				}
			}
			
			/// <summary>
			/// Reads the pointer from the task. When asked, it queues OnPCPChange2 on the thread
			/// pool with the value read, null included, so subscribers run on another thread. The
			/// known "not defined" HResult clears the pointer silently; any other failure clears it
			/// and is reported.
			/// </summary>
			public void UpdateProgramPointer(bool bSendPPEvent)
			{
				try
				{
					if (_t != null)
					{
						_pp = _t.ProgramPointer;
					}
					else
					{
						_pp = null;
					}
					if (bSendPPEvent)
					{
						System.Threading.ThreadPool.QueueUserWorkItem(new 
							System.Threading.WaitCallback(OnPCPChange2), _pp);
					}
				} 
				catch(GeneralException ex)
				{
					if (ex.HResult == ProgramPointerNotDefined)
					{
						_pp = null;
					}
					else
					{
						_pp = null;
						Dcl.ExceptionHelp.HandleException(this, "UpdateProgramPointer", ex);
					}
				}
				catch (Exception exc)
				{
					_pp = null;
					Dcl.ExceptionHelp.HandleException(this, "UpdateProgramPointer 2", exc);
				}
			}

			/// <summary>
			/// Motion counterpart of UpdateProgramPointer, with the same queuing and error
			/// handling.
			/// </summary>
			public void UpdateMotionPointer(bool bSendMPEvent)
			{
				try
				{
					if (_t != null)
					{
						_mp = _t.MotionPointer;
					}
					else
					{
						_mp = null;
					}
					if (bSendMPEvent)
					{
						System.Threading.ThreadPool.QueueUserWorkItem(new 
							System.Threading.WaitCallback(OnMotionPointerChange2), _mp);
					}
				} 
				catch(GeneralException ex)
				{
					if (ex.HResult == MotionPointerNotDefined)
					{
						_mp = null;
					}
					else
					{
						_mp = null;
						Dcl.ExceptionHelp.HandleException(this, "UpdateMotionPointer", ex);
					}
				}
				catch (Exception exc)
				{
					_mp = null;
					Dcl.ExceptionHelp.HandleException(this, "UpdateMotionPointer 2", exc);
				}
			}

			/// <summary>
			/// Re-searches the task's modules by URL and rebuilds the current module as a fresh
			/// ModuleData if a module with its name still exists. The finally block disposes every
			/// cached ModuleData and leaves only the new current one cached. For example, with A
			/// current and A, B cached, the cache afterwards holds a new A, or nothing if A is
			/// gone.
			/// </summary>
			public void UpdateModuleList()
			{
				try
				{
					try
					{
						if (_t != null)
						{
							Dcl.Rapid.SearchPropertiesLimited search;

							Dcl.Rapid.SearchPropertiesLimited.ResetSearchProperties(out search);
							search.Types = Dcl.Rapid.SymbolType.Modules;
							search.Method = Dcl.Rapid.SymbolSearchMethod.Literal;
							_modules = _r.SearchSymbolsAndGetProperties(search, "", "", 
								_t.Info.Url);
						}
						else
						{
							_modules = null;
						}
						string stModuleName = string.Empty;
						if (_currentModule != null)
						{
							stModuleName = _currentModule.Name;
							if (_hashModuleData != null && 
								!_hashModuleData.Contains(_currentModule.Name))
							{
								// A current module outside the cache is disposed here; cached ones
								// are disposed in the finally block.
								_currentModule.Dispose();
							}
						}
						_currentModule = null;
						if (stModuleName != string.Empty && _modules != null)
						{
							for(int i = 0; i < _modules.Length; ++i)
							{
								if (stModuleName == _modules[i].Name)
								{
									_currentModule = new ModuleData(_r, _c, 
										new Dcl.Rapid.ModuleInfo(_modules[i]));
									break;
								}
							}
						}
					} 
					catch(GeneralException ex)
					{
						_currentModule = null;
						Dcl.ExceptionHelp.ReThrowException(this, "UpdateModuleList", ex);
					}
					catch(Exception exc)
					{
						_currentModule = null;
						Dcl.ExceptionHelp.GenerateException(this, "UpdateModuleList", exc);
					}
				}
				finally
				{
					if (_hashModuleData != null)
					{
						lock(_hashModuleData.SyncRoot)
						{
							foreach (Object ob in _hashModuleData.Values)
							{
								ModuleData md = ob as ModuleData;
								md.Dispose();
							}
							_hashModuleData.Clear();
							if (_currentModule != null)
							{
								_hashModuleData.Add(_currentModule.Name, _currentModule);
							}
						}
					}
				}
			}

			/// <summary>
			/// Does nothing until the name has been read once. After that, a changed name is stored
			/// and a ProgramNameChanged event is queued on the thread pool.
			/// </summary>
			public void UpdateProgramName()
			{
				try
				{
					if (_stPrgName != null)
					{
						string stPrgName = _t.ProgramName;
						if (_stPrgName != stPrgName)
						{
							_stPrgName = stPrgName;
							System.Threading.ThreadPool.QueueUserWorkItem(new 
								System.Threading.WaitCallback(OnTaskProgramChanged2), 
								new ProgramArgsEx(default(Dcl.Rapid.Task.RapidModuleChangeInfo), 
								Dcl.Rapid.Task.ProgramChangeType.ProgramNameChanged, System.DateTime.Now, 
								ProgramChangeInt.ProgramNameChanged));
						}
					}
				} 
				catch(GeneralException ex)
				{
					Dcl.ExceptionHelp.ReThrowException(this, "UpdateProgramName", ex);
				}
				catch(Exception exc)
				{
					Dcl.ExceptionHelp.GenerateException(this, "UpdateProgramName", exc);
				}
			}

			/// <summary>
			/// Reuses the ModuleData cached under the module name or creates and caches one, then
			/// runs a non-forced persistent sync. A null argument just clears the current module.
			/// </summary>
			public void SetModule(Dcl.Rapid.ModuleInfo mi)
			{
				try
				{
					if (_currentModule != null && _hashModuleData != null && 
						!_hashModuleData.Contains(_currentModule.Name))
					{
						_currentModule.Dispose();
					}
					_currentModule = null;
					if (mi != null)
					{
						lock(_hashModuleData.SyncRoot)
						{
							_currentModule = (ModuleData) _hashModuleData[mi.Name];
							if (_currentModule == null)
							{
								_currentModule = new ModuleData(_r, _c, mi);
								_hashModuleData.Add(mi.Name, _currentModule);
							}
						}
						SynchronizePersistens();
					}
				} 
				catch(GeneralException ex)
				{
					Dcl.ExceptionHelp.ReThrowException(this, "SetModule 1", ex);
				}
				catch(Exception exc)
				{
					Dcl.ExceptionHelp.GenerateException(this, "SetModule 2", exc);
				}
			}

			public void SynchronizePersistens()
			{
				try
				{
					SynchronizePersistens(false);
				} 
				catch(GeneralException ex)
				{
					Dcl.ExceptionHelp.ReThrowException(this, "SynchronizePersistens", ex);
				}
				catch(Exception exc)
				{
					Dcl.ExceptionHelp.GenerateException(this, "SynchronizePersistens", exc);
				}
			}

			/// <summary>
			/// Gives up unless the mode is Auto or this client holds Rapid mastership. Forced calls
			/// sync even while running; otherwise only a non-running task is synced. A successful
			/// sync queues a ModuleReloaded event tagged SyncPers, which ControllerServer forwards
			/// even while asleep.
			/// </summary>
			public void SynchronizePersistens(bool force)
			{
				ModuleData md = _currentModule;
				if (md != null)
				{
					try
					{
						if (_mode != Dcl.Controller.OperatingModeType.Auto && 
							!_c.IsMaster(Dcl.MastershipResource.Rapid))
						{
							return;
						}
						bool bSynced = false;
						if (force)
						{
							bSynced = md.SynchronizePersistens();
						}
						else if (TaskExecutionState != Dcl.Rapid.ExecutionState.Running)
						{
							bSynced = md.SynchronizePersistens();
						}
						if (bSynced)
						{
							System.Threading.ThreadPool.QueueUserWorkItem(new 
								System.Threading.WaitCallback(OnTaskProgramChanged2), 
								new ProgramArgsEx(default(Dcl.Rapid.Task.RapidModuleChangeInfo), 
								Dcl.Rapid.Task.ProgramChangeType.ModuleReloaded, System.DateTime.Now, 
								ProgramChangeInt.SyncPers));
						}
					} 
					catch(Exception exc)
					{
						Dcl.ExceptionHelp.GenerateException(this, "SynchronizePersistens 3 ", exc);
					}
				}
			}
            #endregion

            #region Non-public methods
            /// <summary>
            /// Events are serialized through _receivedPP. Ticks of 0 or uint.MaxValue are always
            /// accepted; otherwise only newer ticks are, or ones older by more than 10000. For
            /// example, with 5000 processed, 4990 is dropped, while 100 after 20000 is accepted.
            /// After each step, queued events whose tick is not above the newest are skipped: [10,
            /// 20, 30] collapses to [30], but a 0 at the front stops the skipping.
            /// </summary>
            private void OnPCPChange(object sender, Dcl.Rapid.Task.PCPArgs e)
			{
				try
				{
					bool bContinue = false;
					lock(_receivedPP.SyncRoot)
					{
						_receivedPP.Add(e);
						if(_receivedPP.Count == 1)
						{
							bContinue = true;
						}
					}
					while(bContinue)
					{
						Dcl.Rapid.Task.PCPArgs args;
						lock(_receivedPP.SyncRoot)
						{
							args = _receivedPP[0] as Dcl.Rapid.Task.PCPArgs;
						}
						if(args == null)
						{
							Dcl.NetTrace.Write("ERROR: TpsViewRapid/ControllerServer.cs OnPCPChange processing job gave null!!!!\n");
						}
						else if (args.Tick == 0 || args.Tick == uint.MaxValue || 
							args.Tick > _processedPPtime ||
							(args.Tick < _processedPPtime && 
							(_processedPPtime - args.Tick) > 10000))
						{
							_processedPPtime = args.Tick;
							if (args.PCPPos == null)
							{
								_pp = null;
							}
							else
							{
								// The cached pointer is replaced before subscribers run, so a
								// handler reading ProgramPointer sees the value it is told about.
								_pp = new Dcl.Rapid.ProgramPointer(args.PCPPos, args.Routine, 
									args.Tick, args.Type);
							}
							Delegate [] targets = null;
							lock(_lockObj)
							{
								if (_ppChangeHandler != null)
								{
									targets = _ppChangeHandler.GetInvocationList();
								}
							}
							if (targets != null && targets.Length >= 0)
							{
								for (int i = 0; i < targets.Length; i++)
								{
									Delegate target = targets[i];
									try
									{
										((Dcl.Rapid.Task.PCPChangeHandler) target).Invoke(this, args);
									} 
									catch(Exception caught)
									{
                                        Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnPCPChange", caught, "Exception from called subscriber");
									}
								}
							}
						}
						// Removal and the continue decision share one lock with the enqueue step,
						// so an event added concurrently is either picked up here or makes its
						// sender the next processor.
						lock(_receivedPP.SyncRoot)
						{
							_receivedPP.RemoveAt(0);
							while (_receivedPP.Count > 1)
							{
								Dcl.Rapid.Task.PCPArgs last = 
									_receivedPP[_receivedPP.Count-1] as Dcl.Rapid.Task.PCPArgs;
								Dcl.Rapid.Task.PCPArgs first = 
									_receivedPP[0] as Dcl.Rapid.Task.PCPArgs;
								if (first.Tick == 0 || first.Tick == uint.MaxValue ||
									first.Tick > last.Tick)
								{
									// Does not remove any more
									break;
								}
								_receivedPP.RemoveAt(0);
							}
							if (_receivedPP.Count > 0)
							{
								bContinue = true;
							}
							else
							{
								bContinue = false;
							}
						}
					}
				}
				catch(Exception caught)
				{
					Dcl.ExceptionHelp.HandleException(this, "OnPCPChange", caught);
				}
			}

			/// <summary>
			/// Same queue and tick rules as OnPCPChange for the motion pointer.
			/// </summary>
			private void OnMotionPointerChange(object sender, Dcl.Rapid.Task.PCPArgs e)
			{
				try
				{
					bool bContinue = false;
					lock(_receivedMP.SyncRoot)
					{
						_receivedMP.Add(e);
						if(_receivedMP.Count == 1)
						{
							bContinue = true;
						}
					}
					while(bContinue)
					{
						Dcl.Rapid.Task.PCPArgs args = _receivedMP[0] as Dcl.Rapid.Task.PCPArgs;
						if(args == null)
						{
							Dcl.NetTrace.Write("ERROR: TpsViewRapid/ControllerServer.cs OnMotionPointerChange processing job gave null!!!!\n");
						}
						else if (args.Tick == 0 || args.Tick == uint.MaxValue || 
							args.Tick > _processedMPtime ||
							(args.Tick < _processedMPtime && 
							(_processedMPtime - args.Tick) > 10000))
						{
							_processedMPtime = args.Tick;
							// An accepted event without position or routine only clears the cached
							// pointer and notifies no one, unlike the program pointer path, which
							// forwards the empty event.
							if (args.PCPPos != null && args.Routine != null)
							{
								if (args.PCPPos == null)
								{
									_mp = null;
								}
								else
								{
									_mp = new Dcl.Rapid.MotionPointer(args.PCPPos, args.Routine, args.Tick);
								}
								Delegate [] targets = null;
								lock(_lockObj)
								{
									if (_mpChangeHandler != null)
									{
										targets = _mpChangeHandler.GetInvocationList();
									}
								}
								if (targets != null)
								{
									for (int i = 0; i < targets.Length; i++)
									{
										Delegate target = targets[i];
										try
										{
											((Dcl.Rapid.Task.MotionPointerChangeHandler) target).Invoke(this, args);
										} 
										catch(Exception caught)
										{
                                            Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnMotionPointerChange", caught, "Exception from called subscriber");
										}
									}
								}
							}
							else
							{
								// Event contains no position, ie no motion pointer available.
								_mp = null;
							}
						}
						lock(_receivedMP.SyncRoot)
						{
							_receivedMP.RemoveAt(0);
							while (_receivedMP.Count > 1)
							{
								Dcl.Rapid.Task.PCPArgs last = 
									_receivedMP[_receivedMP.Count-1] as Dcl.Rapid.Task.PCPArgs;
								Dcl.Rapid.Task.PCPArgs first = 
									_receivedMP[0] as Dcl.Rapid.Task.PCPArgs;
								if (first.Tick == 0 || first.Tick == uint.MaxValue ||
									first.Tick > last.Tick)
								{
									// Does not remove any more
									break;
								}
								_receivedMP.RemoveAt(0);
							}
							if (_receivedMP.Count > 0)
							{
								bContinue = true;
							}
							else
							{
								bContinue = false;
							}
						}
					}
				}
				catch(Exception caught)
				{
					Dcl.ExceptionHelp.HandleException(this, "OnMotionPointerChange", caught);
				}
			}

			/// <summary>
			/// Wraps Reload so that OnTaskProgramChanged calls made meanwhile deliver nothing; the
			/// flag is cleared in finally.
			/// </summary>
			private void TryReload()
			{
				try
				{
					_bSleepInternal = true;
					Reload();
				} 
				finally
				{
					_bSleepInternal = false;
				}
			}

			/// <summary>
			/// Remembers the current routine name, drops cached names, rebuilds the module list,
			/// and reselects the routine by name in the new current module. If several routines
			/// share the name, the last one found in the loop is chosen.
			/// </summary>
			private void Reload()
			{
				try
				{
					ModuleData md = _currentModule;
					string stRoutine = string.Empty;
					if (md != null && md.RoutineInfo != null)
					{
						stRoutine = md.RoutineInfo.Name;
					}
					_stPrgName = null;
					_stName = null;
					UpdateModuleList();
					if (_currentModule != null && stRoutine != null && _currentModule.Routines != null)
					{
						Dcl.Rapid.RoutineInfo ri = null;
						foreach(Dcl.Rapid.RobSymbolDynamic rsd in _currentModule.Routines)
						{
							if (rsd.Name == stRoutine)
							{
								ri = new Dcl.Rapid.RoutineInfo(Dcl.Rapid.RoutineInfo.CreateFromUrl(rsd.Url));
							}
						}
						if (ri != null)
						{
							_currentModule.SetRoutine(ri);
						}
					}
				} 
				catch(GeneralException ex)
				{
					Dcl.ExceptionHelp.ReThrowException(this, "Reload", ex);
				}
				catch(Exception exc)
				{
					Dcl.ExceptionHelp.GenerateException(this, "Reload", exc);
				}
			}

			/// <summary>
			/// Handles task program changes under SyncRoot. A reload of the current module reloads
			/// it and notifies. A reload of another cached module refreshes it silently. Any other
			/// change reloads the whole task. Without a current module, only a program rename
			/// triggers a reload. Pointer refreshes and subscriber notification happen after the
			/// lock is released.
			/// </summary>
			private void OnProgramChange(object sender, Dcl.Rapid.Task.ProgramArgs e)
			{
				try
				{
					bool bDoIt = false;
					lock(SyncRoot)
					{
						// task local currentmoduledata can not be changed concurrently!
						ModuleData md = _currentModule;
						if (md != null)
						{
							if (e.Type == Dcl.Rapid.Task.ProgramChangeType.ModuleReloaded)
							{
								string stName = e.ChangeInfo.Name;
								if (md.Name == stName)
								{
									bDoIt = true;
									md.Reload();
								}
								else
								{
									// Current module not affected, update another module
									lock(_hashModuleData.SyncRoot)
									{
										// ModuleData.Reload changes only the module's own state,
										// not the hashtable being enumerated here.
										foreach (string ss in _hashModuleData.Keys)
										{
											if (ss == stName)
											{
												((ModuleData) (_hashModuleData[ss])).Reload();
											}
										}
									}
								}
							}
							else
							{
								bDoIt = true;
								TryReload();
							}
						}
						else
						{
							if (e.Type == Dcl.Rapid.Task.ProgramChangeType.ProgramNameChanged)
							{
								bDoIt = true;
								TryReload();
							}
						}
					}
					if (bDoIt)
					{
						UpdateProgramPointer(true);
						UpdateMotionPointer(true);
						// Subscribers get this event synchronously, on the thread that delivered
						// the task's change.
						OnTaskProgramChanged(new ProgramArgsEx(e));
					}
				}
				catch (Exception exc)
				{
					Dcl.ExceptionHelp.HandleException(this, "OnProgramChange", exc);
				}			
			}

			/// <summary>
			/// Thread-pool callback for UpdateProgramPointer. A null pointer becomes args with no
			/// position and tick 0, which the tick check accepts, so subscribers are told that the
			/// pointer is gone.
			/// </summary>
			private void OnPCPChange2(object obj)
			{
				try
				{
					Dcl.Rapid.ProgramPointer pp = obj as Dcl.Rapid.ProgramPointer;
					System.DateTime dt = System.DateTime.Now;
					Dcl.Rapid.Task.PCPArgs args = null;
					if (pp != null)
					{
						args = new Dcl.Rapid.Task.PCPArgs(pp.Position, pp.Routine, 
							pp.Type, dt, pp.Tick);
					}
					else
					{
						args = new Dcl.Rapid.Task.PCPArgs(null, null, 
							Dcl.Rapid.RobExecutionType.NotDefined, dt, 0);
					}
					OnPCPChange(this, args);
				} 
				catch(Exception caught)
				{
					Dcl.ExceptionHelp.HandleException(this, "OnPCPChange2", caught);
				}
			}

			/// <summary>
			/// Same as OnPCPChange2 for the motion pointer; the empty case only clears the cache,
			/// because OnMotionPointerChange does not forward it.
			/// </summary>
			private void OnMotionPointerChange2(object obj)
			{
				try
				{
					Dcl.Rapid.MotionPointer mp = obj as Dcl.Rapid.MotionPointer;
					System.DateTime dt = System.DateTime.Now;
					Dcl.Rapid.Task.PCPArgs args = null;
					if (mp != null)
					{
						args = new Dcl.Rapid.Task.PCPArgs(mp.Position, mp.Routine, 
							Dcl.Rapid.RobExecutionType.Motion, dt, mp.Tick);
					}
					else
					{
						args = new Dcl.Rapid.Task.PCPArgs(null, null, 
							Dcl.Rapid.RobExecutionType.NotDefined, dt, 0);
					}
					OnMotionPointerChange(this, args);
				} 
				catch(Exception caught)
				{
					Dcl.ExceptionHelp.HandleException(this, "OnMotionPointerChange2", caught);
				}
			}

			/// <summary>
			/// Thread-pool entry for queued program-change events from UpdateProgramName and
			/// SynchronizePersistens.
			/// </summary>
			private void OnTaskProgramChanged2(object obj)
			{
				try
				{
					OnTaskProgramChanged(obj as ProgramArgsEx);
				} 
				catch(Exception caught)
				{
					Dcl.ExceptionHelp.HandleException(this, "OnTaskProgramChanged2", caught);
				}
			}

			/// <summary>
			/// The sleep check and the list copy happen under the same lock, so an event is either
			/// fully delivered to the copied list or not delivered at all.
			/// </summary>
			private void OnTaskProgramChanged(ProgramArgsEx e)
			{
				Delegate [] targets = null;
				lock(_lockObj)
				{
					// Do not raise this event when sleeping, but raise anyway if gui updates is
					// triggered from inside a Reload operation.
					if (_programChangeHandler != null && !_bSleepInternal)
					{
						targets = _programChangeHandler.GetInvocationList();
					}
				}
				if (targets != null)
				{
					for (int i = 0; i < targets.Length; i++)
					{
						Delegate target = targets[i];
						try
						{
							((ProgramChangeHandler) target).Invoke(this, e);
						} 
						catch(Exception caught)
						{
                            Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnProgramChange", caught, "Exception from called subscriber");
						}
					}
				}
			}

			/// <summary>
			/// Caches the state first, so SynchronizePersistens sees the new value when checking
			/// for Running. The pointers are refreshed with queued events, and a Stopped state
			/// triggers a non-forced sync before subscribers are called.
			/// </summary>
			private void OnExecutionStateChange(object sender, Dcl.Rapid.Task.ExecutionStateArgs e)
			{
				try
				{
					_exeState = e.ExecutionState;
					UpdateProgramPointer(true);
					UpdateMotionPointer(true);
					if (e.ExecutionState == Dcl.Rapid.ExecutionState.Stopped)
					{
						SynchronizePersistens();
					}
					Delegate [] targets = null;
					lock(_lockObj)
					{
						if (_exeStateChangeHandler != null)
						{
							targets = _exeStateChangeHandler.GetInvocationList();
						}
					}
					if (targets != null)
					{
						for (int i = 0; i < targets.Length; i++)
						{
							Delegate target = targets[i];
							try
							{
								((Dcl.Rapid.Task.ExecutionStateChangeHandler) target).Invoke(this, e);
							} 
							catch(Exception caught)
							{
                                Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "OnExecutionStateChange", caught, "Exception from called subscriber");
							}
						}
					}
				}
				catch (Exception exc)
				{
					Dcl.ExceptionHelp.HandleException(this, "OnExecutionStateChange", exc);
				}
			}
			#endregion
		}
		#endregion

		#region ModuleData class
		/// <summary>
		/// Wraps one module. It caches the routine list, row count (-1 means unread), attributes
		/// (re-read when _bReadModAtt is set), the current routine, and a RoutineInfo per routine
		/// name.
		/// </summary>
		private class ModuleData : IDisposable
		{
			private Hashtable _hashRoutineData = new Hashtable();
			private Dcl.Rapid.Module _m;
			private Dcl.Rapid.RobSymbolDynamic [] _routines;
			private Dcl.Rapid.RoutineInfo _currentRoutine;
			private int _nModuleRowCount = -1;
			private Dcl.Rapid.ModuleAttributes _mAttr;
			private bool _bReadModAtt = true;
			private Dcl.Rapid.Rapid _r;
			private Dcl.Controller _c;

			/// <summary>
			/// If the routine search fails, the module just opened is disposed before the exception
			/// is passed on.
			/// </summary>
			public ModuleData(Dcl.Rapid.Rapid r, Dcl.Controller c, Dcl.Rapid.ModuleInfo mi)
			{
				try
				{
					_r = r;
					_c = c;
					_m = new Dcl.Rapid.Module(mi);
					UpdateRoutineList();
				}
				catch(GeneralException ex)
				{
					RemoveModule();
					Dcl.ExceptionHelp.ReThrowException(this, "ModuleData", ex);
				}
				catch(Exception exc)
				{
					RemoveModule();
					Dcl.ExceptionHelp.GenerateException(this, "ModuleData", exc);
				}
			}

			private void RemoveModule()
			{
				if(_m != null)
				{
					_m.Dispose();
					_m = null;
				}
			}

			/// <summary>
			/// Clears the routine cache and releases the module; the cached routine list is left as
			/// is.
			/// </summary>
			public void Dispose()
			{
				_currentRoutine = null;
				lock(_hashRoutineData.SyncRoot)
				{
					_hashRoutineData.Clear();
				}
				RemoveModule();
			}

			public Dcl.Rapid.RobSymbolDynamic [] Routines
			{
				get
				{
					if (_routines == null)
					{
						UpdateRoutineList();
					}
					return _routines;
				}
			}

			/// <summary>
			/// Read from the module on first use and after UpdateModuleRowCount. A failure is
			/// passed to GenerateException, and whatever value is cached is returned.
			/// </summary>
			public int ModuleRowCount
			{
				get
				{
					try
					{
						if (_nModuleRowCount == -1)
						{
							_nModuleRowCount = _m.RowCount;
						}
					} 
					catch(Exception exc)
					{
						Dcl.ExceptionHelp.GenerateException(this, "UpdateModuleRowCount 2", exc);
					}
					return _nModuleRowCount;
				}
			}

			public Dcl.Rapid.Module Module
			{
				get
				{
					return _m;
				}
			}

			/// <summary>
			/// Read once and reused until Reload sets _bReadModAtt again.
			/// </summary>
			public Dcl.Rapid.ModuleAttributes ModuleAttributes
			{
				get
				{
					if (_bReadModAtt)
					{
						_mAttr = _m.Attributes;
						_bReadModAtt = false;
					}
					return _mAttr;
				}
			}

			public bool DynamicModule 
			{
				get
				{
					try
					{
						return _m.Type == Dcl.Rapid.ModuleType.Dynamic;
					} 
					catch(Exception exc)
					{
						Dcl.ExceptionHelp.GenerateException(this, "get DynamicModule", exc);
					}
					return false;
				}
			}

			/// <summary>
			/// True when attributes are missing or any of encoded, no-view, read-only or view-only
			/// is set.
			/// </summary>
			public bool ProtectedModule
			{
				get
				{
					bool bRet = true;
					Dcl.Rapid.ModuleAttributes ma = ModuleAttributes;
					if(ma != null)
					{
						bRet = ma.Encoded || ma.NoView || ma.ReadOnly || ma.ViewOnly;
					}
					return bRet;
				}
			}

			public string Name
			{
				get
				{
					return _m.Name;
				}
			}

			public Dcl.Rapid.RoutineInfo RoutineInfo
			{
				get
				{
					return _currentRoutine;
				}
			}

			/// <summary>
			/// Searches procedures, functions and traps by literal name under the module's URL. On
			/// failure the list becomes null before the error is passed on.
			/// </summary>
			public void UpdateRoutineList()
			{
				try
				{
					if (_m != null)
					{
						Dcl.Rapid.SearchPropertiesLimited search;

						Dcl.Rapid.SearchPropertiesLimited.ResetSearchProperties(out search);
						search.Types = Dcl.Rapid.SymbolType.Procedures | Dcl.Rapid.SymbolType.Functions | Dcl.Rapid.SymbolType.Traps;
						search.Method = Dcl.Rapid.SymbolSearchMethod.Literal;
						_routines = _r.SearchSymbolsAndGetProperties(search, "", "", 
							_m.Info.Url);
					}
					else
					{
						_routines = null;
					}
				} 
				catch(GeneralException ex)
				{
					_routines = null;
					Dcl.ExceptionHelp.ReThrowException(this, "UpdateRoutineList", ex, _m.Info.Url);
				}
				catch(Exception exc)
				{
					_routines = null;
					Dcl.ExceptionHelp.GenerateException(this, "UpdateRoutineList", exc, _m.Info.Url);
				}
			}

			public void UpdateModuleRowCount()
			{
				_nModuleRowCount = -1;
			}

			/// <summary>
			/// Syncs only when the module reports it is not in sync. Rapid mastership is requested,
			/// SyncPers runs, and mastership is released in finally only if it was obtained. Any
			/// error inside, including a refused mastership, is swallowed and the result is false.
			/// </summary>
			public bool SynchronizePersistens()
			{
				bool bRet = false;
				try
				{
					bool bMaster = false;
					try
					{
						if (!_m.SyncPersStatus)
						{
							_c.RequestMaster(Dcl.MastershipResource.Rapid);
							// Set only after RequestMaster returns, so a refused request is not
							// followed by a release.
							bMaster = true;
							bRet = _m.SyncPers();
						}
					}
					catch(Exception)
					{
						//Only possible error is other client has master. Ignore error
					}
					finally
					{
						if (bMaster)
						{
							_c.ReleaseMaster(Dcl.MastershipResource.Rapid);
						}
					}
				} 
				catch(Exception exc)
				{
					Dcl.ExceptionHelp.GenerateException(this, "SynchronizePersistens 3 ", exc);
				}
				return bRet;
			}

			/// <summary>
			/// Keeps one RoutineInfo per name. For example, selecting "main" twice with two
			/// different objects leaves the first one current both times. A null argument clears
			/// the selection.
			/// </summary>
			public void SetRoutine(Dcl.Rapid.RoutineInfo ri)
			{
				_currentRoutine = ri;
				if (ri != null)
				{
					lock(_hashRoutineData.SyncRoot)
					{
						_currentRoutine = 
							(Dcl.Rapid.RoutineInfo) _hashRoutineData[ri.Name];
						if (_currentRoutine == null)
						{
							_currentRoutine = ri;
							_hashRoutineData.Add(ri.Name, _currentRoutine);
						}
					}
				}
			}

			/// <summary>
			/// Clears the routine cache, marks attributes and row count for re-reading, and
			/// re-searches routines. It then reselects the previous routine by name from the
			/// module's routine list, or leaves none selected if it is gone.
			/// </summary>
			public void Reload()
			{
				lock(this)
				{
					Dcl.Rapid.RoutineInfo ri = RoutineInfo;
					_currentRoutine = null;
					lock(_hashRoutineData.SyncRoot)
					{
						_hashRoutineData.Clear();
					}
					_bReadModAtt = true;
					UpdateRoutineList();
					UpdateModuleRowCount();
					if (ri != null)
					{
						foreach(Dcl.Rapid.RoutineInfo riloop in _m.Routines)
						{
							if (riloop.Name == ri.Name)
							{
								SetRoutine(riloop);
								break;
							}
						}
					} 
				}
			}
		}
		#endregion 
	
	}
}
