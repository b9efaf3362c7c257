// Stand-in for the pendant's resource manager: the language tables are not part of this program, so a text is its key.
using System.Drawing;

namespace DRAVEVIO.Robotics.Tps.Resources
{
	/// <summary>Texts and images by key.</summary>
	public class TpsResourceManager : System.Resources.ResourceManager
	{
		/// <summary>The text of a key: the key itself.</summary>
		public override string GetString(string key) { return Manager.GetString(key); }

		/// <summary>The image of a key: a blank 16x16 image.</summary>
		public Image GetImage(string key) { return Manager.GetImage(key); }
	}

	/// <summary>The shared resource manager, reached as Tps.Resources.Manager.</summary>
	public static class Manager
	{
		public static string GetString(string key) { return key; }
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
