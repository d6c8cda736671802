namespace Rebar.Sauron {
	/// <summary>
	/// A banner ad point: loads a banner no larger than its size from its configured networks.
	/// </summary>
	public class BannerAdPoint : AdPoint {
		public BannerAdPoint(string adPointName, int maxWidth, int maxHeight) : base(adPointName) {
			MaxWidth = maxWidth;
			MaxHeight = maxHeight;
		}

		protected override bool Fits(AdAdapter adapter) {
			return adapter is BannerAdAdapter;
		}
	}
}
