/*
 * Drives the program editor's Debug commands on a fresh Pendant in each test and checks what they
 * do to the controller's task. The commands covered are moving the program pointer, keeping it
 * when mastership is refused, moving the cursor, calling and cancelling a service routine,
 * checking the program, viewing system data and searching routines. Each test opens the task's
 * editor first, because every later pick reads the form that OpenTask builds. Results are read
 * both from the controller, through PP, and from the text box, so the two views of the pointer
 * must agree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class DebugTests
	{
		/// <summary>
		/// Passed with every command name picked in this class, so each command is reached under
		/// the same key.
		/// </summary>
		const string Debug = "CMDDEBUG";

		/// <summary>
		/// Read fresh from the controller on every access, so a value saved before a command can be
		/// compared with the one after it.
		/// </summary>
		static int PP { get { return Pendant.Task().ProgramPointer.Position.StartRow; } }

		/// <summary>Taps the row of the front-most list whose first column has this text.</summary>
		static void TapItem(Pendant pendant, string text)
		{
			ListView list = Ui.Find<ListView>(pendant.Form);
			int i = 0;
			// Compares the first column exactly, so the match is case-sensitive and the first of
			// any duplicate texts is the one tapped.
			while (list.Items[i].Text != text)
				i++;
			Ui.Tap(list, i);
		}

		[Fact]
		public void MovesProgramPointerToCursorMainAndRoutine()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = pendant.OpenTask();
				// The same module row is expected from the controller's pointer and from the
				// editor's pointer marker.
				int row = Pendant.Row("MoveL pHome, v500, fine, tGripper;");
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdMvPpToCrsrBtn", Debug);
				Assert.Equal(row, PP);
				Assert.Equal(row, text.ProgramPointerRow);

				Ui.Pick(pendant.Form, "PrgEdCmdMvPpToMainBtn", Debug);
				// Move to main lands on main's first statement, one row below the PROC header.
				Assert.Equal(Pendant.Row("PROC main()") + 1, PP);
				Assert.Equal(PP, text.ProgramPointerRow);

				// This command opens a routine list; the routine tapped there gets the pointer,
				// again one row past its header.
				Ui.Pick(pendant.Form, "PrgEdCmdMvPpToRtnBtn", Debug);
				TapItem(pendant, "PickPlace");
				Ui.Press(pendant.Form, "OK");
				Assert.Equal(Pendant.Row("PROC PickPlace()") + 1, PP);
				Assert.Equal(PP, text.ProgramPointerRow);
			}
		}

		[Fact]
		public void ProgramPointerStaysWithoutMastership()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = pendant.OpenTask();
				// Saved before the refused commands, so the final asserts show that neither the
				// controller nor the editor moved.
				int pp = PP;
				Ui.TapRow(text, Pendant.Row("MoveL pHome, v500, fine, tGripper;"));
				try
				{
					// Switched off only inside try and switched back in finally, so a failing
					// assert does not leave later tests without mastership.
					Controller.MastershipAvailable = false;
					Ui.Pick(pendant.Form, "PrgEdCmdMvPpToCrsrBtn", Debug);
					// The two refused commands raise different message texts, and each box is
					// closed with OK before the next pick.
					Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text == "ERRMOVEPP3"));
					Ui.Press(pendant.Form, "OK");
					Ui.Pick(pendant.Form, "PrgEdCmdMvPpToMainBtn", Debug);
					Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text == "REQMASTERFAILED"));
					Ui.Press(pendant.Form, "OK");
				}
				finally
				{
					Controller.MastershipAvailable = true;
				}
				Assert.Equal(pp, PP);
				Assert.Equal(pp, text.ProgramPointerRow);
			}
		}

		[Fact]
		public void CursorGoesToProgramAndMotionPointer()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = pendant.OpenTask();
				var editor = Ui.Find<DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidEditor>(pendant.Form);
				// Both commands start from the same place: the cursor is first moved to the MoveL
				// row, so a command that did nothing would leave the selection there.
				foreach (string button in new[] { "PrgEdCmdMvCrsrToPpBtn", "PrgEdCmdMvCrsrToMpBtn" })
				{
					Ui.TapRow(text, Pendant.Row("MoveL pHome, v500, fine, tGripper;"));
					Ui.Pick(pendant.Form, button, Debug);
					// The editor's selected object carries the cursor position, and both commands
					// are expected to bring it to PP's row.
					Assert.Equal(PP, editor.SelectedObject.Position.StartRow);
				}
			}
		}

		[Fact]
		public void CallsAndCancelsServiceRoutine()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = pendant.OpenTask();
				// Saved before the call, because cancelling the service routine must return the
				// pointer here.
				int pp = PP;
				Ui.Pick(pendant.Form, "PrgEdCmdCallSrvRtnBtn", Debug);
				TapItem(pendant, "ResetRegs");
				// Starting the chosen routine puts the task's pointer inside ResetRegs and raises
				// the task to service-routine level.
				Ui.Press(pendant.Form, "PP_START");
				var task = Pendant.Task();
				Assert.Equal("ResetRegs", task.ProgramPointer.Routine.Name);
				Assert.Equal(RobExecutionLevel.ServiceRoutine, task.ExecutionLevel);
				// The view follows the pointer into the system module (the pointer events come through the thread pool).
				Ui.Settle(() => text.ProgramPointerRow == PP && text.GetTextRange(PP, 0, PP, -1, true).Trim() == "reg1 := 0;");
				// Asserted again after the wait, so a failure shows the text the editor actually
				// held on that row.
				Assert.Equal("reg1 := 0;", text.GetTextRange(PP, 0, PP, -1, true).Trim());

				// Cancel drops the task back to Normal level and restores the saved pointer row.
				Ui.Pick(pendant.Form, "PrgEdCmdCancelCallRtnBtn", Debug);
				Assert.Equal(RobExecutionLevel.Normal, task.ExecutionLevel);
				Assert.Equal(pp, PP);
			}
		}

		[Fact]
		public void CheckProgramShowsTheErrorRowOrSaysItIsClean()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = pendant.OpenTask();
				// On the untouched module the check ends in the BUILDPRGOK box, which is closed
				// before the module is edited.
				Ui.Pick(pendant.Form, "PrgEdCmdChkProgBtn", Debug);
				Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text == "BUILDPRGOK"));
				Ui.Press(pendant.Form, "OK");

				var module = Pendant.Module();
				int row = Pendant.Row("PickPlace;");
				string line = module.GetText(row, row);
				// Misspells the call on the PickPlace; row, over columns 1 through the line's
				// length and forced into the module, so the next check finds exactly one bad row.
				module.SetText(new TextPos(module.Info, row, 1, row, line.Length), line.Replace("PickPlace", "PickPlase"), ReplaceMode.Replace, QueryMode.Force);
				Ui.Pick(pendant.Form, "PrgEdCmdChkProgBtn", Debug);
				// The rows marked as errors are kept in the private _errors list of RapidTextBox,
				// read here by reflection; it must hold only the edited row.
				var errors = (List<int>)typeof(RapidTextBox).GetField("_errors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text);
				Assert.Equal(new[] { row }, errors);
				// When errors are found, no BUILDPRGOK box appears.
				Assert.Null(Ui.Find<Label>(pendant.Form, l => l.Text == "BUILDPRGOK"));
			}
		}

		[Fact]
		public void RapidSystemDataShowsTheTasksActiveDataAndAValue()
		{
			using (var pendant = new Pendant())
			{
				// Set before the editor opens, so the system data list shows tGripper as the
				// task's tool.
				Jogging.CreateDclJogging().ActiveTool = "tGripper";
				pendant.OpenTask();
				Ui.Pick(pendant.Form, "PrgEdCmdRpSysDtBtn", Debug);
				TapItem(pendant, "T_ROB1");
				Ui.Press(pendant.Form, "OK");
				ListView list = Ui.Find<ListView>(pendant.Form);
				// Takes the last subitem of each row, in list order: the load, tool and work
				// object come first, then the system data.
				Assert.Equal(new[] { "load0", "tGripper", "wobj0", "C_MOTSET", "C_PROGDISP", "ERRNO", "INTNO" }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(x => x.SubItems[x.SubItems.Count - 1].Text));
				TapItem(pendant, "Current Tool");
				// Read straight from the controller; the same string must appear in a text box of
				// the value view.
				string value = new RapidData(RapidDataInfo.CreateFromUrl("/ctrl/RAPID/T_ROB1/MainModule/tGripper")).Read(RapidData.ValueType.Actual);
				Assert.StartsWith("[TRUE,[[0,0,150]", value);
				Assert.NotNull(Ui.Find<TextBox>(pendant.Form, t => t.Text == value));
			}
		}

		[Fact]
		public void SearchRoutineGoesToTheChosenRoutine()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = pendant.OpenTask();
				Ui.Pick(pendant.Form, "PrgEdCmdFindRoutine", Debug);
				// The first tap chooses the row, the second one goes there.
				TapItem(pendant, "ResetRegs");
				TapItem(pendant, "ResetRegs");
				// Only the suffix of the label is matched: the module and routine at the end of
				// the shown path.
				Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text.EndsWith("/user/ResetRegs")));
				// The header row in the user module must be scrolled into view and hold exactly
				// that header.
				int row = Pendant.Row("PROC ResetRegs()", "user");
				Assert.True(text.IsLineVisible(row));
				Assert.Equal("PROC ResetRegs()", text.GetTextRange(row, 0, row, -1, true).Trim());
			}
		}
	}
}
