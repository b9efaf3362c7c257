// Stands in for the pendant's RAPID text control: shows a window of a module's rows with selection, PP/MP and error marks, scrolls, reports taps.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.RapidTextBox
{
	/// <summary>
	/// Holds a window of source rows (1-based row numbers, given with the text) and shows NoOfEditorRows of them from
	/// TopMostRow; asks for text (TextRequested) when the rows to show leave the window. Columns are 0-based.
	/// </summary>
	public class RapidTextBox : Control
	{
		public enum WaterMarksFlags { NO_WATERMARKS, LARGEVIEW_WTRMRKS_NOT_RUNNING, AllowAllWaterMarks }

		private readonly IRapidTextBoxSettings _s;
		private readonly Font _font;
		private readonly int _rowH, _left;
		private readonly float _cw;
		private readonly List<int> _src = new List<int>();
		private readonly List<string> _text = new List<string>();
		private readonly List<int> _errors = new List<int>();
		private int _top, _topRow, _pp = -1, _mp = -1, _dragY, _selR1 = -1, _selC1, _selR2, _selC2;
		private WaterMarksFlags _wm = WaterMarksFlags.AllowAllWaterMarks;

		public event TextRequestedHandler TextRequested;
		public event TextPositionClickedHandler TextPositionClicked;
		public event TextNavigationEventHandler TextNavigation;

		/// <summary>The font is monospace, two zoom steps above the settings' smallest size.</summary>
		public RapidTextBox(IRapidTextBoxSettings settings, Size size)
		{
			_s = settings;
			_font = new Font(FontFamily.GenericMonospace, settings.MinFontSize + 2 * settings.ZoomStep);
			_rowH = (int)Math.Ceiling(_font.GetHeight());
			_left = _rowH + 4;
			using (Bitmap b = new Bitmap(1, 1))
			using (Graphics g = Graphics.FromImage(b))
				_cw = g.MeasureString("MMMMMMMMMM", _font, PointF.Empty, StringFormat.GenericTypographic).Width / 10;
			MinScrollRow = 1;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			Size = size;
		}

		public int BufferSize { get { return _s.BufferSize; } }
		public int BufferStartRow { get { return _src.Count > 0 ? _src[0] : 0; } }
		public int TopMostRow { get { return _src.Count > 0 ? _src[_top] : _topRow; } }
		public int BottonMostRow { get { return _src.Count > 0 ? _src[Math.Min(_top + NoOfEditorRows, _src.Count) - 1] : _topRow; } }
		public int NoOfEditorRows { get { return Math.Max(1, ClientSize.Height / _rowH); } }
		/// <summary>The source's last row, as the last SetText gave it.</summary>
		public int TextSourceSize { get; private set; }
		public int MinScrollRow { get; set; }
		public int MaxScrollRow { get { return Math.Max(MinScrollRow, TextSourceSize - NoOfEditorRows + 1); } }
		public WaterMarksFlags WaterMarkFlag { get { return _wm; } set { _wm = value; Invalidate(); } }

		/// <summary>Replaces the window with the rows of text, the first being source row firstRow, and shows topRow at the top.</summary>
		public void SetText(string text, int firstRow, int topRow, int sourceSize, bool refresh, int languageRow)
		{
			_src.Clear();
			_text.Clear();
			_top = 0;
			TextSourceSize = sourceSize;
			_topRow = topRow;
			AppendText(text, firstRow);
		}

		/// <summary>Adds the rows of text, the first being source row firstRow; with HideText, rows matching the hidden pattern are left out.</summary>
		public void AppendText(string text, int firstRow)
		{
			bool hide = _s.HideText;
			string[] rows = (text.EndsWith("\n") ? text.Remove(text.Length - 1) : text).Split('\n'); // the module gives each row with its line end
			for (int i = 0; i < rows.Length; i++)
			{
				if (!hide || !Regex.IsMatch(rows[i], _s.HiddenTextPattern, RegexOptions.IgnoreCase))
				{
					_src.Add(firstRow + i);
					_text.Add(rows[i].TrimEnd('\r'));
				}
			}
			Place();
		}

		/// <summary>Shows source row at the top (within MinScrollRow..MaxScrollRow), raising TextRequested when the window lacks rows for it.</summary>
		public void GoTo(int row, int column)
		{
			int n = NoOfEditorRows, i = IndexOf(row = Math.Max(MinScrollRow, Math.Min(row, MaxScrollRow)));
			_topRow = row;
			if (TextRequested != null && _src.Count > 0 &&
				(row < _src[0] && _src[0] > MinScrollRow || i + n > _src.Count && _src[_src.Count - 1] < TextSourceSize))
				TextRequested(this, new TextRequestedEventArgs(row, n));
			Place();
		}

		/// <summary>Moves the view by steps shown rows (negative: up).</summary>
		public void ScrollDown(int steps)
		{
			if (_src.Count == 0)
				return;
			int t = _top + steps, last = _src.Count - 1;
			GoTo(t < 0 ? _src[0] + t : t > last ? _src[last] + t - last : _src[t], -1);
		}

		public bool IsLineVisible(int row)
		{
			return _src.Count > 0 && row >= TopMostRow && row <= BottonMostRow;
		}

		/// <summary>The leading white space of a source row held in the window ("" if it is not).</summary>
		public string GetLineIndent(int row)
		{
			int i = _src.IndexOf(row);
			return i < 0 ? string.Empty : _text[i].Substring(0, _text[i].Length - _text[i].TrimStart().Length);
		}

		/// <summary>The source text from (startRow, startColumn) to (endRow, endColumn), end included (negative: end of row), rows joined by "\n".</summary>
		public string GetTextRange(int startRow, int startColumn, int endRow, int endColumn, bool original)
		{
			StringBuilder sb = new StringBuilder();
			for (int r = startRow; r <= endRow; r++)
			{
				if (r > startRow)
					sb.Append('\n');
				int i = _src.IndexOf(r);
				if (i < 0)
					continue;
				string t = _text[i];
				int a = r == startRow ? Math.Min(Math.Max(startColumn, 0), t.Length) : 0;
				int b = r == endRow && endColumn >= 0 ? Math.Min(endColumn + 1, t.Length) : t.Length;
				sb.Append(t, a, Math.Max(0, b - a));
			}
			return sb.ToString();
		}

		/// <summary>Selects from (startRow, startColumn) to (endRow, endColumn), end included (negative: end of row).</summary>
		public void SelectTextRange(int startRow, int startColumn, int endRow, int endColumn)
		{
			_selR1 = startRow;
			_selC1 = startColumn;
			_selR2 = endRow;
			_selC2 = endColumn;
			Invalidate();
		}

		public void ClearSelection()
		{
			_selR1 = -1;
			Invalidate();
		}

		/// <summary>Repaints; a call from another thread (the view's pointer handlers run on the thread pool) is handed to the control's thread.</summary>
		public new void Invalidate()
		{
			if (IsHandleCreated && InvokeRequired)
				BeginInvoke(new MethodInvoker(base.Invalidate));
			else
				base.Invalidate();
		}

		/// <summary>The source row marked as the program pointer's, -1 when hidden.</summary>
		public int ProgramPointerRow { get { return _pp; } }

		/// <summary>Marks the program pointer's source row (-1 hides it).</summary>
		public void SetProgramPointer(int row)
		{
			_pp = row;
			Invalidate();
		}

		/// <summary>Marks the motion pointer's source row (-1 hides it).</summary>
		public void SetMotionPointer(int row)
		{
			_mp = row;
			Invalidate();
		}

		public void ClearProgramCounters()
		{
			_pp = _mp = -1;
			Invalidate();
		}

		public void SetSyntaxError(int row)
		{
			_errors.Add(row);
			Invalidate();
		}

		public void ClearSyntaxErrors()
		{
			_errors.Clear();
			Invalidate();
		}

		private int IndexOf(int row)
		{
			int i = 0;
			while (i < _src.Count && _src[i] < row)
				i++;
			return i;
		}

		/// <summary>Puts the first held row at or after _topRow at the top, keeping the view full; reports a move.</summary>
		private void Place()
		{
			int old = TopMostRow;
			_top = Math.Max(0, Math.Min(IndexOf(_topRow), _src.Count - NoOfEditorRows));
			if (TopMostRow != old && TextNavigation != null)
				TextNavigation(this, new TextNavigationEventArgs(TopMostRow - 1, 0));
			Invalidate();
		}

		/// <summary>The row as shown (replace patterns applied, tabs expanded); map gets each shown character's source column.</summary>
		private string Shown(string row, List<int> map)
		{
			for (int c = 0; c < row.Length; c++)
				map.Add(c);
			foreach (ReplaceInfo ri in _s.ReplaceInfo)
				row = Replace(row, map, ri.Pattern, ri.Replacement);
			return Replace(row, map, "\t", new string(' ', _s.TabStops));
		}

		private static string Replace(string s, List<int> map, string pattern, string replacement)
		{
			StringBuilder sb = new StringBuilder();
			List<int> m2 = new List<int>();
			int at = 0;
			foreach (Match m in Regex.Matches(s, pattern))
			{
				if (m.Length == 0)
					continue;
				for (; at < m.Index; at++)
				{
					sb.Append(s[at]);
					m2.Add(map[at]);
				}
				sb.Append(replacement);
				for (int k = 0; k < replacement.Length; k++)
					m2.Add(map[m.Index]);
				at = m.Index + m.Length;
			}
			for (; at < s.Length; at++)
			{
				sb.Append(s[at]);
				m2.Add(map[at]);
			}
			map.Clear();
			map.AddRange(m2);
			return sb.ToString();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			StringFormat f = StringFormat.GenericTypographic;
			g.Clear(_s.Text.BackColor);
			using (SolidBrush b = new SolidBrush(_s.DebugPaneColor))
				g.FillRectangle(b, 0, 0, _left - 1, Height);
			g.DrawLine(Pens.Gray, _left - 1, 0, _left - 1, Height);
			for (int v = 0; v < NoOfEditorRows && _top + v < _src.Count; v++)
			{
				int row = _src[_top + v], y = v * _rowH, bang = 0;
				List<int> map = new List<int>();
				string t = Shown(_text[_top + v], map);
				bool[] kw = new bool[t.Length];
				foreach (Match k in _s.RegexKeyWord.Matches(t))
					for (int c = k.Index; c < k.Index + k.Length; c++)
						kw[c] = true;
				for (bool q = false; bang < t.Length && (t[bang] != '!' || q); bang++)
					q ^= t[bang] == '"';
				for (int c = 0; c < t.Length; c++)
				{
					bool sel = _selR1 >= 0 && row >= _selR1 && row <= _selR2 && (row > _selR1 || map[c] >= _selC1) && (row < _selR2 || _selC2 < 0 || map[c] <= _selC2);
					float x = _left + c * _cw;
					if (sel)
						using (SolidBrush b = new SolidBrush(_s.SelectedText.BackColor))
							g.FillRectangle(b, x, y, _cw + 1, _rowH);
					using (SolidBrush b = new SolidBrush(sel ? _s.SelectedText.ForeColor : c >= bang ? _s.CommentColor : kw[c] ? _s.KeyWordColor : _s.Text.ForeColor))
						g.DrawString(t.Substring(c, 1), _font, b, x, y, f);
				}
				if (row == _pp)
					g.FillPolygon(Brushes.OrangeRed, new[] { new Point(3, y + 2), new Point(3, y + _rowH - 2), new Point(_rowH - 1, y + _rowH / 2) });
				if (row == _mp)
					g.DrawEllipse(Pens.DarkBlue, 2, y + 2, _rowH - 4, _rowH - 4);
				if (_errors.Contains(row))
					using (Pen p = new Pen(_s.SyntaxErrorColor, 2))
						g.DrawLine(p, _left, y + _rowH - 1, Width, y + _rowH - 1);
			}
			if (_wm != WaterMarksFlags.NO_WATERMARKS)
			{
				int w = 2 * _rowH, r = Width - w;
				using (SolidBrush b = new SolidBrush(Color.FromArgb(70, Color.Gray)))
				{
					g.FillPolygon(b, new[] { new Point(r + w / 2, 4), new Point(r + 4, w - 4), new Point(Width - 4, w - 4) });
					g.FillPolygon(b, new[] { new Point(r + w / 2, Height - 4), new Point(r + 4, Height - w + 4), new Point(Width - 4, Height - w + 4) });
				}
			}
		}

		/// <summary>A tap on a water mark pages up or down; on a row it raises TextPositionClicked (null args below the rows).</summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			int w = 2 * _rowH, v = e.Y / _rowH, i = _top + v;
			_dragY = e.Y;
			if (_wm != WaterMarksFlags.NO_WATERMARKS && e.X >= Width - w && (e.Y < w || e.Y >= Height - w))
				ScrollDown(e.Y < w ? -NoOfEditorRows : NoOfEditorRows);
			else if (TextPositionClicked != null && (v >= NoOfEditorRows || i >= _src.Count))
				TextPositionClicked(this, null);
			else if (TextPositionClicked != null)
			{
				List<int> map = new List<int>();
				Shown(_text[i], map);
				int d = Math.Max(0, (int)((e.X - _left) / _cw));
				TextPositionClicked(this, new TextPositionClickedEventArgs(_src[i], new ColumnInfo { OrginalIndex = d < map.Count ? map[d] : _text[i].Length + d - map.Count }));
			}
		}

		/// <summary>Dragging scrolls by whole rows.</summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			int steps = (_dragY - e.Y) / _rowH;
			if (e.Button == MouseButtons.Left && steps != 0)
			{
				_dragY -= steps * _rowH;
				ScrollDown(steps);
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			Place();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_font.Dispose();
			base.Dispose(disposing);
		}
	}
}
