using System;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using Rebar.Analytics;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar {

	/// <summary>
	/// In-app purchases through Google Play billing. A paid purchase stays owned until it is
	/// consumed; it is consumed only after its signature was checked and its goods were given.
	/// </summary>
	public static class IAP {

		class PendingPurchase {
			public IDeferredPurchaseResult Result;
			public StoreItem Item;
			public ISaveGameBase SaveGame;
			public Action<TransactionData> AwardGoods;
		}

		static PendingPurchase pending;

		/// <summary>
		/// Paid purchases the store still owns, by product ID.
		/// </summary>
		public static readonly Dictionary<string, IAPPurchase> UnconsumedPurchases = new Dictionary<string, IAPPurchase>();
		public static bool IsUnconsumedPurchasesInitialized { get; private set; }
		public static event EventHandler UnconsumedPurchasesInitialized;

		static IAP() {
			GoogleIABManager.billingSupportedEvent += () => GoogleIAB.queryInventory(ConfigurationFile.Instance.Store.Where(e => e.ProductID != null).Select(e => e.ProductID).Distinct().ToArray());
			GoogleIABManager.queryInventorySucceededEvent += InventoryReceived;
			GoogleIABManager.purchaseSucceededEvent += purchase => Deliver(new IAPPurchase(purchase));
			GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
			GoogleIABManager.consumePurchaseSucceededEvent += purchase => UnconsumedPurchases.Remove(purchase.productId);
		}

		/// <summary>
		/// Connects billing once the configuration is loaded, then lists the store items' products
		/// and the purchases not yet consumed.
		/// </summary>
		public static void Initialize() {
			GoogleIAB.init(InAppPurchaseDatabase.PublicKey);
		}

		static void InventoryReceived(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
			foreach (GoogleSkuInfo sku in skus) {
				var product = new IAPProduct(sku);
				foreach (StoreItem item in ConfigurationFile.Instance.Store.Where(e => e.ProductID == product.ProductId)) {
					item.Product = product;
				}
				NotificationCenter.DefaultCenter.PostNotification(InAppPurchase.Notifications.InAppPurchaseProductLoaded, product);
			}
			UnconsumedPurchases.Clear();
			foreach (GooglePurchase purchase in purchases) {
				UnconsumedPurchases[purchase.productId] = new IAPPurchase(purchase);
			}
			IsUnconsumedPurchasesInitialized = true;
			if (UnconsumedPurchasesInitialized != null) {
				UnconsumedPurchasesInitialized(null, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Buys the item's product: a paid purchase of it that was never consumed is used first.
		/// awardGoods gives the goods; the transaction it gets is then kept in the save under the
		/// purchase's ID.
		/// </summary>
		internal static IPurchaseResult Purchase(StoreItem item, ISaveGameBase saveGame, Action<TransactionData> awardGoods) {
			var result = StoreItem.PurchaseResultFactory.CreateDeferredPurchaseResult();
			pending = new PendingPurchase { Result = result, Item = item, SaveGame = saveGame, AwardGoods = awardGoods };
			IAPPurchase owned;
			if (UnconsumedPurchases.TryGetValue(item.ProductID, out owned)) {
				Deliver(owned);
			} else {
				GoogleIAB.purchaseProduct(item.ProductID);
			}
			return result;
		}

		static void Deliver(IAPPurchase purchase) {
			PendingPurchase delivered = pending;
			pending = null;
			UnconsumedPurchases[purchase.ProductID] = purchase;
			SignatureVerificator.VerifyPurchase(purchase, () => {
				var transaction = new TransactionData(purchase.PurchaseID, GameTime.Now, new AwardData(), true);
				delivered.AwardGoods(transaction);
				delivered.SaveGame.TransactionsBase.AddTransaction(transaction);
				if (AbstractSaveManager.AbstractInstance != null && AbstractSaveManager.AbstractInstance.CurrentSaveGameBase == delivered.SaveGame) {
					AbstractSaveManager.AbstractInstance.SaveData();
				}
				AnalyticsManager.LogTransaction(purchase, delivered.Item.Product);
				consumePurchase(purchase);
				delivered.Result.Finish(DeferredPurchaseResultState.Success);
			}, error => delivered.Result.Finish(DeferredPurchaseResultState.Failure, error));
		}

		/// <summary>
		/// Any unpaid end, a cancel included, is a failure: the shop's buttons wait for success or
		/// failure.
		/// </summary>
		static void PurchaseFailed(string error, int response) {
			PendingPurchase failed = pending;
			pending = null;
			failed.Result.Finish(DeferredPurchaseResultState.Failure, error);
		}

		public static void consumePurchase(IAPPurchase purchase) {
			GoogleIAB.consumeProduct(purchase.ProductID);
		}
	}
}
