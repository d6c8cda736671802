using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config {

	/// <summary>
	/// Something the store sells: for "price" of the "currency" (basic or premium), or, with an
	/// "iapID", for money through the platform's billing. "item" names the inventory item it sells,
	/// "tags" its shop sections, "unlocked" the configuration value telling whether it is unlocked
	/// (default "Unlock."+id), "hidden" an expression that hides it.
	/// </summary>
	public class StoreItem : Item {

		public static IPurchaseResultFactory PurchaseResultFactory = new DefaultPurchaseResultFactory();

		readonly ConfigurationFile config;
		readonly EvaluatorFunc<double> hidden;

		public StoreItem(ConfigurationFile config, Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
			this.config = config;
			Price = dict.GetValueType("price", 0);
			CurrencyType currency;
			if (Enum.TryParse(dict.Get("currency", string.Empty), true, out currency)) {
				VirtualCurrency = currency;
			}
			ProductID = dict.Get("iapID", (string)null);
			PrimaryInventoryItem = dict.Get("item", (string)null);
			UnlockedVariable = dict.Get("unlocked", "Unlock." + ID);
			List<object> tags = dict.GetList("tags");
			Tags = tags == null ? new string[0] : tags.Select(e => e.ToString()).ToArray();
			bool constant;
			hidden = ExpressionParser.ParseInfixToFunction<double>(dict.Get("hidden", (string)null), out constant);
		}

		public int Price { get; private set; }
		public CurrencyType? VirtualCurrency { get; private set; }
		public string ProductID { get; private set; }

		/// <summary>
		/// The billing product of ProductID once the platform store has listed it.
		/// </summary>
		public IAPProduct Product { get; set; }

		public string PrimaryInventoryItem { get; private set; }
		public string UnlockedVariable { get; private set; }
		public string[] Tags { get; private set; }

		public bool HasTag(string tag) {
			return Tags.Contains(tag);
		}

		/// <summary>
		/// An in-app item whose product the platform store has not listed cannot be bought.
		/// </summary>
		public bool HasInvalidProduct() {
			return ProductID != null && Product == null;
		}

		public string DisplayPrice {
			get {
				if (ProductID != null) {
					return Product != null ? Product.Price : string.Empty;
				}
				return VirtualCurrency.HasValue ? VirtualCurrency.Value.ToString(Price) : string.Empty;
			}
		}

		/// <summary>
		/// Unlocked unless the UnlockedVariable value is false (0). Without a context, the save's
		/// values are the context.
		/// </summary>
		public virtual bool GetUnlocked(ISaveGameBase saveGame = null, EvaluatorVariables context = null) {
			return config.GetBoolValue(UnlockedVariable, Context(saveGame, context), true);
		}

		public virtual bool GetHidden(ISaveGameBase saveGame = null, EvaluatorVariables context = null) {
			return hidden != null && hidden(Context(saveGame, context)).IsNonZero();
		}

		static EvaluatorVariables Context(ISaveGameBase saveGame, EvaluatorVariables context) {
			if (context == null && saveGame != null) {
				context = new EvaluatorVariables();
				saveGame.AddToContext(context);
			}
			return context;
		}

		public bool CanPurchase(ISaveGameBase saveGame, EvaluatorVariables context = null) {
			return GetUnlocked(saveGame, context) && !GetHidden(saveGame, context);
		}

		public bool IsAffordable(ISaveGameBase saveGame) {
			return !VirtualCurrency.HasValue || saveGame.Currency.GetCurrency(VirtualCurrency.Value).Balance >= Price;
		}

		/// <summary>
		/// A locked or hidden item gives the invalid result. In-app items are paid through the
		/// platform's billing (IAP).
		/// </summary>
		public virtual IPurchaseResult Purchase(ISaveGameBase saveGame, string source, int quantity = 1, EvaluatorVariables context = null) {
			if (!CanPurchase(saveGame, context)) {
				return PurchaseResultFactory.CreateInvalidPurchaseResult();
			}
			if (ProductID != null) {
				return IAP.Purchase(this, saveGame, transaction => AwardGoods(saveGame, quantity, transaction));
			}
			return ExecutePurchase(saveGame, source, quantity);
		}

		/// <summary>
		/// Spends Price times quantity of the currency, then awards the goods; a short balance
		/// spends nothing and gives the failure result with the shortage.
		/// </summary>
		protected virtual IPurchaseResult ExecutePurchase(ISaveGameBase saveGame, string source, int quantity) {
			int cost = Price * quantity;
			if (VirtualCurrency.HasValue && cost > 0) {
				Currency currency = saveGame.Currency.GetCurrency(VirtualCurrency.Value);
				if (!currency.Spend(cost, source)) {
					return PurchaseResultFactory.CreateFailurePurchaseResult(VirtualCurrency.Value, cost - currency.Balance, source);
				}
			}
			AwardGoods(saveGame, quantity);
			return PurchaseResultFactory.CreateSuccessPurchaseResult();
		}

		protected virtual void AwardGoods(ISaveGameBase saveGame, int quantity, TransactionData transaction = null) {
			if (PrimaryInventoryItem != null) {
				saveGame.Inventory.AwardInGame(PrimaryInventoryItem, quantity);
			}
		}
	}

	/// <summary>
	/// Sells the awards of "contents" (an award dictionary), once per unit bought.
	/// </summary>
	public class StoreItemBundle : StoreItem {

		readonly Dictionary<string, object> contentsDefinition;
		AwardData contents;

		public StoreItemBundle(ConfigurationFile config, Dictionary<string, object> dict, int sortOrder) : base(config, dict, sortOrder) {
			contentsDefinition = dict.GetChildDictionary("contents") ?? new Dictionary<string, object>();
		}

		/// <summary>
		/// Parsed on first use, so the game's award parser is in place by then.
		/// </summary>
		public AwardData Contents {
			get {
				if (contents == null) {
					contents = AwardDataParser.Instance.ConstructFromDictionary(contentsDefinition);
				}
				return contents;
			}
		}

		protected override void AwardGoods(ISaveGameBase saveGame, int quantity, TransactionData transaction = null) {
			for (int i = 0; i < quantity; i++) {
				Contents.ApplyAwards(saveGame, "Store");
			}
		}
	}
}
