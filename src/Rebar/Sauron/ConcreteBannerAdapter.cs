using System.Collections.Generic;

namespace Rebar.Sauron {
	/// <summary>
	/// Concrete ads are not bundled, so every load fails at once and is not retried.
	/// </summary>
	public class ConcreteBannerAdapter : BannerAdAdapter {
		internal ConcreteBannerAdapter(Dictionary<string, object> config, AdPoint adPoint) : base(config) {
		}

		public override string Type { get { return "ConcreteAd"; } }

		internal override void LoadAd(int maxWidth, int maxHeight) {
			FailedToLoadAd("Concrete ads are not included", true, AdLoadFailureType.AdditionalFail);
		}
	}
}
