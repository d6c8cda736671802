// Stand-in for Prime31's GooglePurchase (a Google Play purchase as the billing plugin reports it).
namespace Prime31 {
	public class GooglePurchase {
		public string productId { get; set; }
		public string orderId { get; set; }
		public string purchaseToken { get; set; }
		public string developerPayload { get; set; }
		/// <summary>The purchase JSON that Google Play signed.</summary>
		public string originalJson { get; set; }
		/// <summary>Base64 signature of originalJson.</summary>
		public string signature { get; set; }
	}
}
