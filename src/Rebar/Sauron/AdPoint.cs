using Rebar.Util;
using System.Collections.Generic;
using System.Linq;

namespace Rebar.Sauron {
	/// <summary>
	/// A named place in the app that shows ads. Its app config entry, adPoints.&lt;name&gt;, lists
	/// under "configs" the ad networks to try, in order, each with a "type" and its own settings.
	/// Loading goes down that list until one adapter has an ad; a network that fails with
	/// DontRetry, or whose type has no adapter, is skipped until the config is refreshed.
	/// </summary>
	public abstract class AdPoint {
		public string AdPointName { get; private set; }

		protected AdAdapter CurrentAdapter { get; private set; }
		protected AdAdapter LoadingAdapter { get; private set; }
		private string loadingConfig;
		/// <summary> The largest banner this point takes; interstitial points leave them 0. </summary>
		protected int MaxWidth, MaxHeight;
		private readonly HashSet<string> invalidConfigs = new HashSet<string>();

		protected AdPoint(string adPointName) {
			AdPointName = adPointName;
			NotificationCenter.DefaultCenter.AddObserver(AdapterLoaded, AdAdapter.AdapterLoadedNotification);
			NotificationCenter.DefaultCenter.AddObserver(AdapterFailedToLoad, AdAdapter.AdapterFailedToLoadNotification);
			// Deferred, so that the manager has stored this point before any adapter reports back.
			ThreadingUtil.Instance.RunLater(RequestAd);
		}

		public Dictionary<string, object> GetConfigDict() {
			return Sauron.Instance.GetConfig(false).GetChildDictionary("adPoints", AdPointName);
		}

		protected List<string> ConfigNames() {
			var configs = GetConfigDict().GetChildDictionary("configs");
			return configs == null ? new List<string>() : configs.Keys.ToList();
		}

		protected IEnumerable<string> ValidConfigNames() {
			return ConfigNames().Where(e => !invalidConfigs.Contains(e));
		}

		public void AppConfigRefreshed() {
			invalidConfigs.Clear();
			RequestAd();
		}

		/// <summary>
		/// The ad manager passes true when the app resumes; a point holding no ad then asks again.
		/// </summary>
		public void HandleOnApplicationPauseEvent(bool resumed) {
			if (resumed) {
				RequestAd();
			}
		}

		/// <summary>
		/// Nothing happens while a load runs or an ad is ready.
		/// </summary>
		protected void RequestAd() {
			if (LoadingAdapter == null && (CurrentAdapter == null || !CurrentAdapter.AdReady)) {
				LoadFrom(0);
			}
		}

		protected abstract bool Fits(AdAdapter adapter);

		protected virtual void AdLoaded() {
		}

		protected virtual void NoAdLoaded() {
		}

		private void LoadFrom(int index) {
			var names = ConfigNames();
			var configs = GetConfigDict().GetChildDictionary("configs");
			for (; index < names.Count; index++) {
				if (invalidConfigs.Contains(names[index])) {
					continue;
				}
				var config = configs.GetChildDictionary(names[index]);
				var adapter = config == null ? null : AdManager.Instance.GetAdapter(this, config.Get("type", string.Empty), config);
				if (adapter == null || !Fits(adapter)) {
					invalidConfigs.Add(names[index]);
					continue;
				}
				LoadingAdapter = adapter;
				loadingConfig = names[index];
				// An adapter shared with another point may hold an ad already.
				if (adapter.AdReady) {
					Loaded();
				} else {
					adapter.EnsureAdLoading(MaxWidth, MaxHeight);
				}
				return;
			}
			LoadingAdapter = null;
			NoAdLoaded();
		}

		private void Loaded() {
			CurrentAdapter = LoadingAdapter;
			LoadingAdapter = null;
			AdLoaded();
		}

		private void AdapterLoaded(Notification note) {
			if (LoadingAdapter != null && note.Sender == LoadingAdapter) {
				Loaded();
			}
		}

		private void AdapterFailedToLoad(Notification note) {
			if (LoadingAdapter != null && note.Sender == LoadingAdapter) {
				if (note.UserInfo.Get(AdAdapter.DontRetryKey, false)) {
					invalidConfigs.Add(loadingConfig);
				}
				LoadFrom(ConfigNames().IndexOf(loadingConfig) + 1);
			}
		}
	}
}
