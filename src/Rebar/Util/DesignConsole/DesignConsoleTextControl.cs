/*
 * Provides a text row for design console screens. Each row is either a single line or a label with
 * a value beside it, and the value is either a fixed string or a getter that is called on every
 * GUI pass. The static DisplayOnce methods draw a row directly in immediate mode. Instances keep
 * their settings and forward them to DisplayOnce each pass.
 */
using Rebar.Sauron;
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>Can display simple strings or evaluate a function to determine its contents.</summary>
	public class DesignConsoleTextControl : DesignConsoleControl
	{
		/// <summary>
		/// Shared by all text rows and built on first use at 12 times Scale, so later changes to
		/// Scale do not resize it.
		/// </summary>
		private static GUIStyle textStyle;
		
		/// <param name='text'>Can be a 'string' for a simple string to display or a 'Func<string>' that is invoked every OnGUI.</param>
		public DesignConsoleTextControl(string text, bool selectable = false)
		{
			Text = text;
			Selectable = selectable;
		}
		
		public DesignConsoleTextControl(string label, string text, bool selectable = false)
		{
			Label = label;
			Text = text;
			Selectable = selectable;
		}
		
		public DesignConsoleTextControl(Func<string> text, bool selectable = false)
		{
			TextGetter = text;
			Selectable = selectable;
		}
		
		public DesignConsoleTextControl(string label, Func<string> text, bool selectable = false)
		{
			Label = label;
			TextGetter = text;
			Selectable = selectable;
		}
		
		public string Label {get;set;}
		public string Text {get;set;}
		public Func<string> TextGetter {get;set;}
		public bool Selectable {get;set;}
		
		private static void InitializeStyle()
		{
			if(textStyle == null)
			{
				textStyle = new GUIStyle(GUI.skin.label);
				textStyle.fontSize = (int)(12 * Scale);
			}
		}
		
		public override void OnGUI (DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			// A getter takes precedence over fixed text when both are set.
			string t = TextGetter != null ? TextGetter() : Text;
			
			// A null or empty label falls back to the single-line layout.
			if(string.IsNullOrEmpty(Label))
			{
				DisplayOnce (t, Selectable);
			}
			else
			{
				DisplayOnce (Label, t, Selectable);
			}
		}
		
		public static void DisplayOnce(string text, bool selectable = false)
		{
			InitializeStyle();
			
			if(selectable)
			{
				// The edited string returned by TextArea is discarded, so the text can be selected
				// but any edits are reset on the next pass.
				GUILayout.TextArea(text, textStyle);
			}
			else
			{
				GUILayout.Label (text, textStyle);
			}
		}
		
		public static void DisplayOnce(string label, string text, bool selectable = false)
		{
			InitializeStyle();
			
			GUILayout.BeginHorizontal();
			
			GUILayout.Label (label, labelStyle);
			if(selectable)
			{
				GUILayout.TextArea(text, textStyle);
			}
			else
			{
				GUILayout.Label (text, textStyle);
			}
			
			GUILayout.EndHorizontal();
		}
	}
}
