using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using RapidTextBox = DRAVEVIO.Robotics.Tps.RapidTextBox.RapidTextBox;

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
			Settle();
		}

		/// <summary>
		/// Presses the front-most shown button with this name (picklist buttons cut their labels short to fit), first
		/// pressing menu when none is shown.
		/// </summary>
		public static void Pick(Control root, string name, string menu = null)
		{
			if (menu != null && Find<Button>(root, b => b.Name == name) == null)
				Press(root, menu);
			Button button = Find<Button>(root, b => b.Name == name);
			Assert.True(button != null && button.Enabled, name + " is not shown enabled");
			button.PerformClick();
			Settle();
		}

		/// <summary>Taps a row of a list.</summary>
		public static void Tap(ListView list, int row)
		{
			list.Items[row].Selected = true;
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
			Settle();
		}

		/// <summary>
		/// Taps the text box on a source row at the first letter of word (default: of the row's first word), as a finger
		/// does, the row scrolled into view first; the view then paints.
		/// </summary>
		public static void TapRow(RapidTextBox text, int row, string word = null)
		{
			const BindingFlags np = BindingFlags.NonPublic | BindingFlags.Instance;
			Func<string, object> f = n => typeof(RapidTextBox).GetField(n, np).GetValue(text);
			if (!text.IsLineVisible(row))
				text.GoTo(row, -1);
			Settle();
			string held = text.GetTextRange(row, 0, row, -1, true);
			var map = new List<int>();
			typeof(RapidTextBox).GetMethod("Shown", np).Invoke(text, new object[] { held, map });
			int d = map.IndexOf(word != null ? held.IndexOf(word) : held.Length - held.TrimStart().Length);
			int rowH = (int)f("_rowH"), v = ((List<int>)f("_src")).IndexOf(row) - (int)f("_top");
			var e = new MouseEventArgs(MouseButtons.Left, 1, (int)f("_left") + (int)((d + 0.5f) * (float)f("_cw")), v * rowH + rowH / 2, 0);
			typeof(Control).GetMethod("OnMouseDown", np).Invoke(text, new object[] { e });
			Settle();
		}

		/// <summary>
		/// Lets the view's work run (its events, and what it hands to the thread pool on a program or pointer change, which
		/// reaches the editor from there) until the pool is idle and done, when given, holds (at most about 3 s); whether it holds.
		/// </summary>
		public static bool Settle(Func<bool> done = null)
		{
			int max, io, free;
			ThreadPool.GetMaxThreads(out max, out io);
			for (int quiet = 0, i = 0; (quiet < 3 || done != null && !done()) && i < 600; i++)
			{
				Application.DoEvents();
				Thread.Sleep(5);
				ThreadPool.GetAvailableThreads(out free, out io);
				quiet = free == max ? quiet + 1 : 0;
			}
			return done == null || done();
		}

		/// <summary>Types into the front-most text pad and presses its OK or Cancel.</summary>
		public static void Type(Control root, string text, bool ok = true)
		{
			Find<TextBox>(root).Text = text;
			Press(root, ok ? "OK" : "CANCEL");
		}
	}
}
