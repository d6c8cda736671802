// Stand-in for the Adjust SDK for Unity (com.adjust.sdk): tracked events are kept in a local queue; nothing calls the network.
using System.Collections.Generic;

namespace com.adjust.sdk {
	public class AdjustEvent {
		internal readonly string eventToken;
		internal readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();

		public AdjustEvent(string eventToken) {
			this.eventToken = eventToken;
		}

		/// <summary>A later value for the same key replaces the earlier one.</summary>
		public void addCallbackParameter(string key, string value) {
			callbackParameters[key] = value;
		}
	}

	public static class Adjust {
		static readonly List<(string EventToken, IReadOnlyDictionary<string, string> CallbackParameters)> tracked = new List<(string, IReadOnlyDictionary<string, string>)>();

		public static void trackEvent(AdjustEvent adjustEvent) {
			tracked.Add((adjustEvent.eventToken, new Dictionary<string, string>(adjustEvent.callbackParameters)));
		}

		// Test-only (not Adjust API): the events tracked so far, in order, with their callback parameters.
		public static IReadOnlyList<(string EventToken, IReadOnlyDictionary<string, string> CallbackParameters)> TestTrackedEvents() {
			return tracked.AsReadOnly();
		}
	}
}
