using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>One row of a design console screen, drawn with GUILayout on every OnGUI pass.</summary>
	public abstract class DesignConsoleControl
	{
		/// <summary>Font scale relative to a 480x320 screen; the displayer sets it when it first draws.</summary>
		public static float Scale = 1;

		private static GUIStyle label;
		private static GUIStyle button;
		private static GUIStyle toggle;

		/// <summary>The styles are built on first use, inside OnGUI, where GUI.skin can be read.</summary>
		protected static GUIStyle labelStyle
		{
			get { return label ?? (label = MakeStyle(GUI.skin.label, 12)); }
		}

		protected static GUIStyle buttonStyle
		{
			get { return button ?? (button = MakeStyle(GUI.skin.button, 14)); }
		}

		protected static GUIStyle toggleStyle
		{
			get { return toggle ?? (toggle = MakeStyle(GUI.skin.toggle, 14)); }
		}

		private static GUIStyle MakeStyle(GUIStyle from, int fontSize)
		{
			GUIStyle style = new GUIStyle(from);
			style.fontSize = (int)(fontSize * Scale);
			return style;
		}

		public abstract void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen);
	}
}
