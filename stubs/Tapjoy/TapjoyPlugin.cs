// Stand-in for the legacy Tapjoy Unity plugin's global types (TapjoyPlugin, TapjoyEvent, TapjoyEventRequest).
/// <summary>The legacy plugin's entry point; only its offer wall is called.</summary>
public static class TapjoyPlugin {
	/// <summary>The offer wall is a page of the Tapjoy service; nobody completes an offer, so nothing is earned.</summary>
	public static void ShowOffers() {
	}
}

/// <summary>A legacy Tapjoy event; the game names it only in an interface signature.</summary>
public class TapjoyEvent {
}

/// <summary>A legacy Tapjoy event's request for an action; the game names it only in an interface signature.</summary>
public class TapjoyEventRequest {
}
