/*
 * Covers the editor's motion and display commands and its reactions to controller events. The
 * cases include going to a target, modifying positions, viewing and writing a value, hiding
 * declarations, refused rights, a task with no program, and another client's text change in Auto
 * mode. They also cover host messages and switching to a second task's robot. Controller switches
 * such as RightsGranted and CurrentOperatingMode are restored in finally, so a failing test leaves
 * the next one the usual state. Declared reads a robtarget's value out of the module text.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;
using Button = System.Windows.Forms.Button;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class MotionTests
	{
		/// <summary>
		/// OnMouseDown and OnMouseUp of Control are protected instance methods, so they are reached
		/// through these flags.
		/// </summary>
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		static string Declared(string name)
		{
			// The trailing space keeps the match exact: "robtarget pPick " cannot match a row
			// declaring pPick_m.
			string row = Pendant.Module().Text.Split('\n').First(r => r.Contains("robtarget " + name + " "));
			// Returns the text after :=, trimmed, with the final ; removed; a row ending in :=
			// [a,b]; gives [a,b].
			return row.Substring(row.IndexOf(":=") + 2).Trim().TrimEnd(';');
		}

		[Fact]
		public void GoToPositionOfOneTargetThenModPosAnother()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox box = pendant.OpenTask();
				Ui.TapRow(box, Pendant.Row("MoveL pPick"), "pPick");
				Ui.Pick(pendant.Form, "PrgEdCmdGoToPositionBtn", "CMDDEBUG");
				Button go = Ui.Find<Button>(pendant.Form, b => b.Text == "GOTOBTN");
				// The button is pressed and released through its protected mouse handlers, so both
				// the down and the up handling run.
				typeof(Control).GetMethod("OnMouseDown", Private).Invoke(go, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
				typeof(Control).GetMethod("OnMouseUp", Private).Invoke(go, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
				// After the move, the jog position must equal pPick's declared value as text.
				string pick = Declared("pPick");
				using (Jogging jogging = Jogging.CreateDclJogging())
					Assert.Equal(pick, jogging.CurrentPosition);

				// Modify Position on the instruction of another target: its declaration gets the robot's position.
				Ui.TapRow(box, Pendant.Row("MoveL pPlace"), "MoveL");
				Ui.Press(pendant.Form, "CMDMODPOS");
				Ui.Press(pendant.Form, "MODIFY");
				// The pPlace declaration now holds the position the robot was moved to, which is
				// pPick's value.
				Assert.Equal(pick, Declared("pPlace"));
				// The instruction's tool is not the active one: it is replaced by it.
				Assert.Contains("MoveL pPlace, v200, fine, tool0\\WObj:=wTable;", Pendant.Module().Text);
			}
		}

		[Fact]
		public void ModPosOnATargetArgumentReplacesTheInstructionsTool()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox box = pendant.OpenTask();
				Ui.TapRow(box, Pendant.Row("MoveL pPick"), "pPick");
				Ui.Press(pendant.Form, "CMDMODPOS");
				Ui.Press(pendant.Form, "MODIFY");
				// The target argument is tapped here instead of the instruction, and tool0
				// replaces tGripper in the same way.
				Assert.Contains("\t\tMoveL pPick, v200, fine, tool0\\WObj:=wTable;\n", Pendant.Module().Text);
			}
		}

		[Fact]
		public void ViewValueShowsTheDataAndWritesTheNewValue()
		{
			using (var pendant = new Pendant())
			{
				Ui.TapRow(pendant.OpenTask(), Pendant.Row("nCount := nCount + 1"), "nCount");
				Ui.Pick(pendant.Form, "PrgEdCmdViewValueBtn", "CMDDEBUG");
				// nCount starts at 0.
				Assert.NotNull(Ui.Find<TextBox>(pendant.Form, t => t.Text == "0"));
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "7");
				Ui.Press(pendant.Form, "OK");
				Assert.Contains("VAR num nCount := 7;", Pendant.Module().Text);
			}
		}

		[Fact]
		public void HideDeclarationsTakesTheirRowsOutAndShowBringsThemBack()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox box = pendant.OpenTask();
				int decl = Pendant.Row("VAR num nCount");
				// Each call scrolls to the top and pumps messages before reading the declaration
				// row, so the check sees the redrawn view.
				Func<bool> shown = () => { box.GoTo(1, 0); Application.DoEvents(); return box.GetTextRange(decl, 0, decl, -1, true).Contains("nCount"); };
				Assert.True(shown());
				Ui.Press(pendant.Form, "CMDHIDEDECL");
				Assert.False(shown());
				// With declarations hidden, the visible rows still include main's header.
				Assert.Contains("PROC main()", box.GetTextRange(box.TopMostRow, 0, box.BottonMostRow, -1, true));
				Ui.Press(pendant.Form, "CMDSHOWDECL");
				Assert.True(shown());
			}
		}

		/// <summary>
		/// True when any label on the form has exactly this text.
		/// </summary>
		static bool Shows(Pendant pendant, string text) { return Ui.Find<Label>(pendant.Form, l => l.Text == text) != null; }

		[Fact]
		public void WithoutRightsEditShowsTheDeniedBox()
		{
			// Switched off before the Pendant is created and switched back on in finally.
			Controller.RightsGranted = false;
			try
			{
				using (var pendant = new Pendant())
				{
					pendant.OpenTask();
					Ui.Press(pendant.Form, "CMDEDIT");
					Assert.True(Shows(pendant, "ACCDENIEDMSG"));
					Ui.Press(pendant.Form, "OK");
					Assert.False(Shows(pendant, "ACCDENIEDMSG"));
				}
			}
			finally
			{
				Controller.RightsGranted = true;
			}
		}

		[Fact]
		public void ATaskWithoutProgramPromptsToCreateOrOpenOne()
		{
			using (var pendant = new Pendant())
			{
				// The task reference is disposed right after unloading, before the editor opens on
				// the empty task.
				using (Task task = Rapid.GetTaskReference("T_ROB1"))
					task.UnloadProgram();
				pendant.OpenTask();
				Assert.True(Shows(pendant, "NOPROGRAM_CREATEOROPEN"));
				Ui.Press(pendant.Form, "CANCEL");
				Assert.False(Shows(pendant, "NOPROGRAM_CREATEOROPEN"));
				// After Cancel, the module selector is shown.
				Assert.Contains(Ui.Shown(pendant.Form), c => c.GetType().Name == "TpsCtrlModuleSelector");
			}
		}

		[Fact]
		public void AfterAModeChangeToAutoAnotherClientsTextChangeShowsInTheEditor()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				try
				{
					Controller.CurrentOperatingMode = Controller.OperatingModeType.Auto;
					Ui.Settle();
					RapidTextBox box = Ui.Find<RapidTextBox>(pendant.Form);
					int row = Pendant.Row("WHILE nCount < 3 DO");
					// Another client's edit, written straight into the module after the mode
					// change.
					Pendant.Module().SetText(new TextPos(row, 1, row, -1), "\t\tWHILE nCount < 5 DO", ReplaceMode.Replace, QueryMode.Force);
					Assert.True(Ui.Settle(() => box.GetTextRange(row, 0, row, -1, true).Contains("nCount < 5 ")));
				}
				finally
				{
					Controller.CurrentOperatingMode = Controller.OperatingModeType.Manual;
				}
			}
		}

		[Fact]
		public void HostMessagesResetPPAndOpenTheDebugPanel()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox box = pendant.OpenTask();
				box.GoTo(Pendant.Row("PROC PickPlace"), 0);
				Application.DoEvents();
				// The view is scrolled to PickPlace, so main's first statement is off screen
				// before the reset.
				Assert.False(box.IsLineVisible(Pendant.Row("PROC main()") + 1));
				TafReflector.SendTafReflectorMessage(new TafReflectionMessage("PRG_KEYS", "RESET_PP", null, null));
				// RESET_PP returns the pointer to main, and the view must follow it back.
				Assert.True(Ui.Settle(() => box.IsLineVisible(Pendant.Row("PROC main()") + 1)));

				// The go-to-position button is absent until the NEWROBCALSERVICEROUTINE message
				// for T_ROB1 opens the debug panel.
				Assert.Null(Ui.Find<Button>(pendant.Form, b => b.Name == "PrgEdCmdGoToPositionBtn"));
				TafReflector.SendTafReflectorMessage(new TafReflectionMessage("ROBCALPROGRAMEDITOR", "NEWROBCALSERVICEROUTINE", null, "T_ROB1"));
				Assert.NotNull(Ui.Find<Button>(pendant.Form, b => b.Name == "PrgEdCmdGoToPositionBtn"));
			}
		}

		[Fact]
		public void OpeningTheOtherTaskSwitchesTheJogUnitToItsRobot()
		{
			using (var pendant = new Pendant())
			using (Jogging jogging = Jogging.CreateDclJogging())
			{
				try
				{
					// Task index 1 is the second task, whose robot is ROB_2.
					pendant.OpenTask(1);
					Assert.Equal("ROB_2", jogging.ActiveMechUnit.Name);
				}
				finally
				{
					// Gives the jog unit back to T_ROB1's robot whether or not the assert passed.
					jogging.SetLatestActiveMechUnitForTask("T_ROB1");
				}
			}
		}
	}
}
