using System;
using System.Windows.Forms;
using System.Resources;

using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

using Dcl = DRAVEVIO.Robotics.Dcl;
using Cfg = DRAVEVIO.Robotics.Dcl.Cfg;
using Controller = DRAVEVIO.Robotics.Dcl.Controller;

namespace DRAVEVIO.Robotics.Tps.Controls
{
	using Rapid = DRAVEVIO.Robotics.Dcl.Rapid;
	internal class TpsMechUnitManager : IDisposable
	{
		#region Members
		private Dcl.Jogging  _dclJogging;
		private Control      _msgBoxMechUnitChanged;
		private Control      _parent;
		private ControllerServer	_ctrlServer;
		/// <summary>
		/// These three flags are static, so the config read, the motion-task count and the
		/// operator's "don't warn again" choice are shared by every instance for the life of the
		/// process.
		/// </summary>
		private static bool  _bCfgRead						= false;
		private static bool  _bActivateMechUnitEnabled  = false;
		private static bool  _bShowDialog				= true;
		#endregion

		#region Class methods
		public TpsMechUnitManager(Control parent, ControllerServer ctrlServer)
		{
			try
			{
				_parent = parent;
				_ctrlServer = ctrlServer;
			}
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "TpsMechUnitManager", ex);
			}
			catch(Exception ex)
			{
				Dcl.ExceptionHelp.GenerateException(this, "TpsMechUnitManager", ex);
			}
		}
		#endregion

		public void ActivateMechUnitForJogging(Rapid.Task task)
		{
			try
			{
				// Switching applies only in the two manual modes; in any other mode the call does
				// nothing.
				if (_ctrlServer.Mode == Controller.OperatingModeType.Manual || _ctrlServer.Mode == Controller.OperatingModeType.ManualFullSpeed)
				{
					if (!_bCfgRead)
					{
						// The config and the motion-task count are evaluated once only; _readCfg
						// sets _bCfgRead even when reading fails, so a failure disables switching
						// until restart.
						_readCfg(out _bActivateMechUnitEnabled);
						if (_bActivateMechUnitEnabled)
						{
							// Only enabled if more than one motion task is defined.
							int taskMotionCount = 0;
							Rapid.Task ltask = null;
							foreach (Rapid.TaskInfo info in _ctrlServer.Tasks)
							{
								ltask = Rapid.Rapid.GetTaskReference(info.Name);
								if (ltask != null && ltask.Motion)
								{
									taskMotionCount ++;
									if (taskMotionCount > 1)
										break;
								}
							}
							// Switching stays enabled only with at least two motion tasks; the
							// loop stops at the second one found, so the count never exceeds 2.
							_bActivateMechUnitEnabled = taskMotionCount > 1;
						}
					}
					if (_bActivateMechUnitEnabled)
					{
						if (_dclJogging == null)
						{
							_dclJogging = Dcl.Jogging.CreateDclJogging();
						}
						string mechUnit = this._switchMechUnit(task);
						if (mechUnit != string.Empty && _bShowDialog)
						{
							if (_parent != null)
							{
								// The unit name travels as the sender argument; BeginInvoke
								// marshals the dialog onto the parent's UI thread and returns
								// without waiting for it.
								_parent.BeginInvoke(new EventHandler(_onShowMechUnitChangedDialog), new object[]{mechUnit, EventArgs.Empty});
							}
							else
							{
								Dcl.NetTrace.Write("[TpsMechUnitManager].ActivateMechUnitForJogging: No parent to display warning.\n");
							}
						}
					}
				}
			}
			catch(Exception ex)
			{
				Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "ActivateMechUnitForJogging", ex);
			}
		}

		public void CloseMechUnitChangedDialog()
		{
			try
			{
				if (_msgBoxMechUnitChanged != null)
					GTPUMessageBox.CloseMessageBox(_msgBoxMechUnitChanged, DialogResult.Cancel);
			}
			catch(Exception ex)
			{
				Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "CloseMechUnitChangedDialog", ex);
			}
		}

		/// <summary>
		/// Switch over to latest mechanical unit used for current task if mechanical unit active for jogging doesn't belong to it already.
		/// </summary>
		/// <param name="task">Task for which to change mechanical unit</param>
		/// <returns>
		/// Returns the new mechanical unit name if has been changed otherwise returns string.Empty;
		/// </returns>
		private string _switchMechUnit(Rapid.Task task)
		{
			string newMechUnit = string.Empty;
			bool bReleaseMastership = false;
			try
			{
				// Consider motion task only.
				if (task.Motion)
				{
					string currentMechUnit = _dclJogging.ActiveMechUnit.Name;
					foreach (string mu in task.MechUnits)
					{
						// If already an active mechanical unit for jogging and it belongs to the task return.
						if (mu == currentMechUnit)
							return string.Empty;
					}

					// WARNING: need to request master.
					_ctrlServer.Controller.RequestMaster((Dcl.MastershipResource)Dcl.Controller.MastershipType.Config);
					// Set only after RequestMaster returns, so the finally block releases
					// mastership only when it was actually obtained.
					bReleaseMastership = true;

					// Otherwise get latest active and "activate".
					newMechUnit = _dclJogging.SetLatestActiveMechUnitForTask(task.Name);
				}
			}
			catch(GeneralException ex)
			{
				Dcl.ExceptionHelp.ReThrowException(this, "_switchMechUnit", ex);
			}
			catch(Exception ex)
			{
				Dcl.ExceptionHelp.GenerateException(this, "_switchMechUnit", ex);
			}
			finally
			{
				if (bReleaseMastership)
				{
					// Runs on every exit path, including the early return when the active unit
					// already belongs to the task and exceptions rethrown from the catch blocks.
					_ctrlServer.Controller.ReleaseMaster((Dcl.MastershipResource)Dcl.Controller.MastershipType.Config);
				}
			}

			return newMechUnit;
		}

		private void _readCfg(out bool bFuncEnabled)
		{
			try
			{
				bFuncEnabled = false;
				using(Cfg.Cfg cfg = new Cfg.Cfg())
				{
					string lockVal = string.Empty;
					cfg.ReadData(Dcl.DclBase.ControllerUrl+"/CONFIG/MMC/AUTO_SWITCH_OF_JOG_UNIT/AutoSwitchOfJogUnit/enabled", out lockVal);
					
					// Only the exact upper-case value enables the function; any other value, or a
					// missing entry, leaves it disabled.
					if (lockVal == "TRUE")
					{
						bFuncEnabled = true;
					}
				}

			}
			catch(Exception ex)
			{
				bFuncEnabled = false;
				Dcl.ExceptionHelp.TraceHandledSystemExceptions(this, "_readCfg", ex, " Failed to read cfg. Active mechanical unit for jogging will not be switched! ");
			}
			finally
			{
				_bCfgRead = true;
			}
		}

		#region Event handlers
		/// <summary>
		/// Method called dialog boxes. Called in case mechanical unit active for jogging switched.
		/// </summary>
		/// <param name="sender">Name of the mechanical unit now active for jogging.</param>
		/// <param name="e">event args</param>
		private void _onShowMechUnitChangedDialog(object sender, EventArgs e)
		{

			try
			{
				string mechUnit = sender as string;
				// A non-string sender becomes null rather than empty, so the fallback to the
				// active unit applies only to an empty name.
				if (mechUnit == string.Empty)
				{
					mechUnit = _dclJogging.ActiveMechUnit.Name;
				}

				GTPUMessageBox.Show(_parent,
					new MessageBoxEventHandler(_onMechUnitChangedDialog_Closed),
					string.Format(Resources.Manager.GetString("VIEWRCO_TXT_JOGMECH_CHANGED"), mechUnit),
					Resources.Manager.GetString("VIEWRCO_TXT_JOGMECH_CHANGED_CAPT"),
					MessageBoxIcon.Warning,
					MessageBoxButtons.OK,
					out _msgBoxMechUnitChanged,
					true, null);
			}
			catch(Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "_onShowMechUnitChangedDialog", ex);
			}
		}


		/// <summary>
		/// Method called when dialog box is closed.
		/// </summary>
		/// <param name="sender">Sender does not return anything.</param>
		/// <param name="e">event args</param>
		private void _onMechUnitChangedDialog_Closed(object sender, MessageBoxEventArgs e)
		{
			try
			{
				// Ticking the check box suppresses all later warnings for every instance, because
				// _bShowDialog is static.
				_bShowDialog = !e.CheckMark;
				// Cleared so CloseMechUnitChangedDialog does nothing once the box has already
				// closed.
				_msgBoxMechUnitChanged = null;
			}
			catch(Exception ex)
			{
				Dcl.ExceptionHelp.HandleException(this, "_onMechUnitChangedDialog_Closed", ex);
			}

		}
		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			try
			{
				if (_dclJogging != null)
				{
					_dclJogging.Dispose();
					_dclJogging = null;
				}
			}
			catch(Exception ex)
			{
				Dcl.ExceptionHelp.TraceUnhandledSystemExceptions(this, "Dispose", ex);
			}
		}

		#endregion
	}
}
