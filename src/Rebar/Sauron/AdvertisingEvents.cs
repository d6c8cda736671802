using System;

namespace Rebar.Sauron {
	/// <summary>
	/// Runs the app actions that ads, inbox messages and the ticker carry, written "Type:info"
	/// (e.g. "ViewShop:lure_pack"). The app's listeners get the first say; a "ShowInterstitial"
	/// action that none of them handled shows that ad point's interstitial.
	/// </summary>
	public class AdvertisingEvents {
		public class AdvertisingAppEventArgs : EventArgs {
			public string ActionType { get; private set; }
			public string ActionInfo { get; private set; }
			public object SourceObject { get; private set; }
			public bool Handled { get; set; }

			public AdvertisingAppEventArgs(string actionType, string actionInfo, object sourceObject) {
				ActionType = actionType;
				ActionInfo = actionInfo;
				SourceObject = sourceObject;
			}
		}

		public static AdvertisingEvents Instance { get; } = new AdvertisingEvents();

		public event EventHandler<AdvertisingAppEventArgs> AppAction;

		/// <summary>
		/// Text before the first ':' is the type and the rest the info; without a ':' all of it is
		/// the type and the info is empty.
		/// </summary>
		public void ParseAdvertisingAction(string action, out string type, out string info) {
			action = action ?? string.Empty;
			int colon = action.IndexOf(':');
			type = colon < 0 ? action : action.Substring(0, colon);
			info = colon < 0 ? string.Empty : action.Substring(colon + 1);
		}

		/// <summary>
		/// True when the action was acted on.
		/// </summary>
		public bool ActivateAdvertisingAction(object source, string action) {
			string type, info;
			ParseAdvertisingAction(action, out type, out info);
			var args = new AdvertisingAppEventArgs(type, info, source);
			if (AppAction != null) {
				AppAction(this, args);
			}
			if (!args.Handled && type == "ShowInterstitial" && AdManager.Instance != null) {
				AdManager.Instance.ShowInterstitial(info, null, true, true);
				args.Handled = true;
			}
			return args.Handled;
		}
	}
}
