// Stand-in for the Unity engine (UnityEngine.Input, Touch, TouchPhase): input is state that the host or a test sets between frames;
// the Down/Up edges are worked out at the start of each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysLastFrame = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> keysThisFrame = new HashSet<KeyCode>();
		static readonly bool[] buttons = new bool[3];
		static readonly bool[] buttonsLastFrame = new bool[3];
		static readonly bool[] buttonsThisFrame = new bool[3];
		static Touch[] touchState = new Touch[0];

		public static Vector3 mousePosition { get; private set; }

		public static int touchCount
		{
			get { return touchState.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])touchState.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return touchState[index];
		}

		public static bool GetKey(KeyCode key) { return keysThisFrame.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysThisFrame.Contains(key) && !keysLastFrame.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keysThisFrame.Contains(key) && keysLastFrame.Contains(key); }
		public static bool GetMouseButton(int button) { return buttonsThisFrame[button]; }
		public static bool GetMouseButtonDown(int button) { return buttonsThisFrame[button] && !buttonsLastFrame[button]; }
		public static bool GetMouseButtonUp(int button) { return !buttonsThisFrame[button] && buttonsLastFrame[button]; }

		// ---- set by the host or a test (not Unity API); takes effect at the next frame ----

		public static void SetKey(KeyCode key, bool down)
		{
			if (down)
				keys.Add(key);
			else
				keys.Remove(key);
		}

		public static void SetMouseButton(int button, bool down)
		{
			buttons[button] = down;
		}

		public static void SetMousePosition(Vector3 position)
		{
			mousePosition = position;
		}

		/// <summary>
		/// The touches stay exactly as given, phases included, and apply at once rather than at the
		/// next frame, while Unity updates touch positions and phases itself every frame.
		/// </summary>
		public static void SetTouches(params Touch[] current)
		{
			touchState = current;
		}

		internal static void BeginFrame()
		{
			keysLastFrame.Clear();
			keysLastFrame.UnionWith(keysThisFrame);
			keysThisFrame.Clear();
			keysThisFrame.UnionWith(keys);
			for (int i = 0; i < buttons.Length; i++)
			{
				buttonsLastFrame[i] = buttonsThisFrame[i];
				buttonsThisFrame[i] = buttons[i];
			}
		}

		internal static void ResetState()
		{
			keys.Clear();
			keysLastFrame.Clear();
			keysThisFrame.Clear();
			for (int i = 0; i < buttons.Length; i++)
				buttons[i] = buttonsLastFrame[i] = buttonsThisFrame[i] = false;
			touchState = new Touch[0];
			mousePosition = Vector3.zero;
		}
	}
}
