using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using Xunit;
using Module = DRAVEVIO.Robotics.Dcl.Rapid.Module;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class EditTests
	{
		private static Module Main()
		{
			return new Module(ModuleInfo.CreateFromUrl("/ctrl/RAPID/T_ROB1/MainModule"));
		}

		/// <summary>Opens T_ROB1 and the Edit picklist.</summary>
		private static RapidTextBox Open(Pendant pendant)
		{
			Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
			Ui.Press(pendant.Form, "VIEWRCO_TXT_CMDEDIT");
			return Ui.Find<RapidTextBox>(pendant.Form);
		}

		/// <summary>
		/// Taps the text box on source row at a source column (default: the row's first word), as a finger does. No paint
		/// follows before the next press: a picklist button cuts a label too wide for it when painted, and the stand-in's
		/// labels are long resource keys (the comment button could no longer tell "comment" from "uncomment").
		/// </summary>
		private static void TapRow(RapidTextBox text, int row, int column = -1)
		{
			const BindingFlags np = BindingFlags.NonPublic | BindingFlags.Instance;
			Func<string, object> f = n => typeof(RapidTextBox).GetField(n, np).GetValue(text);
			if (!text.IsLineVisible(row))
				text.GoTo(row, -1);
			string held = text.GetTextRange(row, 0, row, -1, true);
			var map = new List<int>();
			typeof(RapidTextBox).GetMethod("Shown", np).Invoke(text, new object[] { held, map });
			int d = map.IndexOf(column >= 0 ? column : held.Length - held.TrimStart().Length);
			int rowH = (int)f("_rowH"), v = ((List<int>)f("_src")).IndexOf(row) - (int)f("_top");
			var e = new MouseEventArgs(MouseButtons.Left, 1, (int)f("_left") + (int)((d + 0.5f) * (float)f("_cw")), v * rowH + rowH / 2, 0);
			typeof(Control).GetMethod("OnMouseDown", np).Invoke(text, new object[] { e });
		}

		/// <summary>Presses an Edit picklist button (its label is cut short to fit, so it is found by its name).</summary>
		private static void Pick(Pendant pendant, string name)
		{
			Button button = Ui.Find<Button>(pendant.Form, b => b.Name == "PrgEdCmd" + name + "Btn");
			Assert.True(button != null && button.Enabled, name + " is not shown enabled");
			button.PerformClick();
			Application.DoEvents();
		}

		/// <summary>The first source row whose text, trimmed, is row.</summary>
		private static int Find(Module m, string row)
		{
			string[] rows = m.Text.Split('\n');
			for (int i = 0; i < rows.Length; i++)
				if (rows[i].Trim() == row)
					return i + 1;
			return -1;
		}

		private const string Home = "MoveJ pHome, v1000, z50, tGripper;";

		[Fact]
		public void CutUndoPasteUndoRedo()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				string before = Main().Text;
				int row = Find(Main(), Home);
				TapRow(text, row);
				Pick(pendant, "Cut");
				Assert.Equal("WHILE nCount < 3 DO", Main().GetText(row, row).Trim());
				Pick(pendant, "Undo");
				Assert.Equal(before, Main().Text);
				TapRow(text, row);
				Pick(pendant, "Paste");
				string pasted = Main().Text;
				Assert.Equal(Home, Main().GetText(row + 1, row + 1).Trim());
				Pick(pendant, "Undo");
				Assert.Equal(before, Main().Text);
				Pick(pendant, "Redo");
				Assert.Equal(pasted, Main().Text);
			}
		}

		[Fact]
		public void CopyThenPasteAddsASecondRow()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int row = Find(Main(), Home);
				TapRow(text, row);
				Pick(pendant, "Copy");
				Pick(pendant, "Paste");
				Assert.Equal(Home, Main().GetText(row + 1, row + 1).Trim());
				Assert.Equal("WHILE nCount < 3 DO", Main().GetText(row + 2, row + 2).Trim());
			}
		}

		[Fact]
		public void DeleteWithYes()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int row = Find(Main(), Home);
				TapRow(text, row);
				Pick(pendant, "Delete");
				Ui.Press(pendant.Form, "Yes");
				Assert.Equal("WHILE nCount < 3 DO", Main().GetText(row, row).Trim());
				Assert.Equal("PROC main()", Main().GetText(row - 1, row - 1).Trim());
			}
		}

		[Fact]
		public void CommentThenUncommentKeepsATrailingComment()
		{
			using (var pendant = new Pendant())
			{
				int row = Find(Main(), "MoveL pHome, v500, fine, tGripper;");
				Main().SetText(new TextPos(row, 1, row, -1), "\t\t\tMoveL pHome, v500, fine, tGripper; ! far: slow!", ReplaceMode.Revert);
				string before = Main().Text;
				RapidTextBox text = Open(pendant);
				TapRow(text, row);
				Pick(pendant, "ComRow");
				Assert.StartsWith("!", Main().GetText(row, row).Trim());
				TapRow(text, row);
				Pick(pendant, "ComRow");
				Assert.Equal(before, Main().Text);
			}
		}

		[Fact]
		public void ChangeMoveTypeMoveLToMoveJ()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				int row = Find(Main(), "MoveL pHome, v500, fine, tGripper;");
				TapRow(text, row);
				Pick(pendant, "CtLin");
				Assert.Equal("MoveJ pHome, v500, fine, tGripper;", Main().GetText(row, row).Trim());
			}
		}

		[Fact]
		public void RedoAfterUndoOfACutCutsAgain()
		{
			using (var pendant = new Pendant())
			{
				RapidTextBox text = Open(pendant);
				TapRow(text, Find(Main(), Home));
				Pick(pendant, "Cut");
				string cut = Main().Text;
				Pick(pendant, "Undo");
				Pick(pendant, "Redo");
				Assert.Equal(cut, Main().Text);
			}
		}

		[Fact]
		public void CommentAnIfBlockThenUncommentItsRows()
		{
			using (var pendant = new Pendant())
			{
				string before = Main().Text;
				int row = Find(Main(), "IF Distance(pPick, pPlace) > 100 THEN"), end = Find(Main(), "ENDIF");
				RapidTextBox text = Open(pendant);
				TapRow(text, row);
				Pick(pendant, "ComRow");
				string[] rows = before.Split('\n');
				for (int r = row; r <= end; r++)
					rows[r - 1] = System.Text.RegularExpressions.Regex.Replace(rows[r - 1], @"^(\s*)", "$1!");
				Assert.Equal(string.Join("\n", rows), Main().Text);
				for (int r = row; r <= end; r++)
				{
					TapRow(text, r); // a range selection has no selected object: Uncomment is offered per comment row
					Pick(pendant, "ComRow");
					if (r == row)
						Ui.Press(pendant.Form, "Yes"); // the IF row alone breaks the structure: asked once
				}
				Assert.Equal(before, Main().Text);
			}
		}
	}
}
