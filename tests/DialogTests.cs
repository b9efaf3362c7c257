/*
 * Exercises two editor dialogs, each on a fresh Pendant. The first is the value view of an array,
 * whose element list writes one chosen element back into the module's declaration and refreshes
 * the editor when closed. The second is the navigation bar's routine list, whose text filter keeps
 * only the routines that begin with the typed text. The module is changed with QueryMode.Force
 * before OpenTask, so the editor loads the edited text.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;
using Button = System.Windows.Forms.Button;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class DialogTests
	{
		[Fact]
		public void ViewValueOfAnArrayWritesTheChosenElement()
		{
			using (var pendant = new Pendant())
			{
				// An array of poses (each element an aggregate), declared and used in main before the task opens.
				var module = Pendant.Module();
				// Both rows are looked up before either edit. The use row is replaced first,
				// because appending after decl moves every later row down by one.
				int decl = Pendant.Row("VAR num nCount"), use = Pendant.Row("nCount := nCount + 1");
				module.SetText(new TextPos(use, 1, use, -1), "\t\t\tframes{1} := frames{2};", ReplaceMode.Replace, QueryMode.Force);
				// The leading \n with AppendAfter places the new declaration on its own row right
				// after nCount's.
				module.SetText(new TextPos(decl, 1, decl, -1), "\n\tVAR pose frames{3} := [[[0,0,0],[1,0,0,0]],[[1,2,3],[1,0,0,0]],[[4,5,6],[1,0,0,0]]];", ReplaceMode.AppendAfter, QueryMode.Force);
				RapidTextBox text = pendant.OpenTask();
				Ui.TapRow(text, Pendant.Row("frames{1} :="), "frames");
				Ui.Pick(pendant.Form, "PrgEdCmdViewValueBtn", "CMDDEBUG");
				ListView elements = Ui.Find<ListView>(pendant.Form);
				// One row per element, named with its index in braces.
				Assert.Equal(new[] { "frames{1}", "frames{2}", "frames{3}" }, elements.Items.Cast<ListViewItem>().Select(i => i.Text));
				// Index 1 is frames{2}, the second element, whose value appears in a text box.
				Ui.Tap(elements, 1);
				Assert.NotNull(Ui.Find<TextBox>(pendant.Form, t => t.Text == "[[1,2,3],[1,0,0,0]]"));
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "[[7,8,9],[0,1,0,0]]");
				Ui.Press(pendant.Form, "OK");
				// Only the second element of the initializer changes; the first and third keep
				// their values.
				Assert.Contains("VAR pose frames{3} := [[[0,0,0],[1,0,0,0]],[[7,8,9],[0,1,0,0]],[[4,5,6],[1,0,0,0]]];", Pendant.Module().Text);
				Assert.Equal("[[7,8,9],[0,1,0,0]]", elements.Items[1].SubItems[1].Text);
				// Closing the list shows the new value in the editor.
				Ui.Press(pendant.Form, "OK");
				Assert.DoesNotContain(Ui.Shown(pendant.Form), c => c is TpsCtrlRapidDataArrayElements);
				int row = Pendant.Row("VAR pose frames");
				Assert.Contains("[[7,8,9],[0,1,0,0]]", Ui.Find<RapidTextBox>(pendant.Form).GetTextRange(row, 0, row, -1, true));
			}
		}

		[Fact]
		public void TheRoutineListFilteredByATextShowsOnlyTheRoutinesItBegins()
		{
			using (var pendant = new Pendant())
			{
				pendant.OpenTask();
				Ui.Press(pendant.Form, "NAVROUT");
				ListView list = Ui.Find<ListView>(pendant.Form);
				// Four routines are listed before filtering. After typing pick only PickPlace()
				// remains, so the filter ignores case.
				Assert.Equal(4, list.Items.Count);
				// The filter command is the bar's button with only an image.
				Ui.Find<Button>(pendant.Form, b => b.Text == "" && b.Image != null).PerformClick();
				// Lets the form process the click before the pad button is pressed.
				Application.DoEvents();
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "pick");
				Assert.Equal(new[] { "PickPlace()" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
			}
		}
	}
}
