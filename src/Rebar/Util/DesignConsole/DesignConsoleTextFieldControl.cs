using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleTextFieldControl : DesignConsoleControl
	{
		private readonly string label;
		private readonly Func<string> getter;
		private readonly Action<string> setter;

		/// <summary>The field shows getter's text on every pass; an edit is handed to setter.</summary>
		public DesignConsoleTextFieldControl(string label, Func<string> getter, Action<string> setter)
		{
			this.label = label;
			this.getter = getter;
			this.setter = setter;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			string text = getter();
			string edited = DisplayOnce(label, text);
			if(edited != text)
			{
				setter(edited);
			}
		}

		/// <summary>Returns the text as edited in this pass (the same text when untouched).</summary>
		public static string DisplayOnce(string label, string text)
		{
			GUILayout.BeginHorizontal();
			if(label != null)
			{
				GUILayout.Label(label, labelStyle);
			}
			string edited = GUILayout.TextField(text ?? string.Empty);
			GUILayout.EndHorizontal();
			return edited;
		}
	}
}
