// Stands in for the RAPID text control's events: text wanted, a tap, a move of the view.
using System;

namespace DRAVEVIO.Robotics.Tps.RapidTextBox
{
	public delegate void TextRequestedHandler(object sender, TextRequestedEventArgs e);
	public delegate void TextPositionClickedHandler(object sender, TextPositionClickedEventArgs e);
	public delegate void TextNavigationEventHandler(object sender, TextNavigationEventArgs e);

	/// <summary>The view wants source row TopMostRow (1-based) at its top and has NoOfEditorRows rows.</summary>
	public class TextRequestedEventArgs : EventArgs
	{
		public TextRequestedEventArgs(int topMostRow, int noOfEditorRows)
		{
			TopMostRow = topMostRow;
			NoOfEditorRows = noOfEditorRows;
		}

		public int TopMostRow { get; }
		public int NoOfEditorRows { get; }
	}

	/// <summary>A tap on source row OriginalRow (1-based).</summary>
	public class TextPositionClickedEventArgs : EventArgs
	{
		public TextPositionClickedEventArgs(int originalRow, ColumnInfo columnInfo)
		{
			OriginalRow = originalRow;
			ColumnInfo = columnInfo;
		}

		public int OriginalRow { get; }
		public ColumnInfo ColumnInfo { get; }
	}

	/// <summary>The tapped column: OrginalIndex is its 0-based index in the source row (the shown text may differ by the replace patterns and tabs).</summary>
	public struct ColumnInfo
	{
		public int OrginalIndex;
	}

	/// <summary>The view's origin moved: 0-based row and column of its top left character.</summary>
	public class TextNavigationEventArgs : EventArgs
	{
		public TextNavigationEventArgs(int row, int column)
		{
			Row = row;
			Column = column;
		}

		public int Row { get; }
		public int Column { get; }
	}
}
