/*
 * A console control that draws a labelled toggle on each GUI pass from the getter's current value,
 * and calls the setter when the user flips it.
 */
using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleToggleControl : DesignConsoleControl
	{
		private readonly string label;
		private readonly Func<bool> getter;
		private readonly Action<bool> setter;

		public DesignConsoleToggleControl(string label, Func<bool> getter, Action<bool> setter)
		{
			this.label = label;
			this.getter = getter;
			this.setter = setter;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			bool value = getter();
			// The comparison is with the value read before drawing, so the setter runs on a click
			// and not on every frame.
			if(DisplayOnce(label, value) != value)
			{
				setter(!value);
			}
		}

		public static bool DisplayOnce(string label, bool value)
		{
			return GUILayout.Toggle(value, label, toggleStyle);
		}
	}
}
