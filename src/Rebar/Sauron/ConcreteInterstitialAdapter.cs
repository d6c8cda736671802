using System.Collections.Generic;

namespace Rebar.Sauron {
	/// <summary>
	/// Concrete ads are not bundled, so every load fails at once and is not retried.
	/// </summary>
	public class ConcreteInterstitialAdapter : InterstitialAdAdapter {
		internal ConcreteInterstitialAdapter(Dictionary<string, object> config, AdPoint adPoint) : base(config) {
		}

		public override string Type { get { return "ConcreteAdInterstitial"; } }

		internal override void LoadAd() {
			FailedToLoadAd("Concrete ads are not included", true, AdLoadFailureType.AdditionalFail);
		}

		protected override void ShowInterstitial() {
		}
	}
}
