/*
 * Provides a teach-pendant view class that the attributes on it register with the host framework's
 * start panel and task bar. Install keeps the host site under two interfaces and asks the site for
 * a container context. It then hands the init data to the base class's Install, which can set a
 * flag through a ref parameter. When that flag comes back set, a message box is shown whose
 * handler, _closeMe, asks the site to close this control using the stored context. Uninstall saves
 * the file manager's used paths before dropping the site references. Activate and Deactivate pass
 * straight on to the base class, unless the controller reports a system failure.
 */
using System;
using System.Text;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls.ProgramEditor;
using DRAVEVIO.Robotics.Dcl;
using static DRAVEVIO.Robotics.Dcl.FileSystem;
using DRAVEVIO.Robotics;
using static DRAVEVIO.Robotics.Dcl.Controller;
using DRAVEVIO.Robotics.Dcl.Rapid;
using static DRAVEVIO.Robotics.Dcl.Jogging;
using DRAVEVIO.Robotics.Dcl.Motion;
using DRAVEVIO.Robotics.Tps.Controls.SpecialCharacters;
using DRAVEVIO.Robotics.Dcl.Base;
using DRAVEVIO.Robotics.Tps.RapidTextBox;
using Taf.BaseInternal;
using Taf.Reflector;
using Taf.BaseInternal.UIControlCollection;
using Dcl.Cfg;
using DRAVEVIO.Robotics.GTPU.Windows.Forms;
using System.Reflection.Emit;
using DRAVEVIO.Robotics.Tps.Rapid;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Tps.Controls;
using Taf.Designer.Interfaces;
using DRAVEVIO.Robotics.Tps.ToolbarControl;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base.UIForms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    #region Directive

    enum ProgramChangeInt
    {
        NotInternal = 0,
        SyncPers = 1,
        ProgramNameChanged = 2,
    }

    enum SelectRangeStates
    {
        None = 0,
        Wait4First = 1,
        Wait4Second = 2,
        Wait4Action = 3,
    }

    #endregion

    #region TpsViewRapid
	/// <summary>
	/// The start panel entry and the task bar button are given as resource keys and image file
	/// names, and the start panel entry also names the assembly and the full type name.
	/// </summary>
	[TacStartPanelInfo("VIEWRCO_TXT_ABBMENU", "TpsViewRapid.dll", "DRAVEVIO.Robotics.Tps.Controls.TpsViewRapid", ImagePath="tpu-rapidEditor32.png", ItemTag=TacStartPanelItemTag.Rapid)]
	[Tac(TacContainerType.TaskBar, "VIEWRCO_TXT_TASKBAR", "tpu-rapidEditor16.png")]
	public class TpsViewRapid :TpsCtrlRapidBase, System.IDisposable, ITacSetup, ITacActivation 
	{
		#region ITaf Setup

		/// <summary>
		/// Either cast can yield null. _viewContext is filled only when the site implements
		/// ITafSite, and _closeMe later depends on both _tafSite and _viewContext.
		/// </summary>
		bool ITacSetup.Install(object tafSite, object initData)
		{
			bool bMsg = false;
			bool install_success = false;

			try
			{
				_tafSite = tafSite as ITafSite;
				_tafViewSite = tafSite as ITafTPViewSite;
				
				if (_tafSite != null)
					_tafSite.GetContainerContext(this, out _viewContext);

				install_success = this.Install(initData, ref bMsg);

				install_success = true;

				// The ref flag from the base Install decides whether the message is shown;
				// pressing OK runs _closeMe, which closes this view.
				if (bMsg)
				{
					GTPUMessageBox.Show(
                        this, 
						new MessageBoxEventHandler(_closeMe),
						Resources.Manager.GetString("VIEWRCO_TXT_NOTASKMSG"), 
						Resources.Manager.GetString("COMMON_TXT_NOTASKCAP"),
						MessageBoxIcon.Exclamation,
						MessageBoxButtons.OK);
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "ITacSetup.Install", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "ITacSetup.Install", e);
			}
            return (install_success);
		}

		/// <summary>
		/// This handler needs the site and context stored by Install; after Uninstall clears
		/// _tafSite it has nothing to close through.
		/// </summary>
		private void _closeMe(object sender, MessageBoxEventArgs margs)
		{
			try
			{
				_tafSite.CloseTPAppControl(ref _viewContext);
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "_closeMe", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "_closeMe", e);
			}
		}

		void ITacSetup.Uninstall()
		{
            // The used paths are stored before the site references are cleared.
            DRAVEVIO.Robotics.Tps.Rapid.TpsRapidFileManager.StoreUsedPaths();
			this._tafSite = null;
			this._tafViewSite = null;
		}
        
		public void Activate()
		{
			try
			{
				// In the system-failure state the base activation is skipped, and InSystemFailure
				// is called with null sender and arguments.
				if (this.CtrlServer.State == StateType.IFUI_SYSTEM_FAILURE)
				{
					this.InSystemFailure(null, null);
				}
				else
				{
					this.ActivateBase(true);
				}
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Activate", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Activate", e);
			}
		}

		public void Deactivate()
        {
			try
			{
				this.DeactivateBase(true);
			}
			catch (GeneralException ge)
			{
				ExceptionHelp.ReThrowException(this, "Deactivate", ge);
			}
			catch (Exception e)
			{
				ExceptionHelp.GenerateException(this, "Deactivate", e);
			}
		}
        #endregion

		public TpsViewRapid()
		{
		}
	}
	#endregion

}
