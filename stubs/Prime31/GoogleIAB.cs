// Stand-in for Prime31's Google in-app billing plugin (GoogleIAB, GoogleIABManager): a local store that answers unpaid; nothing calls the network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Prime31 {
	/// <summary>
	/// Billing calls complete at once and raise their GoogleIABManager events on the caller's (main) thread.
	/// Product details come from the product list beside it (Prime31/products.json in the build output);
	/// nothing is owned, so no purchase succeeds, unless a test's own TestSetPurchase put a paid purchase in the store.
	/// </summary>
	public static class GoogleIAB {
		// Google Play's response code for a purchase that was not paid (user cancelled).
		const int ResponseUserCanceled = 1;

		static readonly List<GooglePurchase> owned = new List<GooglePurchase>();

		public static void init(string publicKey) {
			GoogleIABManager.BillingSupported();
		}

		/// <summary>Answers the owned (unconsumed) purchases and the details of the asked SKUs that the product list holds.</summary>
		public static void queryInventory(string[] skus) {
			string file = Path.Combine(AppContext.BaseDirectory, "Prime31", "products.json");
			var products = File.Exists(file) ? JsonSerializer.Deserialize<List<GoogleSkuInfo>>(File.ReadAllText(file)) : new List<GoogleSkuInfo>();
			GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(owned), products.FindAll(p => Array.IndexOf(skus, p.productId) >= 0));
		}

		/// <summary>Succeeds only with a purchase that a test set for this SKU; otherwise it fails unpaid.</summary>
		public static void purchaseProduct(string sku, string developerPayload = "") {
			GooglePurchase purchase = owned.Find(p => p.productId == sku);
			if (purchase != null) {
				GoogleIABManager.PurchaseSucceeded(purchase);
			} else {
				GoogleIABManager.PurchaseFailed("Purchase of " + sku + " was not paid", ResponseUserCanceled);
			}
		}

		public static void consumeProduct(string sku) {
			GooglePurchase purchase = owned.Find(p => p.productId == sku);
			if (purchase != null) {
				owned.Remove(purchase);
				GoogleIABManager.ConsumePurchaseSucceeded(purchase);
			} else {
				GoogleIABManager.ConsumePurchaseFailed("Item not owned: " + sku);
			}
		}

		// Test-only (not Prime31 API): a test's own paid purchase, owned until it is consumed.
		public static void TestSetPurchase(GooglePurchase purchase) {
			owned.Add(purchase);
		}
	}

	public static class GoogleIABManager {
		public static event Action billingSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		/// <summary>Error message and Google Play response code.</summary>
		public static event Action<string, int> purchaseFailedEvent;
		public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;

		internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
		internal static void QueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(purchases, skus); }
		internal static void PurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
		internal static void PurchaseFailed(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
		internal static void ConsumePurchaseSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
		internal static void ConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
	}
}
