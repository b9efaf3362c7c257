/*
 * Drives the routine list's commands (show, new, copy, move, change declaration, rename and
 * remove) on T_ROB1 and checks the module text the controller holds afterwards. Each test opens
 * T_ROB1 through a fresh Pendant, goes to the routine list with NAVROUT and, through the local
 * File helper, selects a routine by name and presses a command of its File menu; dialogs are then
 * answered by pressing buttons and typing into the front-most text pad.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class RoutineTests
	{
		/// <summary>Opens the routine list; returns it.</summary>
		static ListView Routines(Pendant pendant)
		{
			Ui.Press(pendant.Form, "NAVROUT");
			return Ui.Find<ListView>(pendant.Form);
		}

		/// <summary>Selects a routine in the list and presses a command of its File menu.</summary>
		static void File(Pendant pendant, string routine, string command)
		{
			ListView list = Routines(pendant);
			// Rows show the name followed by "(", so "Distance(" matches "Distance(..." and
			// "PickPlace(" does not match "PickPlace2()"; a null routine matches no row, leaving
			// the current selection.
			ListViewItem item = list.Items.Cast<ListViewItem>().FirstOrDefault(i => routine != null && i.Text.StartsWith(routine + "("));
			if (item != null && !item.Selected)
				Ui.Tap(list, item.Index);
			pendant.File(command);
		}

		[Fact]
		public void ListsTheRoutinesAndOpensTheChosenOne()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				ListView list = Routines(pendant);
				// The expected order of the list; a routine with parameters shows "(...".
				Assert.Equal(new[] { "Distance(...", "main()", "PickPlace()", "StopTrap()" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
				// Subitem 2 holds the routine's kind: Trap for StopTrap.
				Assert.Equal("Trap", list.Items[3].SubItems[2].Text);
				// The current routine comes selected, ready to show.
				Assert.Equal("main()", list.SelectedItem.Text);
				Ui.Press(pendant.Form, "CMDSHOWROUTINE");
				// Showing main, which comes selected, leaves the list, so no ListView is found.
				Assert.Null(Ui.Find<ListView>(pendant.Form));
				Ui.Tap(Routines(pendant), 0);
				Ui.Press(pendant.Form, "CMDSHOWROUTINE");
				RapidTextBox text = Ui.Find<RapidTextBox>(pendant.Form);
				// After row 0, Distance, is shown, source row 29 must be among the rows in view,
				// and a label ending in the routine's path tells where the editor is.
				Assert.InRange(29, text.TopMostRow, text.BottonMostRow);
				Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text.EndsWith("/MainModule/Distance")));
			}
		}

		[Fact]
		public void NewRoutineIsDeclaredInTheChosenModule()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				// With no routine named, no row is tapped and the command acts on the list as it
				// stands.
				File(pendant, null, "ADDNEWROUTINE");
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "Lift");
				// The combo box offering FUNC picks the routine type; the one offering "user"
				// picks the module to hold it.
				Ui.Find<ComboBox>(pendant.Form, c => c.Items.Contains("FUNC")).SelectedItem = "FUNC";
				Ui.Press(pendant.Form, "...");
				Ui.Type(pendant.Form, "num h");
				Ui.Find<ComboBox>(pendant.Form, c => c.Items.Contains("user")).SelectedItem = "user";
				Ui.Press(pendant.Form, "OK");
				// The new function is declared last in module user, just before ENDMODULE, with
				// the typed parameter.
				Assert.Contains("\tFUNC num Lift(num h)\n\tENDFUNC\nENDMODULE", Pendant.Module("user").Text);
			}
		}

		[Fact]
		public void CopyIsRefusedUnderAUsedNameAndMadeUnderANewOne()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				string before = Pendant.Module().Text;
				File(pendant, "PickPlace", "CREATECOPY");
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "nCount");
				Ui.Press(pendant.Form, "OK");
				// The second OK dismisses the refusal of "nCount", and the module text stays as it
				// was.
				Ui.Press(pendant.Form, "OK"); // the name is refused
				Assert.Equal(before, Pendant.Module().Text);
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "PickPlace2");
				Ui.Press(pendant.Form, "OK");
				string text = Pendant.Module().Text;
				// The copy carries the new name and the same first instruction, and the original
				// is still there.
				Assert.Contains("\tPROC PickPlace2()\n\t\tMoveJ Offs(pPick", text);
				Assert.Contains("\tPROC PickPlace()\n", text);
			}
		}

		[Fact]
		public void MoveTakesTheRoutineToAnotherModule()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				File(pendant, "PickPlace", "MOVEROUTINEDOT");
				// OK accepts the dialog as it comes, and the checks below show the routine landing
				// in module user.
				Ui.Press(pendant.Form, "OK");
				Assert.DoesNotContain("PickPlace()", Pendant.Module().Text);
				// The routine leaves MainModule and its body arrives intact, arguments and all.
				Assert.Contains("\tPROC PickPlace()\n\t\tMoveJ Offs(pPick, 0, 0, 100), v1000, z50, tGripper\\WObj:=wTable;", Pendant.Module("user").Text);
			}
		}

		[Fact]
		public void ChangeDeclarationRewritesTheHeader()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				File(pendant, "Distance", "CHANGEDECL");
				Ui.Press(pendant.Form, "...");
				Ui.Type(pendant.Form, "robtarget p1, robtarget p2, num k");
				Ui.Press(pendant.Form, "OK");
				// The typed list replaces the parameters while the body, starting with RETURN,
				// stays.
				Assert.Contains("\tFUNC num Distance(robtarget p1, robtarget p2, num k)\n\t\tRETURN", Pendant.Module().Text);
			}
		}

		[Fact]
		public void RenameRenamesTheDeclaration()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				File(pendant, "PickPlace", "CMDRENAMEROUTINE");
				Ui.Type(pendant.Form, "PickAndPlace");
				string text = Pendant.Module().Text;
				Assert.Contains("\tPROC PickAndPlace()\n", text);
				// The list keeps the renamed routine selected.
				Assert.Equal("PickAndPlace()", Ui.Find<ListView>(pendant.Form).SelectedItem.Text);
			}
		}

		[Fact]
		public void RenameRenamesATrap()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				File(pendant, "StopTrap", "CMDRENAMEROUTINE");
				Ui.Type(pendant.Form, "HaltTrap");
				string text = Pendant.Module().Text;
				Assert.Contains("\tTRAP HaltTrap\n", text);
				// No mention of the old trap name is left anywhere in the module.
				Assert.DoesNotContain("StopTrap", text);
			}
		}

		[Fact]
		public void RemoveDeletesTheRoutineWhenConfirmed()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				File(pendant, "StopTrap", "CMDREMOVEROUTINE");
				Ui.Press(pendant.Form, "OK");
				string text = Pendant.Module().Text;
				Assert.DoesNotContain("StopTrap", text);
				// With StopTrap gone, the routine before it ends with ENDFUNC, followed by a blank
				// line and ENDMODULE.
				Assert.Contains("\tENDFUNC\n\nENDMODULE", text);
			}
		}
	}
}
