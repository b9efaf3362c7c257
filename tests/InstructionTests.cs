using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using Module = DRAVEVIO.Robotics.Dcl.Rapid.Module;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class InstructionTests
	{
		const string Main = "/ctrl/RAPID/T_ROB1/MainModule";

		static string Row(int row)
		{
			return new Module(ModuleInfo.CreateFromUrl(Main)).GetText(row, row).Trim();
		}

		/// <summary>Taps the row of the text box on the first letter of word, as a user does.</summary>
		static void TapRow(Pendant pendant, int row, string word)
		{
			RapidTextBox box = Ui.Find<RapidTextBox>(pendant.Form);
			BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
			int h = (int)typeof(RapidTextBox).GetField("_rowH", f).GetValue(box), left = (int)typeof(RapidTextBox).GetField("_left", f).GetValue(box);
			float cw = (float)typeof(RapidTextBox).GetField("_cw", f).GetValue(box);
			string text = box.GetTextRange(row, 0, row, -1, true);
			var map = new System.Collections.Generic.List<int>();
			typeof(RapidTextBox).GetMethod("Shown", f).Invoke(box, new object[] { text, map });
			int column = map.IndexOf(text.IndexOf(word));
			var point = new MouseEventArgs(MouseButtons.Left, 1, left + (int)((column + 0.5f) * cw), (row - box.TopMostRow) * h + h / 2, 0);
			typeof(Control).GetMethod("OnMouseDown", f).Invoke(box, new object[] { point });
			Settle();
		}

		/// <summary>
		/// Waits until the view's pool-thread work on a program or pointer change (it reaches the editor from
		/// there) is done, so that it does not draw at the same time as the next step.
		/// </summary>
		static void Settle()
		{
			int max, io, free;
			System.Threading.ThreadPool.GetMaxThreads(out max, out io);
			for (int quiet = 0, i = 0; quiet < 3 && i < 200; i++)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(5);
				System.Threading.ThreadPool.GetAvailableThreads(out free, out io);
				quiet = free == max ? quiet + 1 : 0;
			}
		}

		static void Press(Pendant pendant, string text)
		{
			Ui.Press(pendant.Form, text);
			Settle();
		}

		static void Type(Pendant pendant, string text)
		{
			Ui.Type(pendant.Form, text);
			Settle();
		}

		/// <summary>Presses the shown picklist button of this caption (its painted text is cut to its width).</summary>
		static void Pick(Pendant pendant, string caption)
		{
			Button button = Ui.Find<Button>(pendant.Form, b => b.Tag?.GetType().GetField("ButtonCaption")?.GetValue(b.Tag) as string == caption);
			button.PerformClick();
			Settle();
		}

		/// <summary>Starts the view and opens T_ROB1 (its PP statement, MoveJ of main, selected); first, when given, rows from..to of main are removed.</summary>
		static Pendant Open(int from = 0, int to = 0)
		{
			var pendant = new Pendant();
			var module = new Module(ModuleInfo.CreateFromUrl(Main));
			if (from > 0)
				module.SetText(new TextPos(module.Info, from, 1, to, -1), "", ReplaceMode.Revert, QueryMode.Force);
			Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
			Settle();
			return pendant;
		}

		[Fact]
		public void AddInstructionInsertsMoveLAfterTheSelectedMoveJ()
		{
			using (Pendant pendant = Open())
			{
				Press(pendant, "VIEWRCO_TXT_CMDADDINSTR");
				Press(pendant, "MoveL");
				Assert.Equal("CONST robtarget p10:=[[500,0,600],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];", Row(9));
				Assert.Equal("MoveJ pHome, v1000, z50, tGripper;", Row(12));
				Assert.Equal("MoveL p10, v1000, z10, tool0;", Row(13));
			}
		}

		[Fact]
		public void AddInstructionAfterAnIfKeepsTheIfAndAboveGoesAbove()
		{
			using (Pendant pendant = Open())
			{
				// Not the first statement: the instruction goes after the whole IF, which stays.
				TapRow(pendant, 16, "IF");
				Press(pendant, "VIEWRCO_TXT_CMDADDINSTR");
				Press(pendant, "MoveJ");
				Assert.Equal("IF Distance(pPick, pPlace) > 100 THEN", Row(17));
				Assert.Equal("ENDIF", Row(21));
				Assert.Equal("MoveJ p10, v1000, z50, tool0;", Row(22));
			}
			using (Pendant pendant = Open(11, 15))
			{
				// The IF first in main: the box asks above or below.
				TapRow(pendant, 12, "MoveL");
				TapRow(pendant, 11, "IF");
				Press(pendant, "VIEWRCO_TXT_CMDADDINSTR");
				Press(pendant, "MoveJ");
				Press(pendant, "COMMON_TXT_ABOVE");
				Assert.Equal("MoveJ p10, v1000, z50, tool0;", Row(12));
				Assert.Equal("IF Distance(pPick, pPlace) > 100 THEN", Row(13));
			}
		}

		[Fact]
		public void ChangeSelectedGivesMoveJANewSpeedAndDeclaresANewName()
		{
			using (Pendant pendant = Open())
			{
				Press(pendant, "VIEWRCO_TXT_CMDEDIT");
				Pick(pendant, "VIEWRCO_TXT_PICKLCMDCHANGESEL");
				ListView args = Ui.Find<ListView>(pendant.Form);
				Ui.Tap(args, 1);
				Press(pendant, "ABC...");
				Type(pendant, "v200");
				Press(pendant, "COMMON_TXT_OK");
				Assert.Equal("MoveJ pHome, v200, z50, tGripper;", Row(11));
				Assert.Equal("", Row(9));

				// A name that is no speeddata of the task gets its declaration.
				Pick(pendant, "VIEWRCO_TXT_PICKLCMDCHANGESEL");
				Ui.Tap(Ui.Find<ListView>(pendant.Form), 1);
				Press(pendant, "ABC...");
				Type(pendant, "vFast");
				Press(pendant, "COMMON_TXT_OK");
				Assert.Equal("VAR speeddata vFast;", Row(9));
				Assert.Equal("MoveJ pHome, vFast, z50, tGripper;", Row(12));
			}
		}

		[Fact]
		public void AbcRewritesTheSelectedStatement()
		{
			using (Pendant pendant = Open())
			{
				Press(pendant, "VIEWRCO_TXT_CMDEDIT");
				Pick(pendant, "COMMON_TXT_FDLGABC");
				Assert.Equal("MoveJ pHome, v1000, z50, tGripper;", Ui.Find<TextBox>(pendant.Form).Text);
				Type(pendant, "MoveL pPick, v500, fine, tGripper;");
				Assert.Equal("MoveL pPick, v500, fine, tGripper;", Row(11));
				Assert.Equal("WHILE nCount < 3 DO", Row(12));
			}
		}

		[Fact]
		public void ProcCallAndSetGetTheirArgumentsThroughTheirDialogs()
		{
			using (Pendant pendant = Open())
			{
				Press(pendant, "VIEWRCO_TXT_CMDADDINSTR");
				Press(pendant, "ProcCall");
				ListView procedures = Ui.Find<ListView>(pendant.Form);
				Assert.Equal("PickPlace", procedures.Items[1].Text);
				Ui.Tap(procedures, 1);
				Press(pendant, "COMMON_TXT_OK");
				Assert.Equal("PickPlace;", Row(12));

				// Set has no default signal: the argument dialog asks, and the new name is declared.
				Press(pendant, "Set");
				Press(pendant, "ABC...");
				Type(pendant, "doGrip");
				Press(pendant, "COMMON_TXT_OK");
				Assert.Equal("VAR signaldo doGrip;", Row(9));
				Assert.Equal("Set doGrip;", Row(14));
			}
		}
	}
}
