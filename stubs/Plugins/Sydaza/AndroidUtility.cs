// Stand-in for the Sydaza Android utility plugin (namespace Sydaza.Utility), which the game calls
// for the clipboard in its Android build; it uses the process's own clipboard.
namespace Sydaza.Utility
{
	public static class AndroidUtility
	{
		public static string GetClipboardText() { return PluginClipboard.Text; }
		public static void SetClipboardText(string text) { PluginClipboard.Text = text; }
	}
}
