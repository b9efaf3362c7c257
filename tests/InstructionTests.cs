/*
 * Checks the editor's instruction commands. These are adding MoveL, MoveJ, ProcCall and Set
 * relative to the selection, changing a MoveJ's speed argument, and rewriting a statement on the
 * ABC pad. Expected rows are fixed numbers in the test module: main's first statement starts on
 * row 11, and row 9 is blank. A new declaration fills row 9 and shifts every later row down by
 * one, which is why many expected rows are one higher than before the command.
 */
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class InstructionTests
	{
		/// <summary>Starts the view and opens T_ROB1 (its PP statement, MoveJ of main, selected); first, when given, rows from..to of main are removed.</summary>
		static Pendant Open(int from = 0, int to = 0)
		{
			// The Pendant is not disposed here; each caller owns it through using.
			var pendant = new Pendant();
			// With from at zero nothing is removed. Otherwise rows from through to are cleared
			// with Revert before the editor opens, so the editor loads the shortened main.
			if (from > 0)
				Pendant.Module().SetText(new TextPos(from, 1, to, -1), "", ReplaceMode.Revert, QueryMode.Force);
			pendant.OpenTask();
			return pendant;
		}

		[Fact]
		public void AddInstructionInsertsMoveLAfterTheSelectedMoveJ()
		{
			using (Pendant pendant = Open())
			{
				Ui.Press(pendant.Form, "CMDADDINSTR");
				Ui.Press(pendant.Form, "MoveL");
				// The new target is declared on row 9, which pushes the MoveJ from 11 to 12 and
				// places the new MoveL below it on 13.
				Assert.Equal("CONST robtarget p10:=[[500,0,600],[0,0,1,0],[0,0,0,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];", Pendant.Line(9));
				Assert.Equal("MoveJ pHome, v1000, z50, tGripper;", Pendant.Line(12));
				Assert.Equal("MoveL p10, v1000, z10, tool0;", Pendant.Line(13));
			}
		}

		[Fact]
		public void AddInstructionAfterAnIfKeepsTheIfAndAboveGoesAbove()
		{
			using (Pendant pendant = Open())
			{
				// Not the first statement: the instruction goes after the whole IF, which stays.
				Ui.TapRow(Ui.Find<RapidTextBox>(pendant.Form), 16, "IF");
				Ui.Press(pendant.Form, "CMDADDINSTR");
				Ui.Press(pendant.Form, "MoveJ");
				// The IF tapped on row 16 moves to 17 after the declaration, its ENDIF sits on 21,
				// and the MoveJ follows on 22.
				Assert.Equal("IF Distance(pPick, pPlace) > 100 THEN", Pendant.Line(17));
				Assert.Equal("ENDIF", Pendant.Line(21));
				Assert.Equal("MoveJ p10, v1000, z50, tool0;", Pendant.Line(22));
			}
			// Removing rows 11 through 15 leaves the IF as main's first statement, on row 11.
			using (Pendant pendant = Open(11, 15))
			{
				// The IF first in main: the box asks above or below.
				Ui.TapRow(Ui.Find<RapidTextBox>(pendant.Form), 12, "MoveL");
				Ui.TapRow(Ui.Find<RapidTextBox>(pendant.Form), 11, "IF");
				Ui.Press(pendant.Form, "CMDADDINSTR");
				Ui.Press(pendant.Form, "MoveJ");
				// ABOVE places the MoveJ on 12, just past the new declaration, and pushes the IF
				// down to 13.
				Ui.Press(pendant.Form, "ABOVE");
				Assert.Equal("MoveJ p10, v1000, z50, tool0;", Pendant.Line(12));
				Assert.Equal("IF Distance(pPick, pPlace) > 100 THEN", Pendant.Line(13));
			}
		}

		[Fact]
		public void AddInstructionWithAnArgumentSelectedGoesBelowItsStatement()
		{
			using (Pendant pendant = Open())
			{
				// Looked up before the insertion; the new target's declaration then shifts this
				// statement to row + 1 and puts the MoveJ on row + 2, ahead of ENDWHILE.
				int row = Pendant.Row("nCount := nCount + 1;");
				Ui.TapRow(Ui.Find<RapidTextBox>(pendant.Form), row, "nCount");
				Ui.Press(pendant.Form, "CMDADDINSTR");
				Ui.Press(pendant.Form, "MoveJ");
				Assert.Equal("nCount := nCount + 1;", Pendant.Line(row + 1));
				Assert.Equal("MoveJ p10, v1000, z50, tool0;", Pendant.Line(row + 2));
				Assert.Equal("ENDWHILE", Pendant.Line(row + 3));
			}
		}

		[Fact]
		public void ChangeSelectedGivesMoveJANewSpeedAndDeclaresANewName()
		{
			using (Pendant pendant = Open())
			{
				Ui.Press(pendant.Form, "CMDEDIT");
				Ui.Pick(pendant.Form, "PrgEdCmdChangeSelBtn");
				ListView args = Ui.Find<ListView>(pendant.Form);
				// Index 1 of the argument list is the speed argument.
				Ui.Tap(args, 1);
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "v200");
				Ui.Press(pendant.Form, "OK");
				Assert.Equal("MoveJ pHome, v200, z50, tGripper;", Pendant.Line(11));
				// v200 is known speeddata, so nothing is declared and row 9 stays blank.
				Assert.Equal("", Pendant.Line(9));

				// A name that is no speeddata of the task gets its declaration.
				Ui.Pick(pendant.Form, "PrgEdCmdChangeSelBtn");
				Ui.Tap(Ui.Find<ListView>(pendant.Form), 1);
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "vFast");
				Ui.Press(pendant.Form, "OK");
				// vFast is not known, so its VAR declaration fills row 9 and the MoveJ moves to
				// row 12.
				Assert.Equal("VAR speeddata vFast;", Pendant.Line(9));
				Assert.Equal("MoveJ pHome, vFast, z50, tGripper;", Pendant.Line(12));
			}
		}

		[Fact]
		public void AbcRewritesTheSelectedStatement()
		{
			using (Pendant pendant = Open())
			{
				Ui.Press(pendant.Form, "CMDEDIT");
				Ui.Pick(pendant.Form, "PrgEdCmdABCBtn");
				// The pad opens holding the selected statement's text.
				Assert.Equal("MoveJ pHome, v1000, z50, tGripper;", Ui.Find<TextBox>(pendant.Form).Text);
				Ui.Type(pendant.Form, "MoveL pPick, v500, fine, tGripper;");
				Assert.Equal("MoveL pPick, v500, fine, tGripper;", Pendant.Line(11));
				Assert.Equal("WHILE nCount < 3 DO", Pendant.Line(12));
			}
		}

		[Fact]
		public void ProcCallAndSetGetTheirArgumentsThroughTheirDialogs()
		{
			using (Pendant pendant = Open())
			{
				Ui.Press(pendant.Form, "CMDADDINSTR");
				Ui.Press(pendant.Form, "ProcCall");
				ListView procedures = Ui.Find<ListView>(pendant.Form);
				Assert.Equal("PickPlace", procedures.Items[1].Text);
				Ui.Tap(procedures, 1);
				Ui.Press(pendant.Form, "OK");
				// The call goes right below the MoveJ on row 11.
				Assert.Equal("PickPlace;", Pendant.Line(12));

				// Set has no default signal: the argument dialog asks, and the new name is declared.
				Ui.Press(pendant.Form, "Set");
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "doGrip");
				Ui.Press(pendant.Form, "OK");
				Assert.Equal("VAR signaldo doGrip;", Pendant.Line(9));
				// doGrip's declaration takes row 9, which moves the call to 13, so the Set lands
				// on 14.
				Assert.Equal("Set doGrip;", Pendant.Line(14));
			}
		}
	}
}
