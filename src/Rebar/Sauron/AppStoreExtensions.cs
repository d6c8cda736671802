namespace Rebar.Sauron
{
	using Rebar.Util;
	using UnityEngine;

	public static class AppStoreExtensions
	{

		/// <summary>
		/// Unlisted values give null.
		/// </summary>
		public static string GetStoreName(this AppStore store)
		{
			switch(store)
			{
				case AppStore.Google:
					return "google";
				case AppStore.Amazon:
					return "amazon";
				case AppStore.Generic:
					return "generic";
				case AppStore.Fuhu:
					return "fuhu";
				case AppStore.Apple:
					return "apple";
				default:
					return null;
			}
		}

		/**
		 * @param identifier
		 * 			Specify the identifier to open up, in the case of Google and Amazon, this will be the bundleIdentifier
		 * 			and in the case of Apple, this will be their appleId. If null, the internally stored values will be used
		 * 			if found in the Sauron config file.
		 */
		public static void OpenStore(this AppStore store, string identifier = null)
		{
			string URL = null;
			// An empty identifier counts as missing, so the defaults below apply.
			if(string.IsNullOrEmpty(identifier)) {
				identifier = null;
			}
			switch (store)
			{
				case AppStore.Google:
					// Google and Amazon default to the bundle identifier, and Apple defaults to
					// the configured AppleID.
					URL = ("market://details?id=" + (identifier ?? Application.bundleIdentifier));
					break;
				case AppStore.Amazon:
					URL = ("http://www.amazon.com/gp/mas/dl/android?p=" + (identifier ?? Application.bundleIdentifier));
					break;
				case AppStore.Apple:
					URL = ("http://itunes.apple.com/us/app/id" + (identifier ?? Sauron.Instance.AppleID) + "?mt=8");
					break;
				// Generic, Fuhu and any other store build no URL, so nothing opens.
				default:
					break;
			}
			if(URL != null) {
				ApplicationUtils.OpenURL(URL);
			}

		}

	}
}
