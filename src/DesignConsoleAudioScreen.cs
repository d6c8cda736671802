using System;
using Rebar.Util.DesignConsole;

/// <summary>The mixer volume of each sound category, in decibels.</summary>
public class DesignConsoleAudioScreen : DesignConsoleScreen
{
	public DesignConsoleAudioScreen() : base("Volume")
	{
		foreach(SoundCategory category in Enum.GetValues(typeof(SoundCategory)))
		{
			AddSlider(category + " (dB)", -80, 20, () => SoundManager.Volumes[category], value => SoundManager.Volumes[category] = value);
		}
	}
}
