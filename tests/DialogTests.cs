using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Dcl.Rapid;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;
using Button = System.Windows.Forms.Button;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;
using Module = DRAVEVIO.Robotics.Dcl.Rapid.Module;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

namespace Tests
{
	public class DialogTests
	{
		const string Main = "/ctrl/RAPID/T_ROB1/MainModule";
		const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

		static string Text() { return new Module(ModuleInfo.CreateFromUrl(Main)).Text; }

		static int Row(string what) { return Array.FindIndex(Text().Split('\n'), r => r.Contains(what)) + 1; }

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

		[Fact]
		public void ViewValueOfAnArrayWritesTheChosenElement()
		{
			using (var pendant = new Pendant())
			{
				// An array of poses (each element an aggregate), declared and used in main before the task opens.
				var module = new Module(ModuleInfo.CreateFromUrl(Main));
				int decl = Row("VAR num nCount"), use = Row("nCount := nCount + 1");
				module.SetText(new TextPos(module.Info, use, 1, use, -1), "\t\t\tframes{1} := frames{2};", ReplaceMode.Replace, QueryMode.Force);
				module.SetText(new TextPos(module.Info, decl, 1, decl, -1), "\n\tVAR pose frames{3} := [[[0,0,0],[1,0,0,0]],[[1,2,3],[1,0,0,0]],[[4,5,6],[1,0,0,0]]];", ReplaceMode.AppendAfter, QueryMode.Force);
				Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
				Tap(pendant, Row("frames{1} :="), "frames");
				Ui.Press(pendant.Form, "VIEWRCO_TXT_CMDDEBUG");
				Ui.Find<Button>(pendant.Form, b => b.Name == "PrgEdCmdViewValueBtn").PerformClick();
				Application.DoEvents();
				ListView elements = Ui.Find<ListView>(pendant.Form);
				Assert.Equal(new[] { "frames{1}", "frames{2}", "frames{3}" }, elements.Items.Cast<ListViewItem>().Select(i => i.Text));
				Ui.Tap(elements, 1);
				Assert.NotNull(Ui.Find<TextBox>(pendant.Form, t => t.Text == "[[1,2,3],[1,0,0,0]]"));
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "[[7,8,9],[0,1,0,0]]");
				Ui.Press(pendant.Form, "COMMON_TXT_OK");
				Assert.Contains("VAR pose frames{3} := [[[0,0,0],[1,0,0,0]],[[7,8,9],[0,1,0,0]],[[4,5,6],[1,0,0,0]]];", Text());
				Assert.Equal("[[7,8,9],[0,1,0,0]]", elements.Items[1].SubItems[1].Text);
				// Closing the list shows the new value in the editor.
				Ui.Press(pendant.Form, "COMMON_TXT_OK");
				Assert.DoesNotContain(Ui.Shown(pendant.Form), c => c is TpsCtrlRapidDataArrayElements);
				int row = Row("VAR pose frames");
				Assert.Contains("[[7,8,9],[0,1,0,0]]", Ui.Find<RapidTextBox>(pendant.Form).GetTextRange(row, 0, row, -1, true));
			}
		}

		[Fact]
		public void TheRoutineListFilteredByATextShowsOnlyTheRoutinesItBegins()
		{
			using (var pendant = new Pendant())
			{
				Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
				Ui.Press(pendant.Form, "VIEWRCO_TXT_NAVROUT");
				ListView list = Ui.Find<ListView>(pendant.Form);
				Assert.Equal(4, list.Items.Count);
				// The filter command is the bar's button with only an image.
				Ui.Find<Button>(pendant.Form, b => b.Text == "" && b.Image != null).PerformClick();
				Application.DoEvents();
				Ui.Press(pendant.Form, "ABC...");
				Ui.Type(pendant.Form, "pick");
				Assert.Equal(new[] { "PickPlace()" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
			}
		}
	}
}
