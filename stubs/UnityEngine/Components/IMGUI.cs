// Stand-in for the Unity engine (UnityEngine): immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin, GUILayoutOption, RectOffset, Event).
// Nothing is drawn and there is no layout; the controls keep their values and take the input that the host or a test queues with
// GUI.Press and GUI.SetText (not Unity API) for the next OnGUI pass.
using System.Collections.Generic;

namespace UnityEngine
{
	public class RectOffset
	{
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }

		public RectOffset()
		{
		}

		public RectOffset(int left, int right, int top, int bottom)
		{
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
		}
	}

	public class GUIStyle
	{
		public int fontSize { get; set; }
		public RectOffset margin { get; set; } = new RectOffset();

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			fontSize = other.fontSize;
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
		}
	}

	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public GUIStyle toggle { get; set; } = new GUIStyle();
		public GUIStyle window { get; set; } = new GUIStyle();
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly float value;

		internal GUILayoutOption(string kind, float value)
		{
			this.kind = kind;
			this.value = value;
		}
	}

	/// <summary>The GUI event of the current frame; Use() consumes it, so no control takes input after that in this frame.</summary>
	public sealed class Event
	{
		static Event frameEvent;
		static int frameEventFrame = -1;

		internal bool used;

		public static Event current
		{
			get
			{
				if (frameEventFrame != Time.frameCount)
				{
					frameEvent = new Event();
					frameEventFrame = Time.frameCount;
				}
				return frameEvent;
			}
		}

		public void Use()
		{
			used = true;
		}
	}

	public static class GUI
	{
		public delegate void WindowFunction(int id);

		sealed class Pending
		{
			internal string match;
			internal string newText;
			internal int frame;
		}

		static readonly List<Pending> presses = new List<Pending>();
		static readonly List<Pending> texts = new List<Pending>();
		static GUISkin currentSkin;

		public static GUISkin skin
		{
			get { return currentSkin ?? (currentSkin = new GUISkin()); }
			set { currentSkin = value; }
		}

		public static void DragWindow(Rect position)
		{
		}

		// ---- host/test API (not Unity API) ----

		/// <summary>Presses the control (button or toggle) labelled <paramref name="label"/> in the next OnGUI pass (the first one drawn with that label).</summary>
		public static void Press(string label)
		{
			presses.Add(new Pending { match = label, frame = Time.frameCount });
		}

		/// <summary>In the next OnGUI pass, the text field or area that shows <paramref name="previousText"/> returns <paramref name="newText"/>.</summary>
		public static void SetText(string previousText, string newText)
		{
			texts.Add(new Pending { match = previousText, newText = newText, frame = Time.frameCount });
		}

		// Input queued in one frame is for the OnGUI pass of that frame or the next; later it is dropped.
		static Pending Take(List<Pending> queue, string match)
		{
			queue.RemoveAll(p => p.frame + 1 < Time.frameCount);
			Pending found = queue.Find(p => p.match == match);
			if (found != null)
				queue.Remove(found);
			return Event.current.used ? null : found;
		}

		internal static bool TakePress(string label)
		{
			return Take(presses, label) != null;
		}

		internal static string TakeText(string current)
		{
			Pending p = Take(texts, current);
			return p != null ? p.newText : current;
		}
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width)
		{
			return new GUILayoutOption("width", width);
		}

		public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			func(id);
			return screenRect;
		}

		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return scrollPosition;
		}

		public static void EndScrollView() { }

		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }

		public static bool Button(string text, params GUILayoutOption[] options)
		{
			return GUI.TakePress(text);
		}

		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.TakePress(text);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			return GUI.TakePress(text) ? !value : value;
		}

		public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.TakePress(text) ? !value : value;
		}

		public static string TextField(string text, params GUILayoutOption[] options)
		{
			return GUI.TakeText(text);
		}

		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.TakeText(text);
		}

		public static string TextArea(string text, params GUILayoutOption[] options)
		{
			return GUI.TakeText(text);
		}

		public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GUI.TakeText(text);
		}
	}
}
