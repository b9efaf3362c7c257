/*
 * Checks how the view starts and follows the program pointer. The first test opens T_ROB1 from the
 * task-open dialog and expects the editor at the pointer; the others deactivate the view through
 * ITacActivation, change the task meanwhile and expect Activate to bring the editor's pointer mark
 * and text up to date.
 */
using System.IO;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Taf.Base;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void OpensTheChosenTaskAtItsProgramPointer()
		{
			using (var pendant = new Pendant())
			{
				// Two normal tasks: the task-open dialog asks first.
				Assert.Equal("T_ROB1", Ui.Find<ListView>(pendant.Form).Items[0].Text);
				RapidTextBox text = pendant.OpenTask();
				var module = Pendant.Module();
				int pp = text.ProgramPointerRow;
				// The pointer row holds the MoveJ pHome instruction and the row above it is PROC
				// main(), so the editor opens at main's first instruction.
				Assert.Equal("MoveJ pHome, v1000, z50, tGripper;", text.GetTextRange(pp, 0, pp, -1, true).Trim());
				Assert.Equal("PROC main()", module.GetText(pp - 1, pp - 1).Trim());
				for (int row = text.TopMostRow; row <= text.BottonMostRow; row++)
					Assert.Equal(module.GetText(row, row), text.GetTextRange(row, 0, row, -1, true) + "\n");
			}
		}
	
		[Fact]
		public void AfterDeactivateAndActivateTheViewFollowsThePointerMovedMeanwhile()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = pendant.OpenTask();
				((ITacActivation)pendant.View).Deactivate();
				// The pointer moves to PickPlace while the view is deactivated.
				Pendant.Task().SetPCPToRoutineByUrl(RoutineInfo.CreateFromUrl("/ctrl/RAPID/T_ROB1/MainModule/PickPlace"));
				Ui.Settle();
				// Pendant.Row gives the 1-based row of the first line holding the text; the mark
				// must not have reached it yet.
				Assert.NotEqual(Pendant.Row("MoveJ Offs(pPick"), text.ProgramPointerRow); // asleep while deactivated
				((ITacActivation)pendant.View).Activate();
				Ui.Settle(() => text.ProgramPointerRow == Pendant.Row("MoveJ Offs(pPick"));
				Assert.Equal(Pendant.Row("MoveJ Offs(pPick"), text.ProgramPointerRow);
			}
		}

		[Fact]
		public void DeactivateAfterCloseProgramRaisesNothingAndActivateShowsTheProgramLoadedMeanwhile()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenList("NAVTASKPROGRAM");
				pendant.File("CMDCLOSEPRG");
				Ui.Press(pendant.Form, "OK");
				((ITacActivation)pendant.View).Deactivate();
				Task task = Pendant.Task();
				// The program is loaded again from the disk copy with Replace and its pointer
				// reset, all while the view is deactivated.
				task.LoadProgram(Path.Combine(Pendant.Disk, "T_ROB1", "Robot1.pgf"), LoadMode.Replace, false);
				task.ResetPCP();
				((ITacActivation)pendant.View).Activate();
				RapidTextBox text = Ui.Find<RapidTextBox>(pendant.Form);
				int pp = task.ProgramPointer.Position.StartRow;
				Ui.Settle(() => text.ProgramPointerRow == pp);
				Assert.Equal(pp, text.ProgramPointerRow);
				// The marked row's text matches the controller's row, so the editor shows the
				// reloaded program.
				Assert.Equal(Pendant.Line(pp), text.GetTextRange(pp, 0, pp, -1, true).Trim());
			}
		}
	}
}
