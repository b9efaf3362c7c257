/*
 * Declares the handler signatures for text origin and text selection events.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
	public delegate void TextOriginEventHandler(object Sender, TextOriginEventArgs e);
	
	public delegate void TextSelectionEventHandler(object Sender, TextSelectionEventArgs e);
}
