using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// A page of the design console: a list of controls drawn top to bottom. The displayer keeps the
	/// screens on a stack and calls the On* methods as screens are pushed, popped, shown and hidden.
	/// </summary>
	public class DesignConsoleScreen
	{
		private readonly List<DesignConsoleControl> controls = new List<DesignConsoleControl>();

		public DesignConsoleScreen() : this("Design Console")
		{
		}

		public DesignConsoleScreen(string windowTitle)
		{
			WindowTitle = windowTitle;
		}

		public string WindowTitle { get; set; }

		/// <summary>
		/// Draws a copy of the control list, so a button may add or remove controls (or push a screen)
		/// while the screen is drawn; the change shows from the next pass.
		/// </summary>
		public virtual void OnGUI(DesignConsoleDisplayer displayer)
		{
			foreach(DesignConsoleControl control in controls.ToArray())
			{
				control.OnGUI(displayer, this);
			}
		}

		/// <summary>Becomes the current screen.</summary>
		public virtual void OnPush() {}
		/// <summary>Leaves the stack.</summary>
		public virtual void OnPop() {}
		/// <summary>The console opens on this screen.</summary>
		public virtual void OnShow() {}
		/// <summary>The console closes on this screen.</summary>
		public virtual void OnHide() {}
		/// <summary>Current again after the screen above it was popped.</summary>
		public virtual void OnAppear() {}
		/// <summary>Another screen was pushed on top.</summary>
		public virtual void OnDisappear() {}

		public void AddControl(DesignConsoleControl control)
		{
			controls.Add(control);
		}

		public void RemoveAllControls()
		{
			controls.Clear();
		}

		/// <summary>The controls are drawn only on passes where visible() is true.</summary>
		public void AddGroup(Func<bool> visible, params DesignConsoleControl[] members)
		{
			AddControl(new Group(visible, members));
		}

		public void AddButton(string label, Action action)
		{
			AddControl(new DesignConsoleButtonControl(label, action));
		}

		public void AddButton(string label, Action<DesignConsoleButtonControl.ButtonClickParameters> action, object context = null)
		{
			AddControl(new DesignConsoleButtonControl(label, action, context));
		}

		public void AddText(string text, bool selectable = false)
		{
			AddControl(new DesignConsoleTextControl(text, selectable));
		}

		public void AddText(Func<string> text, bool selectable = false)
		{
			AddControl(new DesignConsoleTextControl(text, selectable));
		}

		public void AddText(string label, Func<string> text, bool selectable = false)
		{
			AddControl(new DesignConsoleTextControl(label, text, selectable));
		}

		/// <summary>The field keeps the text as typed, starting at value.</summary>
		public void AddTextField(string label, string value, Action<string> onChange)
		{
			AddTextField(label, () => value, text => onChange(value = text));
		}

		public void AddTextField(string label, Func<string> getter, Action<string> setter)
		{
			AddControl(new DesignConsoleTextFieldControl(label, getter, setter));
		}

		public void AddIntTextField(string label, Func<int> getter, Action<int> setter, int min = int.MinValue, int max = int.MaxValue)
		{
			AddControl(CreateIntTextField(label, getter, setter, min, max));
		}

		public void AddFloatTextField(string label, float min, float max, Func<float> getter, Action<float> setter)
		{
			AddTextField(label, () => getter().ToString(CultureInfo.InvariantCulture), text =>
			{
				float value;
				if(float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					setter(Math.Min(Math.Max(value, min), max));
				}
			});
		}

		public void AddULongTextField(string label, Func<ulong> getter, Action<ulong> setter)
		{
			AddTextField(label, () => getter().ToString(), text =>
			{
				ulong value;
				if(ulong.TryParse(text, out value))
				{
					setter(value);
				}
			});
		}

		/// <summary>Text that is not a number changes nothing; a number is clamped to min..max.</summary>
		protected static DesignConsoleControl CreateIntTextField(string label, Func<int> getter, Action<int> setter, int min, int max)
		{
			return new DesignConsoleTextFieldControl(label, () => getter().ToString(), text =>
			{
				int value;
				if(int.TryParse(text, out value))
				{
					setter(Math.Min(Math.Max(value, min), max));
				}
			});
		}

		public void AddToggle(string label, bool value, Action<bool> onChange)
		{
			AddToggle(label, () => value, newValue => onChange(value = newValue));
		}

		public void AddToggle(string label, Func<bool> getter, Action<bool> setter)
		{
			AddControl(new DesignConsoleToggleControl(label, getter, setter));
		}

		public void AddSlider(string label, float min, float max, float value, Action<float> onChange)
		{
			AddControl(new DesignConsoleSliderControl(label, min, max, value, onChange));
		}

		public void AddSlider(string label, float min, float max, Func<float> getter, Action<float> setter)
		{
			AddControl(new DesignConsoleSliderControl(label, min, max, getter, setter));
		}

		/// <summary>access hands the callback a reference to the float the slider edits.</summary>
		public void AddSlider(string label, float min, float max, Action<DesignConsoleSliderControl.FloatReferenceCallback> access)
		{
			AddSlider(label, min, max, () =>
			{
				float value = 0;
				access((ref float field) => value = field);
				return value;
			}, value => access((ref float field) => field = value));
		}

		/// <summary>Whole numbers: a typed fraction is rounded.</summary>
		public void AddIntSlider(string label, int min, int max, int value, Action<float> onChange)
		{
			float current = value;
			AddControl(new DesignConsoleSliderControl(label, min, max, () => current, newValue => onChange(current = (float)Math.Round(newValue)), DesignConsoleSliderControl.IntDisplayer));
		}

		/// <summary>The grid keeps its own selection, starting at selected.</summary>
		public void AddSelectionGrid(string label, int selected, string[] options, Action<int> onSelect, int cols = 3)
		{
			AddControl(new DesignConsoleSelectionGridControl(label, () => selected, options, index => onSelect(selected = index), cols));
		}

		public void AddEnumSelectionGrid<TEnum>(string label, TEnum value, Action<TEnum> onSelect, int cols = 3)
			where TEnum : struct, Enum
		{
			TEnum[] values = (TEnum[])Enum.GetValues(typeof(TEnum));
			AddSelectionGrid(label, Array.IndexOf(values, value), values.Select(e => e.ToString()).ToArray(), index => onSelect(values[index]), cols);
		}

		/// <summary>The last option, "None", stands for no value and calls onNone.</summary>
		public void AddEnumSelectionGrid<TEnum>(string label, TEnum? value, Action<TEnum> onSelect, Action onNone, int cols = 3)
			where TEnum : struct, Enum
		{
			TEnum[] values = (TEnum[])Enum.GetValues(typeof(TEnum));
			string[] options = values.Select(e => e.ToString()).Concat(new[] { "None" }).ToArray();
			int selected = value.HasValue ? Array.IndexOf(values, value.Value) : values.Length;
			AddSelectionGrid(label, selected, options, index =>
			{
				if(index < values.Length)
				{
					onSelect(values[index]);
				}
				else
				{
					onNone();
				}
			}, cols);
		}

		private class Group : DesignConsoleControl
		{
			private readonly Func<bool> visible;
			private readonly DesignConsoleControl[] members;

			public Group(Func<bool> visible, DesignConsoleControl[] members)
			{
				this.visible = visible;
				this.members = members;
			}

			public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
			{
				if(visible())
				{
					foreach(DesignConsoleControl member in members)
					{
						member.OnGUI(displayer, screen);
					}
				}
			}
		}
	}
}
