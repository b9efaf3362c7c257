/*
 * Drives the Mirror dialog of the Edit menu and checks the module it writes. The cases are a copy
 * of PickPlace mirrored in the base frame with new _m targets, tool and work object, and a copy
 * mirrored in a work-object frame chosen on the advanced page. A third case mirrors the whole
 * module under a new name and leaves the old file in HOME. OpenMirror selects combo box entries by
 * their item text, and Block cuts one routine out of the module so asserts can look inside that
 * routine only.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ListView = DRAVEVIO.Robotics.Tps.Windows.Forms.ListView;

namespace Tests
{
	public class MirrorTests
	{
		/// <summary>Opens T_ROB1, Edit, Mirror, and chooses an entry of the dialog's module list, then of its routine list.</summary>
		private static void OpenMirror(Pendant pendant, string module, string routine)
		{
			pendant.OpenTask();
			Ui.Pick(pendant.Form, "PrgEdCmdMirrorBtn", "CMDEDIT");
			foreach (var pick in new[] { Tuple.Create("PrgEdMirModCbox", module), Tuple.Create("PrgEdMirRtnCbox", routine) })
			{
				ComboBox box = Ui.Find<ComboBox>(pendant.Form, c => c.Name == pick.Item1);
				// IndexOf gives -1 for a text that is not an item, which leaves the box with no
				// selection.
				box.SelectedIndex = box.Items.Cast<object>().Select(o => o.ToString()).ToList().IndexOf(pick.Item2);
				// Lets the form process the change before the next box is set.
				Application.DoEvents();
			}
		}

		/// <summary>The rows of text from the one starting with first to the next ENDPROC.</summary>
		private static string Block(string text, string first)
		{
			// Ordinal search. The result runs from first up to, but not including, the next
			// ENDPROC, so it holds the header and the body.
			int start = text.IndexOf(first, StringComparison.Ordinal);
			return text.Substring(start, text.IndexOf("ENDPROC", start, StringComparison.Ordinal) - start);
		}

		[Fact]
		public void MirrorRoutineAddsAMirroredCopyWithNewTargets()
		{
			using (var pendant = new Pendant())
			{
				string before = Pendant.Module().Text;
				OpenMirror(pendant, "MainModule", "PickPlace");
				Ui.Press(pendant.Form, "...");
				Ui.Type(pendant.Form, "PickPlace_mirror");
				Ui.Press(pendant.Form, "OK");
				Ui.Press(pendant.Form, "Yes"); // mirror PickPlace in the base frame?
				Ui.Press(pendant.Form, "Yes"); // its moves use wTable, not wobj0: go on?
				string text = Pendant.Module().Text;
				// The original PickPlace must stay unchanged, and so must the five rows after the
				// module header.
				Assert.Contains(Block(before, "\tPROC PickPlace()"), text);
				Assert.Contains(string.Join("\n", before.Split('\n').Skip(1).Take(5)), text);
				Assert.Contains("\tPROC PickPlace_mirror()\n", text);
				// In the base frame, both targets, the tool and the work object are replaced by
				// their _m copies.
				Assert.Contains("\t\tMoveL pPick_m, v200, fine, tGripper_m\\WObj:=wTable_m;\n\t\tMoveL pPlace_m, v200, fine, tGripper_m\\WObj:=wTable_m;\n\t", Block(text, "\tPROC PickPlace_mirror()"));
				Assert.Contains("\tCONST robtarget pPick_m:=[[100,-50,20],[0,0,1,0],[-1,-1,-1,0],[9E+09,9E+09,9E+09,9E+09,9E+09,9E+09]];", text);
				Assert.Contains("\tCONST robtarget pPlace_m:=[[300,50,20],[0,0,1,0],[0,-1,0,0],", text);
				Assert.Contains("\tPERS wobjdata wTable_m:=[FALSE,TRUE,\"\",[[800,200,400],", text);
				// The dialog is no longer on the form once the mirror is done.
				Assert.Null(Ui.Find<Control>(pendant.Form, c => c.Name == "PrgEdMir"));
			}
		}

		[Fact]
		public void MirrorRoutineInAWorkObjectFrameChosenOnTheAdvancedPage()
		{
			using (var pendant = new Pendant())
			{
				OpenMirror(pendant, "MainModule", "PickPlace");
				Ui.Press(pendant.Form, "MIR_ADVOPTIONS");
				Ui.Find<CheckBox>(pendant.Form).Checked = false; // not the base frame
				foreach (int top in new[] { 70, 120 }) // work object, then mirror frame: wTable
				{
					// The two buttons labelled ... differ only in Top; each opens a list, and its
					// first entry is taken.
					Ui.Find<Button>(pendant.Form, b => b.Text == "..." && b.Top == top).PerformClick();
					Application.DoEvents();
					Ui.Tap(Ui.Find<ListView>(pendant.Form), 0);
					Ui.Press(pendant.Form, "OK");
				}
				// Two OKs and a single Yes finish the dialog here, one confirmation fewer than in
				// the base-frame case.
				Ui.Press(pendant.Form, "OK");
				Ui.Press(pendant.Form, "OK");
				Ui.Press(pendant.Form, "Yes");
				string text = Pendant.Module().Text;
				// In the work-object frame the copy keeps tGripper and wTable, and the routine
				// gets the name PickPlace_m.
				Assert.Contains("\t\tMoveL pPick_m, v200, fine, tGripper\\WObj:=wTable;", Block(text, "\tPROC PickPlace_m()"));
				Assert.Contains("\tCONST robtarget pPick_m:=[[100,-50,20],[0,0,1,0],[0,0,0,0],", text);
			}
		}

		[Fact]
		public void MirrorModuleRenamesItAndKeepsABackupInHome()
		{
			// Assigned inside the using block; finally deletes the backup even when an assert
			// fails, and skips the delete when the path was never read.
			string backup = null;
			try
			{
				using (var pendant = new Pendant())
				{
					// The backup's path is built from the controller's HOME variable.
					new DRAVEVIO.Robotics.Dcl.Controller().GetEnvVariable("HOME", ref backup);
					backup = Path.Combine(backup, "MainModule.mod");
					string before = Pendant.Module().Text;
					// A routine chosen first, then the whole module again.
					OpenMirror(pendant, "MainModule", "PickPlace");
					Ui.Find<ComboBox>(pendant.Form, c => c.Name == "PrgEdMirRtnCbox").SelectedIndex = 0;
					Application.DoEvents();
					Ui.Press(pendant.Form, "OK"); // as MainModule_m
					Ui.Press(pendant.Form, "Yes");
					Ui.Press(pendant.Form, "Yes");
					Assert.Contains("\tCONST robtarget pPick := [[100,-50,20],[0,0,1,0],[-1,-1,-1,0],", Pendant.Module("MainModule_m").Text);
					// The backup holds the module text from before the mirror, plus a final
					// newline.
					Assert.Equal(before + "\n", File.ReadAllText(backup));
				}
			}
			finally
			{
				if (backup != null)
					File.Delete(backup);
			}
		}
	}
}
