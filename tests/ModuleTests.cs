/*
 * Drives the module list opened from the navigation bar and its File menu. The tests cover opening
 * a module in the editor, adding a new module, saving, deleting and loading one back, refusing a
 * file with syntax errors, and changing a module's declaration. Results are checked in the list
 * through Row and on the controller through ModuleNames, so the list and the task must agree.
 */
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using ComboBox = DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	/// <summary>The module list (navigation bar → Module) and its File menu.</summary>
	public class ModuleTests
	{
		static int Row(ListView list, string module)
		{
			// Index of the first item with exactly this text, or -1 when there is none; tests
			// check presence with >= 0.
			return list.Items.Cast<System.Windows.Forms.ListViewItem>().ToList().FindIndex(i => i.Text == module);
		}

		static string[] ModuleNames()
		{
			// Names in the order the task lists its modules.
			return Pendant.Task().Modules.Select(m => m.Name).ToArray();
		}

		[Fact]
		public void OpensTheTappedModuleInTheEditor()
		{
			using (var pendant = new Pendant())
			{
				ListView list = pendant.OpenList("NAVMODULE");
				Assert.Equal(new[] { "MainModule", "user" }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(i => i.Text));
				Assert.Equal("MainModule", list.SelectedItems[0].Text); // the module in the editor, ready to show
				Assert.True(Ui.Find<System.Windows.Forms.Button>(pendant.Form, b => b.Text == "CMDSHOWMODULE").Enabled);
				Ui.Tap(list, Row(list, "user"));
				Ui.Press(pendant.Form, "CMDSHOWMODULE");

				RapidTextBox text = Ui.Find<RapidTextBox>(pendant.Form);
				Module user = Pendant.Module("user");
				// The rows from the topmost to the bottommost visible row, inclusive.
				var shown = Enumerable.Range(text.TopMostRow, text.BottonMostRow - text.TopMostRow + 1).ToList();
				Assert.Contains(shown, r => text.GetTextRange(r, 0, r, -1, true).Trim() == "PROC ResetRegs()");
				foreach (int r in shown)
					Assert.Equal(user.GetText(r, r), text.GetTextRange(r, 0, r, -1, true) + "\n");
			}
		}

		[Fact]
		public void AddsANewModuleNamedOnTheAlphaPadAndRefusesAUsedName()
		{
			using (var pendant = new Pendant())
			{
				ListView list = pendant.OpenList("NAVMODULE");
				pendant.File("CMDADDNEWMODULE");
				Ui.Press(pendant.Form, "Yes"); // the program pointer may be lost
				Ui.Press(pendant.Form, "ABC...");
				// mainmodule is refused because it clashes with MainModule, so used names are
				// compared ignoring case.
				Ui.Type(pendant.Form, "mainmodule");
				Ui.Press(pendant.Form, "OK"); // the name is already used: the pad stays
				Ui.Type(pendant.Form, "2nd");
				Ui.Press(pendant.Form, "OK"); // not an identifier
				Ui.Type(pendant.Form, "Welding");
				// Index 1 of the type box gives a system module, as the SYSMODULE in the expected
				// text shows.
				Ui.Find<ComboBox>(pendant.Form).SelectedIndex = 1;
				Ui.Press(pendant.Form, "OK");

				Assert.Equal(new[] { "MainModule", "user", "Welding" }, ModuleNames());
				Assert.Equal("MODULE Welding(SYSMODULE)\nENDMODULE", Pendant.Module("Welding").Text);
				Assert.True(Row(list, "Welding") >= 0);
			}
		}

		[Fact]
		public void SavesAModuleAsTheNamedFileRemovesItAndLoadsItBack()
		{
			using (var pendant = new Pendant())
			{
				string file = Path.Combine(Pendant.Disk, "HOME", "Backup.sys");
				// Deleted first, so a file left from an earlier test cannot satisfy the read
				// below.
				File.Delete(file);
				string before = Pendant.Module("user").Text;
				ListView list = pendant.OpenList("NAVMODULE");
				Ui.Tap(list, Row(list, "user"));
				pendant.File("CMDSAVEASMOD");
				Ui.Type(pendant.Form, "Backup");
				// The saved file holds the module text plus a final newline.
				Assert.Equal(before + "\n", File.ReadAllText(file));

				Ui.Tap(list, Row(list, "user"));
				pendant.File("CMDDELETEMODULE");
				Ui.Press(pendant.Form, "OK");
				Assert.Equal(new[] { "MainModule" }, ModuleNames());

				pendant.File("CMDADDEXISTINGMODULE");
				Ui.Press(pendant.Form, "Yes"); // the program pointer may be lost
				Ui.Type(pendant.Form, "Backup.sys");
				Assert.Equal(new[] { "MainModule", "user" }, ModuleNames());
				// Loading the file back gives exactly the saved text, without the extra newline.
				Assert.Equal(before, Pendant.Module("user").Text);
				Assert.True(Row(list, "user") >= 0);
			}
		}

		[Fact]
		public void AModuleWithSyntaxErrorsIsNotLoaded()
		{
			using (var pendant = new Pendant())
			{
				// A MoveL with no arguments makes this module fail to parse.
				File.WriteAllText(Path.Combine(Pendant.Disk, "HOME", "Broken.mod"), "MODULE Broken\n\tPROC p()\n\t\tMoveL\nENDMODULE\n");
				pendant.OpenList("NAVMODULE");
				pendant.File("CMDADDEXISTINGMODULE");
				Ui.Press(pendant.Form, "Yes"); // the program pointer may be lost
				Ui.Type(pendant.Form, "Broken.mod");
				Assert.NotNull(Ui.Find<System.Windows.Forms.Label>(pendant.Form, l => l.Text == "SYNTAXERRMOD"));
				// After the refusal the task's modules are unchanged.
				Assert.Equal(new[] { "MainModule", "user" }, ModuleNames());
			}
		}

		[Fact]
		public void ChangesTheModuleDeclaration()
		{
			using (var pendant = new Pendant())
			{
				ListView list = pendant.OpenList("NAVMODULE");
				Ui.Tap(list, Row(list, "user"));
				pendant.File("CHANGEDECL");
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "Tools");
				// Index 0 of the type box makes a program module, which the list shows as
				// MODTYPEPROGRAM.
				Ui.Find<ComboBox>(pendant.Form).SelectedIndex = 0;
				Ui.Press(pendant.Form, "OK");

				Assert.Equal(new[] { "MainModule", "Tools" }, ModuleNames());
				// Only the name on row 1 changes; the first declaration row follows it unchanged.
				Assert.Equal("MODULE Tools\n\tVAR num reg1 := 0;\n", Pendant.Module("Tools").GetText(1, 2));
				var row = (System.Windows.Forms.ListViewItem)list.Items[Row(list, "Tools")];
				Assert.Equal("MODTYPEPROGRAM", row.SubItems[1].Text);
			}
		}
	}
}
