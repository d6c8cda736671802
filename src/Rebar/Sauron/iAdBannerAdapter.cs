using System.Collections.Generic;

namespace Rebar.Sauron {
	/// <summary>
	/// iAd exists only on iOS, so on this platform every load fails at once and is not retried.
	/// </summary>
	public class iAdBannerAdapter : BannerAdAdapter {
		internal iAdBannerAdapter(Dictionary<string, object> config) : base(config) {
		}

		public override string Type { get { return "iAd"; } }

		internal override void LoadAd(int maxWidth, int maxHeight) {
			FailedToLoadAd("iAd is only available on iOS", true, AdLoadFailureType.AdditionalFail);
		}
	}
}
