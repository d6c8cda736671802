// Stand-in for the Everyplay Unity SDK (global Everyplay): keeps the recorder's state and raises its events; nothing is captured or uploaded.
/// <summary>Events are raised at once on the caller's (main) thread. Uploads never happen, so the upload events never fire.</summary>
public static class Everyplay {
	public delegate void WasClosedDelegate();
	public delegate void ReadyForRecordingDelegate(bool enabled);
	public delegate void RecordingStartedDelegate();
	public delegate void RecordingStoppedDelegate();
	public delegate void UploadDidStartDelegate(int videoId);
	public delegate void UploadDidProgressDelegate(int videoId, float progress);
	public delegate void UploadDidCompleteDelegate(int videoId);

	public static event WasClosedDelegate WasClosed;
	public static event ReadyForRecordingDelegate ReadyForRecording;
	public static event RecordingStartedDelegate RecordingStarted;
	public static event RecordingStoppedDelegate RecordingStopped;
	public static event UploadDidStartDelegate UploadDidStart;
	public static event UploadDidProgressDelegate UploadDidProgress;
	public static event UploadDidCompleteDelegate UploadDidComplete;

	static bool recording;
	static bool paused;

	public static void Initialize() {
		ReadyForRecording?.Invoke(true);
	}

	public static bool IsSupported() {
		return true;
	}

	public static bool IsRecordingSupported() {
		return true;
	}

	public static bool IsRecording() {
		return recording;
	}

	public static bool IsPaused() {
		return paused;
	}

	/// <summary>A recording's length limit; nothing is captured, so there is nothing to cut.</summary>
	public static void SetMaxRecordingMinutesLength(int minutes) {
	}

	public static void StartRecording() {
		if (!recording) {
			recording = true;
			paused = false;
			RecordingStarted?.Invoke();
		}
	}

	public static void StopRecording() {
		if (recording) {
			recording = false;
			paused = false;
			RecordingStopped?.Invoke();
		}
	}

	public static void PauseRecording() {
		paused = recording;
	}

	public static void ResumeRecording() {
		paused = false;
	}

	/// <summary>The player view opens and, with no one to watch, is closed.</summary>
	public static void PlayLastRecording() {
		WasClosed?.Invoke();
	}
}
