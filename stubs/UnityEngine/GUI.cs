// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin).
// Nothing is drawn and nothing is clicked: buttons answer false, fields and toggles keep their value.
namespace UnityEngine
{
	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			fontSize = other.fontSize;
		}

		public string name { get; set; }
		public int fontSize { get; set; }
	}

	/// <summary>
	/// Holds just three styles, each a new named GUIStyle with no font size set, where a Unity skin
	/// carries many more styles with their fonts, colours and backgrounds.
	/// </summary>
	public sealed class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
		public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };
		public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
	}

	public sealed class GUILayoutOption
	{
		internal GUILayoutOption(string kind, float value) { Kind = kind; Value = value; }

		internal string Kind { get; private set; }
		internal float Value { get; private set; }
	}

	public static class GUI
	{
		static GUISkin s_Skin;

		public static GUISkin skin
		{
			get { return s_Skin ?? (s_Skin = new GUISkin()); }
			set { s_Skin = value; }
		}

		public static bool Button(Rect position, string text) { return false; }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption("Width", width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption("Height", height); }

		public static void BeginArea(Rect screenRect, GUIStyle style) { }
		public static void EndArea() { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
		{
			if (text != null && text.Length > maxLength) return text.Substring(0, maxLength);
			return text;
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { return value; }
	}
}
