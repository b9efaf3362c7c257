using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Tests
{
	/// <summary>Acts on the screen as a user does: finds what is shown, front-most first, and presses it.</summary>
	internal static partial class Ui
	{
		/// <summary>A shown window the pendant's size, to put a dialog over.</summary>
		public static Form NewForm()
		{
			var form = new Form { ClientSize = new Size(640, 390) };
			form.Show();
			return form;
		}

		/// <summary>The shown controls under root, depth first, front-most first.</summary>
		public static IEnumerable<Control> Shown(Control root)
		{
			foreach (Control c in root.Controls)
			{
				if (!c.Visible)
					continue;
				foreach (Control inner in Shown(c))
					yield return inner;
				yield return c;
			}
		}

		public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
		{
			return Shown(root).OfType<T>().FirstOrDefault(c => match == null || match(c));
		}

		/// <summary>Presses the front-most shown button with this text.</summary>
		public static void Press(Control root, string text)
		{
			Button button = Find<Button>(root, b => b.Text == text);
			if (button == null)
				throw new InvalidOperationException("no button " + text + " is shown");
			button.PerformClick();
			Application.DoEvents();
		}

		/// <summary>Taps a row of a list.</summary>
		public static void Tap(ListView list, int row)
		{
			list.Items[row].Selected = true;
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
			Application.DoEvents();
		}

		/// <summary>Types into the front-most text pad and presses its OK or Cancel.</summary>
		public static void Type(Control root, string text, bool ok = true)
		{
			Find<TextBox>(root).Text = text;
			Press(root, ok ? "COMMON_TXT_OK" : "COMMON_TXT_CANCEL");
		}
	}
}
