// Stand-in for Prime31's GoogleSkuInfo (a Google Play product's details as the billing plugin reports them).
namespace Prime31 {
	public class GoogleSkuInfo {
		public string productId { get; set; }
		public string title { get; set; }
		public string description { get; set; }
		/// <summary>The store's formatted price, e.g. "$0.99".</summary>
		public string price { get; set; }
		public long priceAmountMicros { get; set; }
		public string priceCurrencyCode { get; set; }
		public string type { get; set; }
	}
}
