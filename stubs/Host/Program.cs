// Stand-in for the pendant's shell (a host program): it does the shell's part for one view and no more.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.Tps.Controls;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Host
{
	/// <summary>The shell's site for the view: a window whose title is the view's taskbar text.</summary>
	public class ViewSite : ITafSite, ITafTPViewSite
	{
		readonly Form _form;

		public ViewSite(Form form)
		{
			_form = form;
		}

		public void GetContainerContext(object view, out TacContainerContext context)
		{
			context = new TacContainerContext();
		}

		public void CloseTPAppControl(ref TacContainerContext context)
		{
			_form.Close();
		}

		public void SetTaskBarButtonText(ref TacContainerContext context, string text)
		{
			_form.Text = text;
		}

		/// <summary>Creates the view in the form, installs and activates it, as the shell does.</summary>
		public static TpsViewRapid Start(Form form)
		{
			form.ClientSize = new Size(640, 390);
			var view = new TpsViewRapid();
			view.Dock = DockStyle.Fill;
			form.Controls.Add(view);
			((ITacSetup)view).Install(new ViewSite(form), null);
			((ITacActivation)view).Activate();
			form.FormClosed += delegate
			{
				try
				{
					((ITacActivation)view).Deactivate();
				}
				catch (Exception e)
				{
					Console.WriteLine("The view failed to deactivate: " + e.Message);
				}
				((ITacSetup)view).Uninstall();
			};
			return view;
		}
	}

	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			var form = new Form { Text = "TpsViewRapid", StartPosition = FormStartPosition.CenterScreen };
			form.Load += delegate { ViewSite.Start(form); };
			Application.Run(form);
		}
	}
}
