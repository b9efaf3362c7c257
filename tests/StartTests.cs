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
				Pendant.Task().SetPCPToRoutineByUrl(RoutineInfo.CreateFromUrl("/ctrl/RAPID/T_ROB1/MainModule/PickPlace"));
				Ui.Settle();
				Assert.NotEqual(Pendant.Row("MoveJ Offs(pPick"), text.ProgramPointerRow); // asleep while deactivated
				((ITacActivation)pendant.View).Activate();
				Ui.Settle(() => text.ProgramPointerRow == Pendant.Row("MoveJ Offs(pPick"));
				Assert.Equal(Pendant.Row("MoveJ Offs(pPick"), text.ProgramPointerRow);
			}
		}
	}
}
