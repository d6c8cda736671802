using System.Collections.Generic;

namespace Rebar.Sauron {
	/// <summary>
	/// AdMob banners are not bundled (only its interstitials and rewarded videos are), so every load
	/// fails at once and is not retried.
	/// </summary>
	public class AdMobBannerAdapter : BannerAdAdapter {
		internal AdMobBannerAdapter(Dictionary<string, object> config) : base(config) {
		}

		public override string Type { get { return "AdMob"; } }

		internal override void LoadAd(int maxWidth, int maxHeight) {
			FailedToLoadAd("AdMob banners are not included", true, AdLoadFailureType.AdditionalFail);
		}
	}
}
