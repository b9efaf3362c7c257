/*
 * Checks the search-and-replace dialog on its own over a blank pendant-size form: find mode hides
 * three panel controls, the replace button shows them all and switches the action, and the ABC
 * pads fill the fields, a cancelled pad leaving the find text unchanged.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.Controls;
using Xunit;

namespace Tests
{
	public class SearchReplaceTests
	{
		[Fact]
		public void MenuSwitchesToReplaceAndAbcButtonsFillTheFields()
		{
			using (Form form = Ui.NewForm())
			{
				var dialog = new TpsCtrlRapidSearchReplace();
				dialog.ShowMe(form);
				Assert.Equal(3, dialog.MainPanel.Controls.Count - Ui.Shown(dialog.MainPanel).Count());

				Ui.Press(form, "FIND_REPLACEBTN");
				Assert.NotNull(Ui.Find<Button>(form, b => b.Text == "FIND_FINDBTN"));
				Assert.Equal(dialog.MainPanel.Controls.Count, Ui.Shown(dialog.MainPanel).Count());
				Assert.Equal("FIND_REPLACEOKBTN", dialog.ActionItem.Text);

				Ui.Press(form, "FDLGABC");
				Ui.Type(form, "MoveL");
				// The replace field's ABC button is found by its position, Top 160.
				Ui.Find<Button>(dialog.MainPanel, b => b.Top == 160).PerformClick();
				Ui.Type(form, "MoveJ");
				Assert.Equal("MoveL", dialog.FindText);
				Assert.Equal("MoveJ", dialog.ReplaceText);

				Ui.Press(form, "FDLGABC");
				Ui.Type(form, "Set", false);
				Assert.Equal("MoveL", dialog.FindText);
			}
		}
	}
}
