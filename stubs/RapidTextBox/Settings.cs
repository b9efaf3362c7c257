// Stands in for the RAPID text control's settings types: the interface its settings implement, and their parts.
using System.Drawing;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Tps.RapidTextBox
{
	/// <summary>What the text box reads to show its rows (implemented by RapidTextBoxSettings).</summary>
	public interface IRapidTextBoxSettings
	{
		Regex RegExReplaceInfoAltPattern { get; }
		int BufferSize { get; set; }
		bool HideText { get; set; }
		bool LineNumbersVisible { get; set; }
		Regex RegexKeyWord { get; }
		Color CommentColor { get; set; }
		string KeyWordPattern { get; set; }
		string NoTextMessage { get; set; }
		Color KeyWordColor { get; set; }
		string HiddenTextPattern { get; set; }
		ReplaceInfo[] ReplaceInfo { get; set; }
		TextColorInfo Text { get; set; }
		TextColorInfo SelectedText { get; set; }
		Color DebugPaneColor { get; set; }
		Color SyntaxErrorColor { get; set; }
		int TabStops { get; set; }
		Image ZoomInImage { get; set; }
		Image ZoomOutImage { get; set; }
		Image ScrollDownImage { get; set; }
		Image ScrollUpImage { get; set; }
		Image ScrollLeftImage { get; set; }
		Image ScrollRightImage { get; set; }
		Image PageUpImage { get; set; }
		Image PageDownImage { get; set; }
		Image MotionPointerImage { get; set; }
		Image ProgramPointerImage { get; set; }
		int ZoomStep { get; set; }
		int MaxFontSize { get; set; }
		int MinFontSize { get; set; }
	}

	/// <summary>A pattern whose matches are shown as the replacement text.</summary>
	public class ReplaceInfo
	{
		public ReplaceInfo(string pattern, string replacement)
		{
			Pattern = pattern;
			Replacement = replacement;
		}

		public string Pattern { get; }
		public string Replacement { get; }
	}

	/// <summary>Fore and back colour of a kind of text.</summary>
	public struct TextColorInfo
	{
		public Color ForeColor;
		public Color BackColor;
	}
}
