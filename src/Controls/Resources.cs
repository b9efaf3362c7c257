/*
 * Holds shared static resources for the controls: a resource manager, two bold fonts and an icon
 * image loaded through that manager.
 */
using System.Drawing;
using DRAVEVIO.Robotics.Tps.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// Used to load Icons and resourceStrings.
    /// </summary>
    internal class Resources
    {
        public Resources()
        {
        }

        public static readonly DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager Manager = new DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager();
        public static readonly Font Font12b = TpsFont.Font12b;
        public static readonly Font Font16CourierNew = new Font("Courier New", 16, FontStyle.Bold);

        /// <summary>
        /// Static initializers run in textual order, so Manager is already set when this image is
        /// loaded through it.
        /// </summary>
        public static readonly Image RapidIcon = Manager.GetImage("tpu-rapidEditor16.png");
    }
}
