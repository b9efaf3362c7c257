/*
 * Drives the program commands of the task-and-program list and checks the result on the
 * controller's task and module, on the copied disk and in the editor's text box. Each test builds
 * a fresh Pendant, opens T_ROB1 or its list, presses buttons by their text and compares program
 * names, module text or saved files with what it expects. All tests work on the one disk copy made
 * by Pendant, and test parallelization is off for the assembly, so the test that clears the static
 * mastership flag restores it before the next test runs.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class ProgramTests
	{
		/// <summary>
		/// The list counts as shown while a label with the text SELTASK is among the shown
		/// controls; Find returns null once that label is hidden.
		/// </summary>
		static bool ListShown(Pendant pendant)
		{
			return Ui.Find<Label>(pendant.Form, l => l.Text == "SELTASK") != null;
		}

		/// <summary>The editor shows the module's rows.</summary>
		static void AssertShows(Pendant pendant, Module module)
		{
			// Only the rows in view, TopMostRow through BottonMostRow, are compared; GetTextRange
			// is given a row without its line break, so "\n" is appended to match Module.GetText.
			RapidTextBox text = Ui.Find<RapidTextBox>(pendant.Form);
			Assert.NotNull(text);
			for (int row = text.TopMostRow; row <= text.BottonMostRow; row++)
				Assert.Equal(module.GetText(row, row), text.GetTextRange(row, 0, row, -1, true) + "\n");
		}

		[Fact]
		public void ListShowsTasksWithProgramsAndOpensTheChosenTask()
		{
			using (var pendant = new Pendant())
			{
				// Row 1 of the task-open dialog is T_ROB2, so the editor starts on T_ROB2's
				// MainModule.
				pendant.OpenTask(1);
				AssertShows(pendant, Pendant.Module("MainModule", "T_ROB2"));
				Ui.Press(pendant.Form, "NAVTASKPROGRAM");
				ListView tasks = Ui.Find<ListView>(pendant.Form);
				// Each task row holds the task name as its text and the program name in subitem 1.
				Assert.Equal(new[] { "T_ROB1", "Robot1", "T_ROB2", "Robot2" }, new[] { tasks.Items[0].Text, tasks.Items[0].SubItems[1].Text, tasks.Items[1].Text, tasks.Items[1].SubItems[1].Text });
				// The list comes up with the open task, T_ROB2 at index 1, selected.
				Assert.Equal(1, tasks.SelectedIndex);
				Ui.Tap(tasks, 0);
				Ui.Press(pendant.Form, "CMDSHOWCODE");
				Assert.False(ListShown(pendant));
				AssertShows(pendant, Pendant.Module());

				Ui.Press(pendant.Form, "NAVTASKPROGRAM");
				Ui.Tap(tasks, 1);
				Ui.Press(pendant.Form, "CMDSHOWCODE");
				AssertShows(pendant, Pendant.Module("MainModule", "T_ROB2"));
			}
		}

		[Fact]
		public void NewProgramAsksItsNameAndHasAnEmptyMain()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenList("NAVTASKPROGRAM");
				pendant.File("CMDADDNPRG");
				// DONTSAVEPRG answers the prompt shown before the new program, going on without
				// saving the loaded one.
				Ui.Press(pendant.Form, "DONTSAVEPRG");
				Assert.Equal("NewProgramName", Ui.Find<TextBox>(pendant.Form).Text);
				// "1Prog" is typed and OK pressed, yet the program ends up named "Prog2" from the
				// next pad, so the first name does not take.
				Ui.Type(pendant.Form, "1Prog");
				Ui.Press(pendant.Form, "OK");
				Ui.Type(pendant.Form, "Prog2");
				// Events are pumped until the list hides or 5000 ms pass; if it never hides, the
				// asserts below fail.
				var wait = Stopwatch.StartNew();
				while (ListShown(pendant) && wait.ElapsedMilliseconds < 5000)
					Application.DoEvents();

				Assert.Equal("Prog2", Pendant.Task().ProgramName);
				Assert.Equal("MODULE MainModule\n\tPROC main()\n\tENDPROC\nENDMODULE", Pendant.Module().Text);
				AssertShows(pendant, Pendant.Module());
			}
		}

		[Fact]
		public void NewProgramHasNoProgramPointerMarkUntilPPToMain()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenList("NAVTASKPROGRAM");
				pendant.File("CMDADDNPRG");
				Ui.Press(pendant.Form, "DONTSAVEPRG");
				Ui.Type(pendant.Form, "Prog2");
				Ui.Settle(() => !ListShown(pendant));
				RapidTextBox text = Ui.Find<RapidTextBox>(pendant.Form);
				// -1 means no row carries the pointer mark.
				Assert.Equal(-1, text.ProgramPointerRow);

				// Pick opens the CMDDEBUG menu when the button is not shown, then presses
				// PrgEdCmdMvPpToMainBtn by name.
				Ui.Pick(pendant.Form, "PrgEdCmdMvPpToMainBtn", "CMDDEBUG");
				// In the empty module, row 1 is MODULE, row 2 PROC main() and row 3 ENDPROC, so
				// the pointer lands on row 3.
				Assert.Equal(3, Pendant.Task().ProgramPointer.Position.StartRow);
				// The mark reaches the editor later than the controller's pointer, so the test
				// waits for it before asserting.
				Ui.Settle(() => text.ProgramPointerRow == 3);
				Assert.Equal(3, text.ProgramPointerRow);
			}
		}

		[Fact]
		public void SavedProgramClosesAndLoadsBackAsItWas()
		{
			using (var pendant = new Pendant())
			{
				ListView tasks = pendant.OpenList("NAVTASKPROGRAM");
				string text = Pendant.Module().Text;
				pendant.File("CMDSAVEASPRG");
				Ui.Type(pendant.Form, "Copy1");
				// Save as writes HOME/Copy1/Copy1.pgf on the disk copy.
				Assert.True(System.IO.File.Exists(Path.Combine(Pendant.Disk, "HOME", "Copy1", "Copy1.pgf")));

				pendant.File("CMDCLOSEPRG");
				Ui.Press(pendant.Form, "OK");
				Assert.False(Pendant.Task().ProgramExist);
				Assert.Equal("NOPRG", tasks.Items[0].SubItems[1].Text);

				// Without a program, the File menu offers no save as, rename or close.
				Ui.Press(pendant.Form, "FILE");
				// All three buttons, found by text on the opened menu, must be disabled.
				Assert.Equal(new[] { false, false, false }, new[] { "CMDSAVEASPRG", "CMDRENPRG", "CMDCLOSEPRG" }.Select(t => Ui.Find<Button>(pendant.Form, b => b.Text == t).Enabled));
				Ui.Press(pendant.Form, "CMDADDEPRG");
				ListBox files = Ui.Find<ListBox>(pendant.Form);
				// The file list names each program by its folder and file; Settle lets the
				// selection be handled before OK is pressed.
				files.SelectedIndex = files.Items.IndexOf("Copy1/Copy1.pgf");
				Ui.Settle();
				Ui.Press(pendant.Form, "OK");
				Assert.False(ListShown(pendant));
				Assert.Equal("Copy1", Pendant.Task().ProgramName);
				// The loaded program's module text equals the text read before saving.
				Assert.Equal(text, Pendant.Module().Text);
				AssertShows(pendant, Pendant.Module());
			}
		}

		[Fact]
		public void RenameGivesTheProgramTheTypedName()
		{
			using (var pendant = new Pendant())
			{
				ListView tasks = pendant.OpenList("NAVTASKPROGRAM");
				pendant.File("CMDRENPRG");
				// The rename pad comes filled with the current program name.
				Assert.Equal("Robot1", Ui.Find<TextBox>(pendant.Form).Text);
				Ui.Type(pendant.Form, "Renamed");
				Assert.Equal("Renamed", Pendant.Task().ProgramName);
				Assert.Equal("Renamed", tasks.Items[0].SubItems[1].Text);
			}
		}

		[Fact]
		public void CloseWithoutMastershipIsRefused()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenList("NAVTASKPROGRAM");
				// The flag is static, so the finally block sets it back even when an assert fails.
				Controller.MastershipAvailable = false;
				try
				{
					pendant.File("CMDCLOSEPRG");
					// The refusal shows as a NOMASTERMSG label; after OK the program keeps its
					// name.
					Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text == "NOMASTERMSG"));
					Ui.Press(pendant.Form, "OK");
					Assert.Equal("Robot1", Pendant.Task().ProgramName);
				}
				finally
				{
					Controller.MastershipAvailable = true;
				}
			}
		}
	}
}
