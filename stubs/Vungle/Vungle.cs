// Stand-in for the Vungle Unity plugin (global Vungle, AdFinishedEventArgs): no ad is available unless a test's own call makes one available; nothing calls the network.
using System;
using System.Collections.Generic;

public class AdFinishedEventArgs : EventArgs {
	public bool IsCompletedView { get; set; }
}

/// <summary>
/// Reports whether an ad is playable when initialized and when a test makes an ad available; a played ad
/// starts and finishes as a completed view. Events are raised at once on the caller's (main) thread.
/// </summary>
public static class Vungle {
	public static event Action<bool> adPlayableEvent;
	public static event Action onAdStartedEvent;
	public static event Action<AdFinishedEventArgs> onAdFinishedEvent;

	static bool initialized;
	static int availableAds;

	public static void init(string androidAppId, string iosAppId, string winAppId) {
		initialized = true;
		adPlayableEvent?.Invoke(isAdvertAvailable());
	}

	public static bool isAdvertAvailable() {
		return initialized && availableAds > 0;
	}

	/// <summary>Without an available ad it finishes at once, not viewed.</summary>
	public static void playAdWithOptions(Dictionary<string, object> options) {
		if (!isAdvertAvailable()) {
			onAdFinishedEvent?.Invoke(new AdFinishedEventArgs { IsCompletedView = false });
			return;
		}
		availableAds--;
		onAdStartedEvent?.Invoke();
		onAdFinishedEvent?.Invoke(new AdFinishedEventArgs { IsCompletedView = true });
	}

	// Test-only (not Vungle API): makes one ad available.
	public static void TestMakeAdAvailable() {
		availableAds++;
		if (initialized) {
			adPlayableEvent?.Invoke(true);
		}
	}
}
