using System.Collections.Generic;

namespace Rebar.Sauron {
	/// <summary>
	/// A banner network: loads a banner no larger than its ad point's size.
	/// </summary>
	public abstract class BannerAdAdapter : AdAdapter {
		protected BannerAdAdapter(Dictionary<string, object> config) : base(config) {
		}

		public override AnalyticsAdCategory CurrentAdCategory { get { return AnalyticsAdCategory.Banner; } }

		internal abstract void LoadAd(int maxWidth, int maxHeight);
	}
}
