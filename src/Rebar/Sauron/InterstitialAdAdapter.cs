using Rebar.Util;
using System.Collections.Generic;

namespace Rebar.Sauron {
	/// <summary>
	/// A full-screen ad network. Its ad point asks it to load one ad and later to show it.
	/// </summary>
	public abstract class InterstitialAdAdapter : AdAdapter {
		protected InterstitialAdAdapter(Dictionary<string, object> config) : base(config) {
		}

		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Interstitial; } }

		internal abstract void LoadAd();

		protected abstract void ShowInterstitial();

		/// <summary>
		/// Showing uses the loaded ad up, so AdReady is cleared first.
		/// </summary>
		internal void Show() {
			AdReady = false;
			ShowInterstitial();
		}

		/// <summary>
		/// As the string version: a key with the "Android" suffix wins over the plain key.
		/// </summary>
		protected T GetConfigValue<T>(Dictionary<string, object> config, string key, T defaultValue) {
			return config.Get<T>(key + "Android", config.Get<T>(key, defaultValue));
		}
	}
}
