// Stand-in for the pendant's resource manager: the language tables are not part of this program, so a text is its
// key's own words after its group prefix: everything up to and including the first _TXT_, _CMDITEMTEXT_ or _DEBUG_
// is dropped (with none of these, the key's first word), then a leading PICKLCMD or PICKL
// (VIEWRCO_TXT_PICKLCMDCUT is CUT, COMMON_TXT_OK is OK, VIEWRCO_CMDITEMTEXT_FILE is FILE).
using System.Drawing;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.Tps.Resources
{
	/// <summary>Texts and images by key.</summary>
	public class TpsResourceManager : System.Resources.ResourceManager
	{
		/// <summary>The text of a key: its own words after its group prefix.</summary>
		public override string GetString(string key) { return Manager.GetString(key); }

		/// <summary>The image of a key: a blank 16x16 image.</summary>
		public Image GetImage(string key) { return Manager.GetImage(key); }
	}

	/// <summary>The shared resource manager, reached as Tps.Resources.Manager.</summary>
	public static class Manager
	{
		public static string GetString(string key)
		{
			return key == null ? null : Regex.Replace(key, "^(?:.*?(?:_TXT_|_CMDITEMTEXT_|_DEBUG_)|[^_]+_)?(?:PICKLCMD|PICKL)?", "");
		}
		public static Image GetImage(string key) { return new Bitmap(16, 16); }
	}

	/// <summary>The shared resource manager and the editor's icon, reached as Tps.Resources.Resources.</summary>
	public static class Resources
	{
		public static readonly TpsResourceManager Manager = new TpsResourceManager();
		public static readonly Image RapidIcon = Manager.GetImage("tpu-rapidEditor16.png");
	}

	/// <summary>Named by an alias of the editor; holds nothing.</summary>
	public static class Service
	{
	}
}
