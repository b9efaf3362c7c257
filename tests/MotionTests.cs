using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.WinCore.TPAppFwkRuntime;
using Xunit;
using Button = System.Windows.Forms.Button;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using Module = DRAVEVIO.Robotics.Dcl.Rapid.Module;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class MotionTests
	{
		const string Main = "/ctrl/RAPID/T_ROB1/MainModule";
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		static string Text() { return new Module(ModuleInfo.CreateFromUrl(Main)).Text; }

		/// <summary>The source row (1-based) of the first row of MainModule holding what.</summary>
		static int Row(string what)
		{
			return Array.FindIndex(Text().Split('\n'), r => r.Contains(what)) + 1;
		}

		/// <summary>Taps the text box on the first character of what in that source row, scrolling it into view first.</summary>
		static void Tap(Pendant pendant, int row, string what)
		{
			RapidTextBox box = Ui.Find<RapidTextBox>(pendant.Form);
			if (!box.IsLineVisible(row))
				box.GoTo(row, 0);
			Application.DoEvents();
			Type t = typeof(RapidTextBox);
			var src = (List<int>)t.GetField("_src", Private).GetValue(box);
			var text = (List<string>)t.GetField("_text", Private).GetValue(box);
			int i = src.IndexOf(row), rowH = (int)t.GetField("_rowH", Private).GetValue(box), left = (int)t.GetField("_left", Private).GetValue(box);
			float cw = (float)t.GetField("_cw", Private).GetValue(box);
			var map = new List<int>();
			t.GetMethod("Shown", Private).Invoke(box, new object[] { text[i], map });
			int d = map.IndexOf(text[i].IndexOf(what));
			int v = i - (int)t.GetField("_top", Private).GetValue(box);
			t.GetMethod("OnMouseDown", Private).Invoke(box, new object[] { new MouseEventArgs(MouseButtons.Left, 1, (int)(left + (d + 0.5f) * cw), v * rowH + rowH / 2, 0) });
			Application.DoEvents();
		}

		/// <summary>Presses a command bar item, then, when given, the picklist button with that name.</summary>
		static void Command(Pendant pendant, string item, string button = null)
		{
			Ui.Press(pendant.Form, item);
			if (button != null)
			{
				Button b = Ui.Find<Button>(pendant.Form, c => c.Name == button);
				Assert.True(b != null && b.Enabled, button + " is not shown enabled");
				b.PerformClick();
				Application.DoEvents();
			}
		}

		static Pendant Open()
		{
			var pendant = new Pendant();
			Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
			return pendant;
		}

		static string Declared(string name)
		{
			string row = Text().Split('\n').First(r => r.Contains("robtarget " + name + " "));
			return row.Substring(row.IndexOf(":=") + 2).Trim().TrimEnd(';');
		}

		[Fact]
		public void GoToPositionOfOneTargetThenModPosAnother()
		{
			using (Pendant pendant = Open())
			{
				Tap(pendant, Row("MoveL pPick"), "pPick");
				Command(pendant, "VIEWRCO_TXT_CMDDEBUG", "PrgEdCmdGoToPositionBtn");
				Button go = Ui.Find<Button>(pendant.Form, b => b.Text == "VIEWRCO_TXT_GOTOBTN");
				typeof(Control).GetMethod("OnMouseDown", Private).Invoke(go, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
				typeof(Control).GetMethod("OnMouseUp", Private).Invoke(go, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
				string pick = Declared("pPick");
				using (Jogging jogging = Jogging.CreateDclJogging())
					Assert.Equal(pick, jogging.CurrentPosition);

				// Modify Position on the instruction of another target: its declaration gets the robot's position.
				Tap(pendant, Row("MoveL pPlace"), "MoveL");
				Command(pendant, "VIEWRCO_TXT_CMDMODPOS");
				Ui.Press(pendant.Form, "VIEWRCO_TXT_MODIFY");
				Assert.Equal(pick, Declared("pPlace"));
				// The instruction's tool is not the active one: it is replaced by it.
				Assert.Contains("MoveL pPlace, v200, fine, tool0\\WObj:=wTable;", Text());
			}
		}

		[Fact]
		public void ViewValueShowsTheDataAndWritesTheNewValue()
		{
			using (Pendant pendant = Open())
			{
				Tap(pendant, Row("nCount := nCount + 1"), "nCount");
				Command(pendant, "VIEWRCO_TXT_CMDDEBUG", "PrgEdCmdViewValueBtn");
				Assert.NotNull(Ui.Find<TextBox>(pendant.Form, t => t.Text == "0"));
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "7");
				Ui.Press(pendant.Form, "COMMON_TXT_OK");
				Assert.Contains("VAR num nCount := 7;", Text());
			}
		}

		[Fact]
		public void HideDeclarationsTakesTheirRowsOutAndShowBringsThemBack()
		{
			using (Pendant pendant = Open())
			{
				RapidTextBox box = Ui.Find<RapidTextBox>(pendant.Form);
				int decl = Row("VAR num nCount");
				Func<bool> shown = () => { box.GoTo(1, 0); Application.DoEvents(); return box.GetTextRange(decl, 0, decl, -1, true).Contains("nCount"); };
				Assert.True(shown());
				Command(pendant, "VIEWRCO_TXT_CMDHIDEDECL");
				Assert.False(shown());
				Assert.Contains("PROC main()", box.GetTextRange(box.TopMostRow, 0, box.BottonMostRow, -1, true));
				Command(pendant, "VIEWRCO_TXT_CMDSHOWDECL");
				Assert.True(shown());
			}
		}

		static bool Shows(Pendant pendant, string text) { return Ui.Find<Label>(pendant.Form, l => l.Text == text) != null; }

		[Fact]
		public void WithoutRightsEditShowsTheDeniedBox()
		{
			Controller.RightsGranted = false;
			try
			{
				using (Pendant pendant = Open())
				{
					Command(pendant, "VIEWRCO_TXT_CMDEDIT");
					Assert.True(Shows(pendant, "VIEWUAS_TXT_ACCDENIEDMSG"));
					Ui.Press(pendant.Form, "OK");
					Assert.False(Shows(pendant, "VIEWUAS_TXT_ACCDENIEDMSG"));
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
				using (Task task = Rapid.GetTaskReference("T_ROB1"))
					task.UnloadProgram();
				Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
				Assert.True(Shows(pendant, "VIEWRCO_TXT_NOPROGRAM_CREATEOROPEN"));
				Ui.Press(pendant.Form, "COMMON_TXT_CANCEL");
				Assert.False(Shows(pendant, "VIEWRCO_TXT_NOPROGRAM_CREATEOROPEN"));
				Assert.Contains(Ui.Shown(pendant.Form), c => c.GetType().Name == "TpsCtrlModuleSelector");
			}
		}

		/// <summary>Lets the view's thread-pool and BeginInvoke work run until done holds (at most 3 s).</summary>
		static bool Until(Func<bool> done)
		{
			for (int i = 0; i < 60 && !done(); i++)
			{
				System.Threading.Thread.Sleep(50);
				Application.DoEvents();
			}
			return done();
		}

		[Fact]
		public void AfterAModeChangeToAutoAndBackAnotherClientsTextChangeShowsInTheEditor()
		{
			using (Pendant pendant = Open())
			{
				try
				{
					Controller.CurrentOperatingMode = Controller.OperatingModeType.Auto;
					Application.DoEvents();
					Controller.CurrentOperatingMode = Controller.OperatingModeType.Manual;
					Application.DoEvents();
					RapidTextBox box = Ui.Find<RapidTextBox>(pendant.Form);
					int row = Row("WHILE nCount < 3 DO");
					var module = new Module(ModuleInfo.CreateFromUrl(Main));
					module.SetText(new TextPos(module.Info, row, 1, row, -1), "\t\tWHILE nCount < 5 DO", ReplaceMode.Replace, QueryMode.Force);
					Assert.True(Until(() => box.GetTextRange(row, 0, row, -1, true).Contains("nCount < 5 ")));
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
			using (Pendant pendant = Open())
			{
				RapidTextBox box = Ui.Find<RapidTextBox>(pendant.Form);
				box.GoTo(Row("PROC PickPlace"), 0);
				Application.DoEvents();
				Assert.False(box.IsLineVisible(Row("PROC main()") + 1));
				TafReflector.SendTafReflectorMessage(new TafReflectionMessage("PRG_KEYS", "RESET_PP", null, null));
				Assert.True(Until(() => box.IsLineVisible(Row("PROC main()") + 1)));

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
					Ui.Tap(Ui.Find<ListView>(pendant.Form), 1);
					Application.DoEvents();
					Assert.Equal("ROB_2", jogging.ActiveMechUnit.Name);
				}
				finally
				{
					jogging.SetLatestActiveMechUnitForTask("T_ROB1");
				}
			}
		}
	}
}
