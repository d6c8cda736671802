using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>One toggle per option, cols to a row; pressing an option that is not selected selects it.</summary>
	public class DesignConsoleSelectionGridControl : DesignConsoleControl
	{
		public delegate int GetValue();

		private readonly string label;
		private readonly GetValue getter;
		private readonly string[] options;
		private readonly Action<int> onSelect;
		private readonly int cols;

		public DesignConsoleSelectionGridControl(string label, GetValue getter, string[] options, Action<int> onSelect, int cols)
		{
			this.label = label;
			this.getter = getter;
			this.options = options;
			this.onSelect = onSelect;
			this.cols = cols;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			int selected = getter();
			int chosen = DisplayOnce(label, selected, options, cols);
			if(chosen != selected)
			{
				onSelect(chosen);
			}
		}

		/// <summary>Returns the option chosen in this pass, or selected when none was. -1 selects nothing.</summary>
		public static int DisplayOnce(string label, int selected, string[] options, int cols)
		{
			if(label != null)
			{
				GUILayout.Label(label, labelStyle);
			}

			if(cols <= 0)
			{
				cols = options.Length;
			}

			int chosen = selected;
			for(int i = 0; i < options.Length; i++)
			{
				if(i % cols == 0)
				{
					GUILayout.BeginHorizontal();
				}

				if(GUILayout.Toggle(i == selected, options[i], toggleStyle) && i != selected)
				{
					chosen = i;
				}

				if(i % cols == cols - 1 || i == options.Length - 1)
				{
					GUILayout.EndHorizontal();
				}
			}

			return chosen;
		}
	}
}
