/*
 * Shows the procedures visible in a module's task and builds a call statement for the one the user
 * picks. Init must be called after construction to fill the list. Activating an item names it in
 * the label and enables OK. OK looks up the chosen procedure's parameters through a Module opened
 * from the procedure's own URL. It adds an <EXP> placeholder for each required parameter and
 * stores the result for StatementText.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using DRAVEVIO.Robotics.Dcl;
	using DRAVEVIO.Robotics.Dcl.Rapid;
	using DRAVEVIO.Robotics.Tps.Windows.Forms;
	using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
	using ListViewItem = DRAVEVIO.Robotics.Tps.Windows.Forms.ListViewItem;

	/// <summary>
	/// Lists the procedures of the module's task; OK gives the call of the chosen one, with an
	/// &lt;EXP&gt; placeholder for each required parameter, e.g. "Routine1;" or "Move2 &lt;EXP&gt;;".
	/// </summary>
	public class TpsCtrlProcCallWizard : GTPUMasterDialog_Input1
	{
		private ListView _listView;
		private Dcl.Rapid.Rapid _rapid;
		private Module _module;
		private string _statementText = string.Empty;

		public TpsCtrlProcCallWizard(Dcl.Rapid.Rapid rapid, Module module, TextPos textPos)
		{
			_rapid = rapid;
			_module = module;
			_listView = new ListView();
			_listView.Location = new Point(-1, 0);
			_listView.Size = new Size(641, 223);
			_listView.View = View.List;
			_listView.ItemActivate += new EventHandler(ListView_ItemActivate);
			MainPanel.Controls.Add(_listView);
			Text = Resources.Manager.GetString("VIEWRCO_TXT_PROCCALL");
			Icon = Resources.RapidIcon;
			LabelAction.Text = Resources.Manager.GetString("VIEWRCO_TXT_SELECTROUTINE");
			LabelItemType.Text = Resources.Manager.GetString("VIEWRCO_TXT_SELECTEDROUTINE");
			// OK stays disabled until an item is activated, because the OK handler reads the
			// selected item's Tag.
			ActionItem.Enabled = false;
		}

		/// <summary>Fills the list with the procedures of the task.</summary>
		public void Init()
		{
			try
			{
				SearchPropertiesLimited sp;
				// The search fields start from their reset defaults; only the type and the local
				// visibility are changed afterwards.
				SearchPropertiesLimited.ResetSearchProperties(out sp);
				sp.Types = SymbolType.Procedure;
				sp.LocalVisibility = true;
				_listView.Items.Clear();
				foreach (RobSymbolDynamic rsd in _rapid.SearchSymbolsAndGetProperties(sp, string.Empty, string.Empty, _module.Info.TaskInfo.Url))
				{
					// Results whose type is not Proc are skipped, so only procedures are listed.
					if (rsd.Type != RobSymbolType.Proc)
						continue;
					ListViewItem item = new ListViewItem(rsd.Name);
					// Keeps the found symbol, so OK gets its name and URL without searching again.
					item.Tag = rsd;
					_listView.Items.Add(item);
				}
			}
			catch (GeneralException ex)
			{
				// Only GeneralException is handled here; other exceptions propagate to the caller
				// of Init.
				ExceptionHelp.ReThrowException(this, "Init", ex);
			}
		}

		/// <summary>The call statement of the chosen procedure.</summary>
		public string StatementText
		{
			get { return _statementText; }
		}

		private void ListView_ItemActivate(object sender, EventArgs e)
		{
			LabelItem.Text = _listView.SelectedItem == null ? string.Empty : _listView.SelectedItem.Text;
			ActionItem.Enabled = _listView.SelectedItem != null;
		}

		protected override void ActionItem_Click(object sender, EventArgs e)
		{
			try
			{
				RobSymbolDynamic rsd = (RobSymbolDynamic)_listView.SelectedItem.Tag;
				string args = string.Empty;
				// Opened from the procedure's own URL, since the procedure may lie in another
				// module than _module; disposed when the parameters are read.
				using (Module module = new Module(ModuleInfo.CreateFromUrl(rsd.Url)))
				{
					foreach (SymbolInfo si in module.GetRoutineParameters(rsd.Url))
					{
						// Optional parameters add nothing: for parameters num a, \switch b and num
						// c, args becomes " <EXP>, <EXP>".
						if (module.GetSymbolProperties(si.Url).Required)
							args += (args.Length == 0 ? " " : ", ") + "<EXP>";
					}
				}
				// A procedure without required parameters gives just its name and a semicolon,
				// e.g. "Routine1;".
				_statementText = rsd.Name + args + ";";
				base.ActionItem_Click(sender, e);
			}
			catch (Exception ex)
			{
				// On failure the dialog stays open and StatementText keeps its previous value.
				ExceptionHelp.HandleException(this, "ActionItem_Click", ex);
			}
		}
	}
}
