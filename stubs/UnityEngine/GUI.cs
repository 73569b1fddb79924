/*
 * A plain stand-in for the Unity engine, which can't run here: immediate-mode GUI and GL. Buttons
 * answer the mouse-down event; what the GUI shows and what GL draws are recorded for the host.
 */
using System.Collections.Generic;

namespace UnityEngine {
	public enum TextAnchor { UpperCenter, MiddleCenter }
	public enum FontStyle { Normal, Bold }
	public enum EventType { MouseDown, MouseUp, Repaint, Layout, Used, Ignore }

	public class Event {
		public EventType type;
		public static Event current;
	}

	public class GUIStyleState {
		public Color textColor;
		public Texture2D background;
	}

	public class GUIStyle {
		public bool wordWrap, richText;
		public TextAnchor alignment;
		public FontStyle fontStyle;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState();

		/// <summary>An estimate from the text's length and the font size.</summary>
		public Vector2 CalcSize(GUIContent content) {
			int size = fontSize > 0 ? fontSize : 12;
			return new Vector2(content.text.Length * size * 0.6f, size * 1.25f);
		}
	}

	public class GUIContent {
		public string text = string.Empty, tooltip = string.Empty;
		public Texture image;

		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
		public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip; }
		public static GUIContent none { get { return new GUIContent(); } }
	}

	public static class GUI {
		public static Color color = Color.white, backgroundColor = Color.white;
		/// <summary>The tooltip of the control under the pointer.</summary>
		public static string tooltip = string.Empty;
		/// <summary>Stand-in only: the texts (or image names) that the last frame's GUI showed.</summary>
		public static readonly List<string> shown = new List<string>();
		static Stack<Vector2> groups = new Stack<Vector2>();
		static Vector2 offset;

		internal static void BeginBehaviour() {
			groups.Clear();
			offset = Vector2.zero;
			tooltip = string.Empty;
		}

		public static void BeginGroup(Rect r) {
			groups.Push(offset);
			offset = offset + new Vector2(r.x, r.y);
		}
		public static void EndGroup() { offset = groups.Pop(); }

		public static void Box(Rect r, string text) { Control(r, new GUIContent(text), false); }
		public static void Box(Rect r, GUIContent content) { Control(r, content, false); }
		public static void Label(Rect r, string text) { Control(r, new GUIContent(text), false); }
		public static void Label(Rect r, string text, GUIStyle style) { Control(r, new GUIContent(text), false); }
		public static void Label(Rect r, GUIContent content, GUIStyle style) { Control(r, content, false); }
		public static bool Button(Rect r, string text) { return Control(r, new GUIContent(text), true); }
		public static bool Button(Rect r, Texture image) { return Control(r, new GUIContent(image, string.Empty), true); }
		public static bool Button(Rect r, GUIContent content) { return Control(r, content, true); }
		public static bool Button(Rect r, GUIContent content, GUIStyle style) { return Control(r, content, true); }

		/// <summary>
		/// A button answers true on the mouse-down event when the pointer, in GUI space (top-left
		/// origin), lies in its rect; the event is then used up.
		/// </summary>
		static bool Control(Rect r, GUIContent content, bool button) {
			Rect screen = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
			bool over = screen.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y));
			if (over && content.tooltip != string.Empty) tooltip = content.tooltip;
			if (Event.current.type == EventType.Repaint) {
				string text = content.text != string.Empty ? content.text : content.image != null ? content.image.name : string.Empty;
				if (text != string.Empty) shown.Add(text);
			}
			if (button && over && Event.current.type == EventType.MouseDown) {
				Event.current.type = EventType.Used;
				return true;
			}
			return false;
		}
	}

	public static class GL {
		public const int LINES = 1, QUADS = 7;

		/// <summary>Stand-in only: one vertex drawn, in world space, with its colour.</summary>
		public struct Vertex {
			public int mode;
			public Vector3 position;
			public Color color;
		}
		/// <summary>Stand-in only: what was drawn in the frame.</summary>
		public static readonly List<Vertex> drawn = new List<Vertex>();

		static Matrix4x4 matrix = Matrix4x4.identity;
		static Stack<Matrix4x4> stack = new Stack<Matrix4x4>();
		static int mode;
		static Color current;

		public static void PushMatrix() { stack.Push(matrix); }
		public static void PopMatrix() { matrix = stack.Pop(); }
		public static void MultMatrix(Matrix4x4 m) { matrix = matrix * m; }
		public static void Begin(int drawMode) { mode = drawMode; }
		public static void End() { }
		public static void Color(Color c) { current = c; }

		public static void Vertex3(float x, float y, float z) {
			Vertex v = new Vertex();
			v.mode = mode;
			v.position = matrix.MultiplyPoint(new Vector3(x, y, z));
			v.color = current;
			drawn.Add(v);
		}
	}
}
