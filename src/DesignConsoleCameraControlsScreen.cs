using System;
using System.Reflection;
using Rebar.Util.DesignConsole;

/// <summary>
/// A slider for each camera constant. The range runs from twice the value at opening (or 0) to
/// twice the value (or 1), so a constant can be halved, doubled or set to zero.
/// </summary>
public class DesignConsoleCameraControlsScreen : DesignConsoleScreen
{
	public DesignConsoleCameraControlsScreen() : base("Camera Controls")
	{
		foreach(FieldInfo field in typeof(GameplayConfigurationConstants).GetFields())
		{
			if(field.FieldType == typeof(float) && field.Name.StartsWith("Camera"))
			{
				float value = (float)field.GetValue(GameplayConfigurationConstants.Instance);
				AddSlider(field.Name.Substring("Camera".Length), Math.Min(0, 2 * value), Math.Max(1, 2 * value),
					() => (float)field.GetValue(GameplayConfigurationConstants.Instance),
					newValue => field.SetValue(GameplayConfigurationConstants.Instance, newValue));
			}
		}
	}
}
