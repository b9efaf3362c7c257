using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using Module = DRAVEVIO.Robotics.Dcl.Rapid.Module;
using Task = DRAVEVIO.Robotics.Dcl.Rapid.Task;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class DebugTests
	{
		const string Main = "/ctrl/RAPID/T_ROB1/MainModule";

		/// <summary>Opens T_ROB1 in the task-open dialog; the text box.</summary>
		static RapidTextBox Open(Pendant pendant)
		{
			Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
			return Ui.Find<RapidTextBox>(pendant.Form);
		}

		/// <summary>Presses a button of the Debug command, found by its automation name (the buttons shorten their texts).</summary>
		static void Debug(Pendant pendant, string name)
		{
			if (Ui.Find<Button>(pendant.Form, b => b.Name == name) == null)
				Ui.Press(pendant.Form, "VIEWRCO_TXT_CMDDEBUG");
			Ui.Find<Button>(pendant.Form, b => b.Name == name).PerformClick();
			Application.DoEvents();
		}

		/// <summary>Taps the first character of a source row, as a finger on the screen does.</summary>
		static void TapRow(RapidTextBox text, int row)
		{
			var f = BindingFlags.NonPublic | BindingFlags.Instance;
			var src = (List<int>)typeof(RapidTextBox).GetField("_src", f).GetValue(text);
			int top = (int)typeof(RapidTextBox).GetField("_top", f).GetValue(text), rowH = (int)typeof(RapidTextBox).GetField("_rowH", f).GetValue(text);
			int left = (int)typeof(RapidTextBox).GetField("_left", f).GetValue(text);
			float cw = (float)typeof(RapidTextBox).GetField("_cw", f).GetValue(text);
			string shown = (string)typeof(RapidTextBox).GetMethod("Shown", f).Invoke(text, new object[] { text.GetTextRange(row, 0, row, -1, true), new List<int>() });
			int x = left + (int)((shown.Length - shown.TrimStart().Length + 0.5) * cw), y = (src.IndexOf(row) - top) * rowH + rowH / 2;
			typeof(Control).GetMethod("OnMouseDown", f).Invoke(text, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
			Application.DoEvents();
		}

		static int RowOf(string line, string url = Main)
		{
			var module = new Module(ModuleInfo.CreateFromUrl(url));
			for (int row = 1; ; row++)
				if (module.GetText(row, row).Trim() == line)
					return row;
		}

		static int PP { get { return new Task(TaskInfo.CreateFromUrl("/ctrl/RAPID/T_ROB1")).ProgramPointer.Position.StartRow; } }

		static void WaitFor(Func<bool> done)
		{
			for (int i = 0; i < 200 && !done(); i++)
			{
				System.Threading.Thread.Sleep(10);
				Application.DoEvents();
			}
		}

		static ListView List(Pendant pendant) { return Ui.Find<ListView>(pendant.Form); }

		/// <summary>Taps the row of the front-most list whose first column has this text.</summary>
		static void TapItem(Pendant pendant, string text)
		{
			ListView list = List(pendant);
			int i = 0;
			while (list.Items[i].Text != text)
				i++;
			Ui.Tap(list, i);
		}

		[Fact]
		public void MovesProgramPointerToCursorMainAndRoutine()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int row = RowOf("MoveL pHome, v500, fine, tGripper;");
				TapRow(text, row);
				Debug(pendant, "PrgEdCmdMvPpToCrsrBtn");
				Assert.Equal(row, PP);
				Assert.Equal(row, text.ProgramPointerRow);

				Debug(pendant, "PrgEdCmdMvPpToMainBtn");
				Assert.Equal(RowOf("PROC main()") + 1, PP);
				Assert.Equal(PP, text.ProgramPointerRow);

				Debug(pendant, "PrgEdCmdMvPpToRtnBtn");
				TapItem(pendant, "PickPlace");
				Ui.Press(pendant.Form, "COMMON_TXT_OK");
				Assert.Equal(RowOf("PROC PickPlace()") + 1, PP);
				Assert.Equal(PP, text.ProgramPointerRow);
			}
		}

		[Fact]
		public void ProgramPointerStaysWithoutMastership()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int pp = PP;
				TapRow(text, RowOf("MoveL pHome, v500, fine, tGripper;"));
				try
				{
					Controller.MastershipAvailable = false;
					Debug(pendant, "PrgEdCmdMvPpToCrsrBtn");
					Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text == "VIEWRCO_TXT_ERRMOVEPP3"));
					Ui.Press(pendant.Form, "OK");
					Debug(pendant, "PrgEdCmdMvPpToMainBtn");
					Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text == "VIEWRCO_TXT_REQMASTERFAILED"));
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
				RapidTextBox text = Open(pendant);
				var editor = Ui.Find<DRAVEVIO.Robotics.Tps.Controls.TpsCtrlRapidEditor>(pendant.Form);
				foreach (string button in new[] { "PrgEdCmdMvCrsrToPpBtn", "PrgEdCmdMvCrsrToMpBtn" })
				{
					TapRow(text, RowOf("MoveL pHome, v500, fine, tGripper;"));
					Debug(pendant, button);
					Assert.Equal(PP, editor.SelectedObject.Position.StartRow);
				}
			}
		}

		[Fact]
		public void CallsAndCancelsServiceRoutine()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int pp = PP;
				Debug(pendant, "PrgEdCmdCallSrvRtnBtn");
				TapItem(pendant, "ResetRegs");
				Ui.Press(pendant.Form, "RAPIDEDIT_DEBUG_PP_START");
				var task = new Task(TaskInfo.CreateFromUrl("/ctrl/RAPID/T_ROB1"));
				Assert.Equal("ResetRegs", task.ProgramPointer.Routine.Name);
				Assert.Equal(RobExecutionLevel.ServiceRoutine, task.ExecutionLevel);
				// The view follows the pointer into the system module (the pointer events come through the thread pool).
				WaitFor(() => text.ProgramPointerRow == PP && text.GetTextRange(PP, 0, PP, -1, true).Trim() == "reg1 := 0;");
				Assert.Equal("reg1 := 0;", text.GetTextRange(PP, 0, PP, -1, true).Trim());

				Debug(pendant, "PrgEdCmdCancelCallRtnBtn");
				Assert.Equal(RobExecutionLevel.Normal, task.ExecutionLevel);
				Assert.Equal(pp, PP);
			}
		}

		[Fact]
		public void CheckProgramShowsTheErrorRowOrSaysItIsClean()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				Debug(pendant, "PrgEdCmdChkProgBtn");
				Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text == "RAPIDEDIT_TXT_BUILDPRGOK"));
				Ui.Press(pendant.Form, "OK");

				var module = new Module(ModuleInfo.CreateFromUrl(Main));
				int row = RowOf("PickPlace;");
				string line = module.GetText(row, row);
				module.SetText(new TextPos(module.Info, row, 1, row, line.Length), line.Replace("PickPlace", "PickPlase"), ReplaceMode.Replace, QueryMode.Force);
				Debug(pendant, "PrgEdCmdChkProgBtn");
				var errors = (List<int>)typeof(RapidTextBox).GetField("_errors", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(text);
				Assert.Equal(new[] { row }, errors);
				Assert.Null(Ui.Find<Label>(pendant.Form, l => l.Text == "RAPIDEDIT_TXT_BUILDPRGOK"));
			}
		}

		[Fact]
		public void RapidSystemDataShowsTheTasksActiveDataAndAValue()
		{
			using (var pendant = new Pendant())
			{
				Jogging.CreateDclJogging().ActiveTool = "tGripper";
				Open(pendant);
				Debug(pendant, "PrgEdCmdRpSysDtBtn");
				TapItem(pendant, "T_ROB1");
				Ui.Press(pendant.Form, "COMMON_TXT_OK");
				ListView list = List(pendant);
				Assert.Equal(new[] { "load0", "tGripper", "wobj0", "C_MOTSET", "C_PROGDISP", "ERRNO", "INTNO" }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Select(x => x.SubItems[x.SubItems.Count - 1].Text));
				TapItem(pendant, "Current Tool");
				string value = new RapidData(RapidDataInfo.CreateFromUrl(Main + "/tGripper")).Read(RapidData.ValueType.Actual);
				Assert.StartsWith("[TRUE,[[0,0,150]", value);
				Assert.NotNull(Ui.Find<TextBox>(pendant.Form, t => t.Text == value));
			}
		}

		[Fact]
		public void SearchRoutineGoesToTheChosenRoutine()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				Debug(pendant, "PrgEdCmdFindRoutine");
				// The first tap chooses the row, the second one goes there.
				TapItem(pendant, "ResetRegs");
				TapItem(pendant, "ResetRegs");
				Assert.NotNull(Ui.Find<Label>(pendant.Form, l => l.Text.EndsWith("/user/ResetRegs")));
				int row = RowOf("PROC ResetRegs()", "/ctrl/RAPID/T_ROB1/user");
				Assert.True(text.IsLineVisible(row));
				Assert.Equal("PROC ResetRegs()", text.GetTextRange(row, 0, row, -1, true).Trim());
			}
		}
	}
}
