using System;
using System.Globalization;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// A number between min and max. It is drawn as its label and a field showing the formatted value;
	/// typing a number sets the value, clamped to the range, and text that is not a number changes nothing.
	/// </summary>
	public class DesignConsoleSliderControl : DesignConsoleControl
	{
		/// <summary>Lets a slider read and write a float field in place.</summary>
		public delegate void FloatReferenceCallback(ref float value);

		public static readonly Func<float, string> IntDisplayer = value => ((int)value).ToString();

		private readonly string label;
		private readonly float min;
		private readonly float max;
		private readonly Func<float> getter;
		private readonly Action<float> setter;
		private readonly Func<float, string> displayer;

		/// <summary>The slider keeps its own value, starting at value; onChange hears each change.</summary>
		public DesignConsoleSliderControl(string label, float min, float max, float value, Action<float> onChange, Func<float, string> displayer = null)
			: this(label, min, max, () => value, newValue => onChange(value = newValue), displayer)
		{
		}

		public DesignConsoleSliderControl(string label, float min, float max, Func<float> getter, Action<float> setter, Func<float, string> displayer = null)
		{
			this.label = label;
			this.min = min;
			this.max = max;
			this.getter = getter;
			this.setter = setter;
			this.displayer = displayer;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			float value = getter();
			if(DisplayOnce(label, min, max, ref value, this.displayer))
			{
				setter(value);
			}
		}

		/// <summary>True when value was changed in this pass.</summary>
		public static bool DisplayOnce(string label, float min, float max, ref float value, Func<float, string> displayer = null)
		{
			string shown = displayer != null ? displayer(value) : value.ToString(CultureInfo.InvariantCulture);

			GUILayout.BeginHorizontal();
			GUILayout.Label(label, labelStyle);
			string edited = GUILayout.TextField(shown);
			GUILayout.EndHorizontal();

			float parsed;
			if(edited == shown || !float.TryParse(edited, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
			{
				return false;
			}

			parsed = Mathf.Clamp(parsed, min, max);
			if(parsed == value)
			{
				return false;
			}

			value = parsed;
			return true;
		}
	}
}
