// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is drawn; every control of a frame is
// recorded in drawing order, and the host's presses, holds and typing are answered by caption.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GuiControl
	{
		public string kind, caption, style, text;
		public bool on;
		/// <summary>The middle of a control drawn at a Rect, as a screen point (y up); else off the screen.</summary>
		public Vector3 at = new Vector3(-1, -1, 0);
	}

	public class GUIStyle
	{
		public string name;
		public int fontSize;
		public float fixedHeight;
		public RectOffset margin, padding;

		public GUIStyle(string name)
		{
			this.name = name;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle button = new GUIStyle("button"), label = new GUIStyle("label"), box = new GUIStyle("box"),
			window = new GUIStyle("window"), toggle = new GUIStyle("toggle"), textField = new GUIStyle("textfield"),
			textArea = new GUIStyle("textarea"), horizontalScrollbar = new GUIStyle("horizontalscrollbar"),
			horizontalScrollbarThumb = new GUIStyle("horizontalscrollbarthumb");
		public GUIStyle[] customStyles = new GUIStyle[0];

		public GUIStyle GetStyle(string styleName)
		{
			GUIStyle s = new[] { button, label, box, window, toggle, textField, textArea, horizontalScrollbar, horizontalScrollbarThumb }
				.Concat(customStyles).FirstOrDefault(st => string.Equals(st.name, styleName, StringComparison.OrdinalIgnoreCase));
			if (s == null)
			{
				s = new GUIStyle(styleName);
				customStyles = customStyles.Append(s).ToArray();
			}
			return s;
		}
	}

	public class GUILayoutOption { }

	public static class GUI
	{
		internal static GUISkin defaultSkin = new GUISkin();
		static GUISkin _skin;
		internal static List<GuiControl> controls = new List<GuiControl>();
		internal static string press, hold;
		internal static int pressNth, typeField;
		internal static string typeText;

		public delegate void WindowFunction(int id);

		public static GUISkin skin
		{
			get { return _skin ?? defaultSkin; }
			set { _skin = value; }
		}

		/// <summary>
		/// Unlike Unity, which answers mouse events, a clickable control here returns true when the
		/// host's press names its caption and this is the pressNth control with that caption drawn
		/// this frame; the press is then cleared, so it fires once, and a held repeat button stays
		/// true every frame.
		/// </summary>
		internal static bool Control(string kind, string caption, GUIStyle style, bool clickable = true, Rect? r = null)
		{
			GuiControl c = new GuiControl { kind = kind, caption = caption ?? "" };
			if (r.HasValue)
				c.at = new Vector3(r.Value.x + r.Value.width / 2, Screen.height - r.Value.y - r.Value.height / 2, 0);
			if (style != null && !string.Equals(style.name, kind, StringComparison.OrdinalIgnoreCase))
				c.style = style.name;
			controls.Add(c);
			if (!clickable)
				return false;
			if (kind == "repeatbutton" && hold == c.caption && controls.Count(o => o.caption == c.caption) == 1)
				return true;
			if (press == c.caption && controls.Count(o => o.caption == c.caption) == pressNth)
			{
				press = null;
				return true;
			}
			return false;
		}

		internal static string Caption(Texture t)
		{
			return t == null ? "" : t.name;
		}

		internal static string Field(string kind, string text, int maxLength)
		{
			int n = controls.Count(c => c.kind == "textfield" || c.kind == "textarea") + 1;
			if (typeText != null && typeField == n)
			{
				text = typeText.Length > maxLength ? typeText.Substring(0, maxLength) : typeText;
				typeText = null;
			}
			controls.Add(new GuiControl { kind = kind, caption = n.ToString(), text = text });
			return text;
		}

		internal static bool Toggle(bool value, string text)
		{
			if (Control("toggle", text, null))
				value = !value;
			controls[controls.Count - 1].on = value;
			return value;
		}

		public static bool Button(Rect position, string text) { return Control("button", text, null, r: position); }
		public static bool Button(Rect position, Texture image) { return Control("button", Caption(image), null, r: position); }
		public static bool Button(Rect position, string text, GUIStyle style) { return Control("button", text, style, r: position); }
		public static bool RepeatButton(Rect position, Texture image) { return Control("repeatbutton", Caption(image), null, r: position); }
		public static void Box(Rect position, string text, GUIStyle style) { Control("box", text, style, false, r: position); }
		public static void Label(Rect position, string text) { Control("label", text, null, false, r: position); }
		public static void Label(Rect position, string text, GUIStyle style) { Control("label", text, style, false, r: position); }
		public static void DrawTexture(Rect position, Texture image) { Control("texture", Caption(image), null, false, r: position); }

		/// <summary>
		/// Returns the position unchanged here; Unity returns it as moved by the user's scrolling.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			return scrollPosition;
		}

		public static void EndScrollView() { }

		/// <summary>
		/// Calls func at once and returns clientRect unchanged; Unity returns the window's rect
		/// after any dragging.
		/// </summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
		{
			Control("window", text, style, false);
			func(id);
			return clientRect;
		}

		/// <summary>
		/// Both are empty here; in Unity they change which window has focus and which is drawn on
		/// top.
		/// </summary>
		public static void FocusWindow(int windowID) { }
		public static void BringWindowToFront(int windowID) { }
	}

	public static class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.Control("button", text, null); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.Control("button", text, style); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return GUI.Control("button", GUI.Caption(image), null); }
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Control("label", text, null, false); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Control("label", text, style, false); }
		public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { return GUI.Field("textfield", text, maxLength); }
		public static string TextArea(string text, int maxLength, params GUILayoutOption[] options) { return GUI.Field("textarea", text, maxLength); }
		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return GUI.Toggle(value, text); }
		/// <summary>
		/// Space, the Begin and End calls, and Width and Height lay nothing out here; Unity places
		/// and sizes layout controls by them.
		/// </summary>
		public static void Space(float pixels) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}
