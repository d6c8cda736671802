/*
 * Lays out the Everyplay console controls: a status line, an always-on recording switch, a
 * performance toggle and buttons that start, stop and replay recordings.
 */
using Rebar.Util.DesignConsole;

public partial class DesignConsoleEveryplayScreen
{
	/// <summary>Rebuilt when always-on recording is switched, so the button names the current mode.</summary>
	void SetupControls()
	{
		// Clears the old controls first, so a rebuild replaces them instead of adding a second
		// set.
		RemoveAllControls();
		AddText(() => "Recording: " + Everyplay.IsRecording() + ", disabled: " + RecordingController.EveryplayDisabled);
		AddButton("Always-On Recording: " + (GameplayConfigurationConstants.Instance.AlwaysOnRecording ? "On" : "Off"), ToggleAlwaysOn);
		AddToggle("Disabled For Performance", () => RecordingController.EveryplayDisabledForPerformanceReasons, ChangePerformance);
		AddButton("Start Recording", Everyplay.StartRecording);
		AddButton("Stop Recording", Everyplay.StopRecording);
		AddButton("Play Last Recording", PlayLastRecording);
	}
}
