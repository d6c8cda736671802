/*
 * A design-console screen titled "Everyplay" that logs Everyplay events as text lines and draws
 * them newest-first on every GUI pass. The handlers are attached when the screen is pushed or
 * shown and detached when it is hidden. Every handler writes to the shared Messages list, which
 * OnGUI reads. The always-on toggle and the performance switch hand off to RecordingController's
 * static members.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rebar.Util.DesignConsole;

public partial class DesignConsoleEveryplayScreen : DesignConsoleScreen
{
	public DesignConsoleEveryplayScreen() : base("Everyplay")
	{
		SetupControls();
	}
	
	void ToggleAlwaysOn() 
	{
		// Passes the opposite of the current config flag. SetOnAlwaysOnRecording stores it and
		// stops or starts recording to match.
		RecordingController.SetOnAlwaysOnRecording( !GameplayConfigurationConstants.Instance.AlwaysOnRecording );
		SetupControls();
	}
	
	void PlayLastRecording() {
	
		// Any active recording is stopped before playback is requested.
		if ( Everyplay.IsRecording() ) {
			Everyplay.StopRecording();
		}
		
		Everyplay.PlayLastRecording();
	}
	
	void RegisterCallbacks() {
	
		// OnPush and OnShow both call this method. Detaching first keeps a handler from being
		// attached twice and logging every event twice. Removing a delegate that was never
		// attached does nothing.
		UnregisterCallbacks();
		
	    Everyplay.ReadyForRecording += ShowReady;

	    Everyplay.RecordingStarted += ShowRecordingStarted;
	
	    Everyplay.RecordingStopped += ShowRecordingStopped;
	
	    Everyplay.UploadDidComplete += ShowUploadComplete;
	
	    Everyplay.UploadDidProgress += ShowUploadProgress;
	
	    Everyplay.UploadDidStart += ShowUploadStart;
	
	    Everyplay.WasClosed += ShowWasClosed;
	}
	
	/// <summary>
	/// In always-on mode, recording restarts whenever the Everyplay view closes, nothing is
	/// recording and Everyplay is not turned off or disabled.
	/// </summary>
	private void ShowWasClosed()
	{
		if ( GameplayConfigurationConstants.Instance.AlwaysOnRecording && !Everyplay.IsRecording() && !RecordingController.EveryplayDisabled )
		{
			Everyplay.StartRecording();
		}
		
		Messages.Add( "Was Closed" );
	}

    void ShowUploadStart( int videoId )
    {
        Messages.Add( "Upload Started: " + videoId );
    }

    void ShowUploadProgress( int videoId, float progress )
    {
        var message = "Upload Progress: " + videoId + "; " + progress;
        // Progress ticks overwrite a trailing progress line instead of adding new ones. For
        // example, ["Upload Started: 5", "Upload Progress: 5; 0.2"] followed by progress 0.4 still
        // holds 2 entries, with the last one now reading 0.4. Only the prefix is compared, not the
        // video id.
        if ( Messages.Count > 0 )
        {
            var previousMessage = Messages[ Messages.Count - 1 ];
            if ( previousMessage.StartsWith( "Upload Progress: " ) )
            {
                Messages[ Messages.Count - 1 ] = message;
                return;
            }
        }
        Messages.Add( message );
    }

    void ShowUploadComplete( int videoId )
    {
        Messages.Add( "Upload Complete: " + videoId );
    }

    void ShowRecordingStopped() {
		Messages.Add( "Recording Stopped" );
    }

    void ShowReady( bool enabled ) {
		Messages.Add( "Ready For Recording: " + enabled );
    }

    void ShowRecordingStarted() {
		Messages.Add( "Recording Started" );
    }
    	
	void UnregisterCallbacks() {
	
        Everyplay.ReadyForRecording -= ShowReady;
        Everyplay.RecordingStarted -= ShowRecordingStarted;
        Everyplay.RecordingStopped -= ShowRecordingStopped;
        Everyplay.UploadDidComplete -= ShowUploadComplete;
        Everyplay.UploadDidProgress -= ShowUploadProgress;
        Everyplay.UploadDidStart -= ShowUploadStart;
		Everyplay.WasClosed -= ShowWasClosed;
	}
	
	public override void OnPush(){
		RegisterCallbacks();
	}
	
	public override void OnShow(){
		RegisterCallbacks();
	}
	
	/// <summary>
	/// Detached while hidden, so events that fire then are not added to Messages.
	/// </summary>
	public override void OnHide() {
		UnregisterCallbacks();
	}
	
	List<string> Messages = new List<string>();
	
	public override void OnGUI(DesignConsoleDisplayer displayer)
	{
		base.OnGUI(displayer);
				
		// Walks from the end so the most recent message is displayed first.
		for ( int x = Messages.Count-1; x >= 0; --x )
		{
			var message = Messages[x];
			
			DesignConsoleTextControl.DisplayOnce(message, false);
		}
	}
	
	float lastMessageTime;
	
	Action MakeCallback( string message )
	{
		return 
		() =>
		{
			Messages.Add( message );
		};
	}
	
	static void ChangePerformance(bool b)
	{
		RecordingController.EveryplayDisabledForPerformanceReasons = b;
	}
}
