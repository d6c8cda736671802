namespace Rebar.Config {

	public static class InAppPurchase {
		public static class Notifications {
			/// <summary>
			/// Posted when the platform store lists a product; the sender is the IAPProduct.
			/// </summary>
			public const string InAppPurchaseProductLoaded = "InAppPurchaseProductLoaded";
		}
	}

	public enum PurchaseResolutionType {
		Success,
		Failure,
		Cancelled,
		InvalidProduct
	}

	/// <summary>
	/// A purchase that something other than the store screen offered (an ad), to be resolved once.
	/// </summary>
	public interface ICustomInAppPurchase {
		string ProductId { get; }
		void RecordResolution(PurchaseResolutionType resolution);
	}

	public interface ICustomInAppPurchaseProcessor {
		void ProcessInAppPurchase(ICustomInAppPurchase purchase);
	}
}
