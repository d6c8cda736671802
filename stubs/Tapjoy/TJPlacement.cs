// Stand-in for the Tapjoy Unity SDK's placements (TapjoyUnity.TJPlacement): no content unless a test's own call makes some available.
using System.Collections.Generic;

namespace TapjoyUnity {
	/// <summary>
	/// A request answers success with no content (no fill) unless a test made content available for the
	/// placement's name. Shown content completes its video and is dismissed. Events are raised at once on
	/// the caller's (main) thread.
	/// </summary>
	public class TJPlacement {
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;

		static readonly List<string> availableContent = new List<string>();

		readonly string name;
		bool contentReady;

		TJPlacement(string name) {
			this.name = name;
		}

		public static TJPlacement CreatePlacement(string placementName) {
			return new TJPlacement(placementName);
		}

		public void RequestContent() {
			if (!Tapjoy.IsConnected) {
				OnRequestFailure?.Invoke(this, "Tapjoy is not connected");
				return;
			}
			contentReady = availableContent.Remove(name);
			OnRequestSuccess?.Invoke(this);
			if (contentReady) {
				OnContentReady?.Invoke(this);
			}
		}

		public bool IsContentAvailable() {
			return contentReady;
		}

		public bool IsContentReady() {
			return contentReady;
		}

		public void ShowContent() {
			if (!contentReady) {
				return;
			}
			contentReady = false;
			OnContentShow?.Invoke(this);
			Tapjoy.VideoComplete();
			OnContentDismiss?.Invoke(this);
		}

		// Test-only (not Tapjoy API): makes one piece of content available to the next request of this placement.
		public static void TestMakeContentAvailable(string placementName) {
			availableContent.Add(placementName);
		}
	}
}
