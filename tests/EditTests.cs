/*
 * Checks the Edit menu of the program editor against the module's text: cut, copy, paste, delete,
 * undo and redo, commenting rows and ranges, and changing a move's type. Each test taps a row,
 * picks a command and compares either whole module texts or single lines. Expected texts are often
 * rebuilt from a copy split on \n, where row r sits at index r - 1. Rows are looked up with
 * Pendant.Row before any edit, because cuts and pastes shift every row below them.
 */
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class EditTests
	{
		/// <summary>Opens T_ROB1 and the Edit picklist.</summary>
		private static RapidTextBox Open(Pendant pendant)
		{
			RapidTextBox text = pendant.OpenTask();
			// Every test here goes through this helper, so its picks start with the Edit menu open
			// on the task's text box.
			Ui.Press(pendant.Form, "CMDEDIT");
			return text;
		}

		/// <summary>
		/// main's first statement; the WHILE header sits on the row right after it, which the cut
		/// and delete tests check.
		/// </summary>
		private const string Home = "MoveJ pHome, v1000, z50, tGripper;";

		[Fact]
		public void CutUndoPasteUndoRedo()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				// The whole module before any edit; each undo must restore exactly this text.
				string before = Pendant.Module().Text;
				int row = Pendant.Row(Home);
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdCutBtn");
				// After the cut, the WHILE header moves up into Home's row.
				Assert.Equal("WHILE nCount < 3 DO", Pendant.Line(row));
				Ui.Pick(pendant.Form, "PrgEdCmdUndoBtn");
				Assert.Equal(before, Pendant.Module().Text);
				Ui.TapRow(text, row);
				// After the undo Home is back on row, and pasting there puts the cut copy below
				// it, at row + 1.
				Ui.Pick(pendant.Form, "PrgEdCmdPasteBtn");
				string pasted = Pendant.Module().Text;
				Assert.Equal(Home, Pendant.Line(row + 1));
				Ui.Pick(pendant.Form, "PrgEdCmdUndoBtn");
				Assert.Equal(before, Pendant.Module().Text);
				// Redo reapplies the paste, so the text matches the copy taken right after
				// pasting.
				Ui.Pick(pendant.Form, "PrgEdCmdRedoBtn");
				Assert.Equal(pasted, Pendant.Module().Text);
			}
		}

		[Fact]
		public void CopyThenPasteAddsASecondRow()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int row = Pendant.Row(Home);
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdCopyBtn");
				// The paste goes below the copied row, so Home is on row and row + 1 and WHILE
				// moves to row + 2.
				Ui.Pick(pendant.Form, "PrgEdCmdPasteBtn");
				Assert.Equal(Home, Pendant.Line(row + 1));
				Assert.Equal("WHILE nCount < 3 DO", Pendant.Line(row + 2));
			}
		}

		[Fact]
		public void DeleteWithYes()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int row = Pendant.Row(Home);
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdDeleteBtn");
				// The row is deleted only after Yes; the rows below then move up, and the row
				// above stays PROC main().
				Ui.Press(pendant.Form, "Yes");
				Assert.Equal("WHILE nCount < 3 DO", Pendant.Line(row));
				Assert.Equal("PROC main()", Pendant.Line(row - 1));
			}
		}

		[Fact]
		public void CommentThenUncommentKeepsATrailingComment()
		{
			using (var pendant = new Pendant())
			{
				int row = Pendant.Row("MoveL pHome, v500, fine, tGripper;");
				// Adds a trailing comment before the task opens; uncommenting must remove only the
				// leading ! and keep this comment.
				Pendant.Module().SetText(new TextPos(row, 1, row, -1), "\t\t\tMoveL pHome, v500, fine, tGripper; ! far: slow!", ReplaceMode.Revert);
				string before = Pendant.Module().Text;
				RapidTextBox text = Open(pendant);
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdComRowBtn");
				Assert.StartsWith("!", Pendant.Line(row));
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdComRowBtn");
				// The second pick on the same row uncomments it, giving back the text exactly as
				// it was before the first pick.
				Assert.Equal(before, Pendant.Module().Text);
			}
		}

		[Fact]
		public void ChangeMoveTypeMoveLToMoveJ()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int row = Pendant.Row("MoveL pHome, v500, fine, tGripper;");
				Ui.TapRow(text, row);
				// Turns the MoveL into a MoveJ and keeps every argument.
				Ui.Pick(pendant.Form, "PrgEdCmdCtLinBtn");
				Assert.Equal("MoveJ pHome, v500, fine, tGripper;", Pendant.Line(row));
			}
		}

		[Fact]
		public void RedoAfterUndoOfACutCutsAgain()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				Ui.TapRow(text, Pendant.Row(Home));
				Ui.Pick(pendant.Form, "PrgEdCmdCutBtn");
				// The module right after the cut; redo after undo must give back exactly this
				// text.
				string cut = Pendant.Module().Text;
				Ui.Pick(pendant.Form, "PrgEdCmdUndoBtn");
				Ui.Pick(pendant.Form, "PrgEdCmdRedoBtn");
				Assert.Equal(cut, Pendant.Module().Text);
			}
		}

		[Fact]
		public void CommentAnIfBlockThenUncommentItsRows()
		{
			using (var pendant = new Pendant())
			{
				string before = Pendant.Module().Text;
				// Only the IF row is tapped, yet every row from IF through ENDIF is expected to be
				// commented.
				int row = Pendant.Row("IF Distance(pPick, pPlace) > 100 THEN"), end = Pendant.Row("ENDIF");
				RapidTextBox text = Open(pendant);
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdComRowBtn");
				string[] rows = before.Split('\n');
				for (int r = row; r <= end; r++)
					rows[r - 1] = System.Text.RegularExpressions.Regex.Replace(rows[r - 1], @"^(\s*)", "$1!");
				Assert.Equal(string.Join("\n", rows), Pendant.Module().Text);
				// Uncommenting is done one row at a time over the same rows.
				for (int r = row; r <= end; r++)
				{
					Ui.TapRow(text, r); // a range selection has no selected object: Uncomment is offered per comment row
					Ui.Pick(pendant.Form, "PrgEdCmdComRowBtn");
					if (r == row)
						Ui.Press(pendant.Form, "Yes"); // the IF row alone breaks the structure: asked once
				}
				Assert.Equal(before, Pendant.Module().Text);
			}
		}

		/// <summary>Selects the range of rows from..to of the editor, as a user does: a tap, Select range, a tap.</summary>
		static void SelectRange(Pendant pendant, RapidTextBox text, int from, int to)
		{
			// The first tap sets the start, and the tap after Select range sets the end.
			Ui.TapRow(text, from);
			Ui.Pick(pendant.Form, "PrgEdCmdSelRangeBtn");
			Ui.TapRow(text, to);
		}

		[Fact]
		public void CutARangeOverAWhileThenPasteItBelowAnotherRow()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				var rows = new System.Collections.Generic.List<string>(Pendant.Module().Text.Split('\n'));
				int row = Pendant.Row(Home), end = Pendant.Row("ENDWHILE");
				SelectRange(pendant, text, row, end - 1); // a tap in the WHILE takes in the whole WHILE
				Ui.Pick(pendant.Form, "PrgEdCmdCutBtn");
				// The expected cut runs from Home's row through ENDWHILE, one row past the
				// selection's end. For example, row 11 and end 15 give indices 10 to 14, which is
				// five rows.
				var range = rows.GetRange(row - 1, end - row + 1);
				rows.RemoveRange(row - 1, range.Count);
				Assert.Equal(string.Join("\n", rows), Pendant.Module().Text);
				// Looked up after the cut, so it is the row number in the shortened module.
				int place = Pendant.Row("MoveL pPlace");
				Ui.TapRow(text, place);
				Ui.Pick(pendant.Form, "PrgEdCmdPasteBtn");
				// Inserting at index place puts the block right after the tapped row, whose index
				// is place - 1.
				rows.InsertRange(place, range);
				Assert.Equal(string.Join("\n", rows), Pendant.Module().Text);
			}
		}

		[Fact]
		public void CommentARangeCommentsEachOfItsRows()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				string[] rows = Pendant.Module().Text.Split('\n');
				int row = Pendant.Row(Home), end = Pendant.Row("ENDWHILE");
				SelectRange(pendant, text, row, end - 1); // a tap in the WHILE takes in the whole WHILE
				Ui.Pick(pendant.Form, "PrgEdCmdComRowBtn");
				// The expected text comments every row through ENDWHILE, one row past the
				// selection's end.
				for (int r = row; r <= end; r++)
					rows[r - 1] = System.Text.RegularExpressions.Regex.Replace(rows[r - 1], @"^(\s*)", "$1!");
				Assert.Equal(string.Join("\n", rows), Pendant.Module().Text);
			}
		}

		[Fact]
		public void CopyARangeOfTwoRowsThenPasteBelowRepeatsThem()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				string before = Pendant.Module().Text;
				int row = Pendant.Row("MoveL pPick");
				Ui.TapRow(text, row);
				Ui.Pick(pendant.Form, "PrgEdCmdSelRangeBtn");
				Ui.TapRow(text, row + 1); // the range ends there, and the selection goes back to single
				Ui.Pick(pendant.Form, "PrgEdCmdCopyBtn");
				Ui.TapRow(text, row + 1);
				Ui.Pick(pendant.Form, "PrgEdCmdPasteBtn");
				var rows = new System.Collections.Generic.List<string>(before.Split('\n'));
				// Expects the two copied rows, indices row - 1 and row, repeated after index row,
				// which is below the second tapped row.
				rows.InsertRange(row + 1, rows.GetRange(row - 1, 2));
				Assert.Equal(string.Join("\n", rows), Pendant.Module().Text);
			}
		}
	}
}
