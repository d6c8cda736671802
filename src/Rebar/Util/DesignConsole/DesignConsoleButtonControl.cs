using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	public class DesignConsoleButtonControl : DesignConsoleControl
	{
		/// <summary>Made anew for each click: the displayer that drew the button and the context given to the button.</summary>
		public class ButtonClickParameters
		{
			public DesignConsoleDisplayer Displayer { get; set; }
			public object Context { get; set; }
		}

		private readonly string label;
		private readonly Action<ButtonClickParameters> action;
		private readonly object context;

		public DesignConsoleButtonControl(string label, Action action) : this(label, parameters => action())
		{
		}

		public DesignConsoleButtonControl(string label, Action<ButtonClickParameters> action, object context = null)
		{
			this.label = label;
			this.action = action;
			this.context = context;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			if(DisplayOnce(label))
			{
				action(new ButtonClickParameters { Displayer = displayer, Context = context });
			}
		}

		/// <summary>True on the pass in which the button is clicked.</summary>
		public static bool DisplayOnce(string label)
		{
			return GUILayout.Button(label, buttonStyle);
		}
	}
}
