// Stand-in for the AdColony Unity plugin (global AdColony): no video is available unless a test's own call makes one available; nothing calls the network.
using System.Collections.Generic;

/// <summary>
/// Configured zones report their availability when configured and when a test makes a video available; a
/// shown video starts and finishes. Events are raised at once on the caller's (main) thread.
/// </summary>
public static class AdColony {
	public delegate void AdColonyAdAvailabilityChangeDelegate(bool available, string zoneId);
	public delegate void VideoStartedDelegate();
	public delegate void VideoFinishedDelegate(bool adShown);

	public static event AdColonyAdAvailabilityChangeDelegate OnAdAvailabilityChange;
	public static event VideoStartedDelegate OnVideoStarted;
	public static event VideoFinishedDelegate OnVideoFinished;

	static readonly List<string> zones = new List<string>();
	static readonly List<string> availableVideos = new List<string>();

	public static void Configure(string appVersion, string appId, params string[] zoneIds) {
		foreach (string zoneId in zoneIds) {
			if (!zones.Contains(zoneId)) {
				zones.Add(zoneId);
			}
		}
		foreach (string zoneId in zoneIds) {
			OnAdAvailabilityChange?.Invoke(IsVideoAvailable(zoneId), zoneId);
		}
	}

	public static bool IsVideoAvailable(string zoneId) {
		return zones.Contains(zoneId) && availableVideos.Contains(zoneId);
	}

	/// <summary>"active" with a video, "no fill" without, "unknown" for a zone that was not configured.</summary>
	public static string StatusForZone(string zoneId) {
		return !zones.Contains(zoneId) ? "unknown" : IsVideoAvailable(zoneId) ? "active" : "no fill";
	}

	/// <summary>Without an available video it finishes at once, not shown.</summary>
	public static bool ShowVideoAd(string zoneId) {
		if (!IsVideoAvailable(zoneId)) {
			OnVideoFinished?.Invoke(false);
			return false;
		}
		availableVideos.Remove(zoneId);
		OnVideoStarted?.Invoke();
		OnVideoFinished?.Invoke(true);
		return true;
	}

	// Test-only (not AdColony API): makes one video available in this zone.
	public static void TestMakeVideoAvailable(string zoneId) {
		availableVideos.Add(zoneId);
		if (zones.Contains(zoneId)) {
			OnAdAvailabilityChange?.Invoke(true, zoneId);
		}
	}
}
