/*
 * Decides whether Everyplay may record and, in per-attempt mode, records each fishing attempt by
 * observing NotificationCenter events. EveryplayDisabled combines the turned-off flag, the
 * performance flag and platform support. Turning Everyplay off or flagging it for performance
 * stops an active recording, while turning it back on initializes Everyplay. In always-on mode,
 * Start registers no observers, and SetOnAlwaysOnRecording starts one continuous recording
 * instead.
 */
using UnityEngine;
using Rebar.Util;

public class RecordingController : MonoBehaviour {
	
	public static bool EveryplayDisabled
	{
		get
		{
			return EveryplayTurnedOff || EveryplayDisabledForPerformanceReasons || !Everyplay.IsSupported() || !Everyplay.IsRecordingSupported();
		}
	}
	
	static bool EveryplayInitialized = false;
	static bool turnedOff = false;
	
	public static bool EveryplayTurnedOff 
	{ 
		get { return turnedOff; }
		set
		{
			turnedOff = value;
			// IsRecording is queried here only after this setter has initialized Everyplay. Each
			// assignment of false runs Initialize again.
			if ( value && EveryplayInitialized && Everyplay.IsRecording() ) {
				Everyplay.StopRecording();
			}
			else if ( !value ) {
				EveryplayInitialized = true;
				Everyplay.Initialize();
			}
		}	
	}
	
	static bool disabledForPerformance = false;
	public static bool EveryplayDisabledForPerformanceReasons 
	{ 
		get { return disabledForPerformance; }
		set
		{
			disabledForPerformance = value;
			if ( value && Everyplay.IsRecording() ) {
				Everyplay.StopRecording();
			}
		}	
	}
	
	void Start () 
	{
		// Only use per-attempt recording when not overridden for other reasons
		
		if ( !EveryplayTurnedOff && Everyplay.IsSupported() && Everyplay.IsRecordingSupported() && !GameplayConfigurationConstants.Instance.AlwaysOnRecording)
		{
			// These observers are added only if the conditions hold when Start runs. Later changes
			// to the flags neither add nor remove them.
			NotificationCenter.DefaultCenter.AddObserver (FishingBegan, "GameFishingBegan", null, false);
			NotificationCenter.DefaultCenter.AddObserver (FishingEnded, "GameFishingEnded", null, false);
			NotificationCenter.DefaultCenter.AddObserver (WeightAnimationComplete, "FishCaughtAnimationComplete", null, false);
			NotificationCenter.DefaultCenter.AddObserver (FishingPaused, "PausePhasePaused", null, false);
			NotificationCenter.DefaultCenter.AddObserver (FishingResumed, "PausePhaseResumed", null, false);
		}
	}
	
	void FishingBegan( Notification note )
	{
		// Tutorial games are never recorded.
		if ( note.Sender as TutorialGame != null || EveryplayDisabled )
		{
			return;
		}
		
		Everyplay.StartRecording();
	}
	
	void FishingEnded( Notification note )
	{
		// A missing reason defaults to None, which stops the recording. FishCaught keeps it
		// running until WeightAnimationComplete stops it.
		var reason = note.UserInfo.Get<GameFishingEndReason,string,object>("reason", GameFishingEndReason.None);
		if ( reason != GameFishingEndReason.FishCaught && Everyplay.IsRecording() )
		{
			Everyplay.StopRecording();
		}
	}
	
	void WeightAnimationComplete( Notification note )
	{
		if ( Everyplay.IsRecording() )
		{
			Everyplay.StopRecording();
		}
	}
	
	void FishingPaused( Notification note )
	{
		if ( Everyplay.IsRecording() )
		{
			Everyplay.PauseRecording();
		}
	}
	
	void FishingResumed( Notification note )
	{
		if ( Everyplay.IsPaused() )
		{
			Everyplay.ResumeRecording();
		}
	}
	
	void OnDestroy()
	{
		// Removes this object's observers, and runs even when Start added none.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	public static void SetOnAlwaysOnRecording( bool on )
	{
		GameplayConfigurationConstants.Instance.AlwaysOnRecording = on;
		
		// Turning always-on off while Everyplay is turned off returns without touching any
		// recording.
		if ( !on && EveryplayTurnedOff ) {
			return;
		}
		
		if (Everyplay.IsRecording()) {
			Everyplay.StopRecording();
		}
		// With on true and Everyplay enabled, the current recording restarts with a 2-minute cap.
		// With on false, the recording only stops.
		if (on && !EveryplayDisabled) {
			Everyplay.SetMaxRecordingMinutesLength(2);
			Everyplay.StartRecording();
		}
	}
}
