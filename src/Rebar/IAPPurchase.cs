/*
 * Holds one store purchase. The four-string constructor sets only the common fields. The
 * GooglePurchase constructor maps orderId to PurchaseID, purchaseToken to Receipt and
 * developerPayload to Payload, and keeps the original JSON and signature that SignatureVerificator
 * checks.
 */
using Prime31;
using UnityEngine;
using Rebar.Analytics;
using Rebar.Util;

namespace Rebar {
	public class IAPPurchase {

		public IAPPurchase( string productID, string purchaseID, string receipt, string payload ) {
			ProductID = productID;
			PurchaseID = purchaseID;
			Receipt = receipt;
			Payload = payload;
		}
		
		public IAPPurchase( GooglePurchase nativePurchase ) {
			ProductID = nativePurchase.productId;
			PurchaseID = nativePurchase.orderId;
			Receipt = nativePurchase.purchaseToken;
			Payload = nativePurchase.developerPayload;
			GoogleOriginalJSON = nativePurchase.originalJson;
			GoogleSignature = nativePurchase.signature;
		}

		public string ProductID { get; private set; }
		public string PurchaseID { get; private set; }
		public string Receipt { get; private set; }
		public string Payload { get; private set; }
		/// <summary>
		/// Stays null unless the purchase was built from a GooglePurchase.
		/// </summary>
		public string GoogleOriginalJSON { get; private set; }
		public string GoogleSignature { get; private set; }
		
		public override string ToString() {
			// Leaves out the Google JSON and signature.
			return string.Format("[IAPPurchase: ProductID={0}, PurchaseID={1}, Receipt={2}, Payload={3}]", ProductID, PurchaseID, Receipt, Payload);
		}
		
	}

}
