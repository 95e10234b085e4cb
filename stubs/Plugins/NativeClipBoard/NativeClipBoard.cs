// Stand-in for the native clipboard plugin (NativeClipBoard): the text is kept on the process's own
// clipboard, shared with the other clipboard stand-ins here.
using UnityEngine;

public static class NativeClipBoard
{
	public static void SaveToClickBoard(string text)
	{
		PluginClipboard.Text = text;
		Debug.Log("NativeClipBoard: copied " + text);
	}
}

internal static class PluginClipboard
{
	internal static string Text = string.Empty;
}
