// Stand-in for the Unity engine (UnityEngine): only the members GTMobile calls.
// Immediate-mode GUI: each OnGUI pass records its controls (see Player); a pending click is taken by the first
// enabled control, in drawing order, whose rect (within the scroll views' clip) holds it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }
	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2 }
	public enum TextClipping { Overflow = 0, Clip = 1 }

	public class GUIContent
	{
		public string text { get; set; } = "";
		public Texture image { get; set; }

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		static GUIStyle s_None;

		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
		public FontStyle fontStyle { get; set; } = FontStyle.Normal;
		public TextClipping clipping { get; set; } = TextClipping.Overflow;
		public bool wordWrap { get; set; }
		public bool stretchWidth { get; set; } = true;
		public bool stretchHeight { get; set; }
		public RectOffset margin { get; set; } = new RectOffset();
		public RectOffset border { get; set; } = new RectOffset();

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
			fontSize = other.fontSize;
			alignment = other.alignment;
			fontStyle = other.fontStyle;
			clipping = other.clipping;
			wordWrap = other.wordWrap;
			stretchWidth = other.stretchWidth;
			stretchHeight = other.stretchHeight;
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
		}

		public static GUIStyle none => s_None ??= new GUIStyle();

		// No fonts here: a character is half the font size wide (default size 20) and a line the font size high.
		public Vector2 CalcSize(GUIContent content)
		{
			float size = fontSize > 0 ? fontSize : 20;
			string[] lines = (content.text ?? "").Split('\n');
			Vector2 text = new Vector2(lines.Max(l => l.Length) * size / 2, content.text == "" ? 0 : lines.Length * size);
			if (content.image != null)
				text = new Vector2(text.x + content.image.width, Math.Max(text.y, content.image.height));
			return text;
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle toggle { get; set; } = new GUIStyle();
		public GUIStyle textField { get; set; } = new GUIStyle();
		public GUIStyle horizontalSlider { get; set; } = new GUIStyle();
		public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle();
	}

	public static class GUI
	{
		static readonly GUISkin defaultSkin = new GUISkin { name = "Default skin" };
		static GUISkin s_Skin;

		// The pass in progress.
		static List<GUIControl> controls = new List<GUIControl>();
		static Vector2? pendingClick;
		static string typedText;
		static int textFieldCount;
		static int focusedTextField = -1;
		static bool focusTaken;
		static bool hadClick;
		static Vector2 offset;
		static Rect? clip;
		static readonly Stack<(Vector2 offset, Rect? clip)> scrollViews = new Stack<(Vector2, Rect?)>();

		public static GUISkin skin { get => s_Skin ?? defaultSkin; set => s_Skin = value; }
		public static bool enabled { get; set; } = true;

		internal static void BeginPass(Vector2? click, string typed)
		{
			enabled = true;
			s_Skin = null;
			controls = new List<GUIControl>();
			pendingClick = click;
			hadClick = click != null;
			typedText = typed;
			textFieldCount = 0;
			focusTaken = false;
			offset = Vector2.zero;
			clip = null;
			scrollViews.Clear();
		}

		// A click that no text field took takes the keyboard focus away.
		internal static List<GUIControl> EndPass()
		{
			if (hadClick && !focusTaken)
				focusedTextField = -1;
			return controls;
		}

		static bool Visible(Vector2 p) => clip == null || clip.Value.Contains(p);

		static Rect Place(Rect r) => new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);

		// True when this control takes the pending click; the click is then used up.
		static bool Take(Rect screen, out Vector2 point)
		{
			point = default;
			if (pendingClick == null || !enabled || !screen.Contains(pendingClick.Value) || !Visible(pendingClick.Value))
				return false;
			point = pendingClick.Value;
			pendingClick = null;
			return true;
		}

		static void Record(string kind, Rect screen, GUIContent content, GUIStyle style, string value)
		{
			string name = !string.IsNullOrEmpty(content?.text) ? content.text
				: content?.image != null ? content.image.name
				: style?.normal.background != null ? style.normal.background.name : "";
			controls.Add(new GUIControl(kind, screen, name, value, enabled && Visible(screen.center)));
		}

		public static void Label(Rect position, Texture image) => Label(position, new GUIContent(image), skin.label);
		public static void Label(Rect position, string text, GUIStyle style) => Label(position, new GUIContent(text), style);
		public static void Label(Rect position, Texture image, GUIStyle style) => Label(position, new GUIContent(image), style);
		public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("Label", Place(position), content, style, "");

		public static void Box(Rect position, Texture image) => Box(position, new GUIContent(image), skin.box);
		public static void Box(Rect position, string text, GUIStyle style) => Box(position, new GUIContent(text), style);
		public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("Box", Place(position), content, style, "");

		/// <summary>
		/// Unity draws the texture scaled into the rect. Here it is only recorded, under the
		/// texture's name, and as in Unity it takes no click.
		/// </summary>
		public static void DrawTexture(Rect position, Texture image) => Record("DrawTexture", Place(position), new GUIContent(image), null, "");

		public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), skin.button);
		public static bool Button(Rect position, Texture image) => Button(position, new GUIContent(image), skin.button);
		public static bool Button(Rect position, GUIContent content) => Button(position, content, skin.button);
		public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
		public static bool Button(Rect position, Texture image, GUIStyle style) => Button(position, new GUIContent(image), style);

		/// <summary>
		/// Unity returns true on the mouse-up that ends a press begun on the button. Here there are
		/// no separate presses and releases: the button returns true in the pass whose pending
		/// click lies in its visible rect and was not taken by an earlier control.
		/// </summary>
		public static bool Button(Rect position, GUIContent content, GUIStyle style)
		{
			Rect screen = Place(position);
			bool clicked = Take(screen, out _);
			Record("Button", screen, content, style, "");
			return clicked;
		}

		public static bool Toggle(Rect position, bool value, string text) => Toggle(position, value, new GUIContent(text), skin.toggle);

		public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
		{
			Rect screen = Place(position);
			if (Take(screen, out _))
				value = !value;
			Record("Toggle", screen, content, style, value ? "True" : "False");
			return value;
		}

		public static string TextField(Rect position, string text, int maxLength) => TextField(position, text, maxLength, skin.textField);

		// Text fields are known by their drawing order in the pass, as Unity knows controls by their ids.
		public static string TextField(Rect position, string text, int maxLength, GUIStyle style)
		{
			Rect screen = Place(position);
			int index = textFieldCount++;
			if (Take(screen, out _))
			{
				focusedTextField = index;
				focusTaken = true;
			}
			if (focusedTextField == index && typedText != null && enabled)
			{
				text = typedText;
				typedText = null;
			}
			if (maxLength >= 0 && text.Length > maxLength)
				text = text.Substring(0, maxLength);
			Record("TextField", screen, new GUIContent(text), style, text);
			return text;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) =>
			HorizontalSlider(position, value, leftValue, rightValue, skin.horizontalSlider, skin.horizontalSliderThumb);

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
		{
			Rect screen = Place(position);
			if (Take(screen, out Vector2 point))
				value = leftValue + (rightValue - leftValue) * Mathf.Clamp01((point.x - screen.x) / screen.width);
			Record("HorizontalSlider", screen, null, slider, value.ToString(CultureInfo.InvariantCulture));
			return value;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) =>
			BeginScrollView(position, scrollPosition, viewRect, false, false);

		// The content is drawn in viewRect's coordinates: shifted by position - viewRect.position - scrollPosition
		// and clipped to position. The scroll position is kept within the content, as Unity's scroll bars keep it.
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
		{
			scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0, Mathf.Max(viewRect.width - position.width, 0));
			scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0, Mathf.Max(viewRect.height - position.height, 0));
			Rect screen = Place(position);
			scrollViews.Push((offset, clip));
			offset = screen.position - viewRect.position - scrollPosition;
			clip = clip == null ? screen : Intersect(clip.Value, screen);
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			(offset, clip) = scrollViews.Pop();
		}

		static Rect Intersect(Rect a, Rect b)
		{
			float x = Math.Max(a.xMin, b.xMin), y = Math.Max(a.yMin, b.yMin);
			return new Rect(x, y, Math.Max(0, Math.Min(a.xMax, b.xMax) - x), Math.Max(0, Math.Min(a.yMax, b.yMax) - y));
		}
	}
}
