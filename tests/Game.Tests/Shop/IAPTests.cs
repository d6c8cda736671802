using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Prime31;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using UnityEngine;
using Xunit;

namespace Tests
{
	public class IAPTests
	{
		class Config : ConfigurationFile
		{
			public Config(Dictionary<string, object> root) : base(root) { }
		}
		class Data : GameDataBase { }
		class Transactions : MergedTransactionDataBase { }
		class Main : MainDataBase<Data, Transactions>
		{
			public Main() : base(new IdentityData(), new Metadata(), new Data(), new Transactions()) { }
		}
		class Promo : PromoCodeRedeemer
		{
			protected override string PromoCodeURLPrefix { get { return string.Empty; } }
			protected override void ClaimPromoCodes() { }
			protected override void DisplayErrorMesssage(PromoCodeResult result) { }
		}
		class Save : SaveGameBase<Main, Data, Transactions, Promo>
		{
			public Save() : base(new Data(), new IdentityData(), new Transactions()) { }
		}

		static readonly RSA StoreKey = RSA.Create(2048);

		// The store sells product `sku` as item "gems"; the billing key is the store's public key.
		static Save Start(string sku)
		{
			StandInEngine.Reset();
			string json = "{\"store\": [{\"id\": \"gems\", \"iapID\": \"" + sku + "\", \"item\": \"gems_x\"}]}";
			ConfigurationFile.Instance = new Config(new JSONConfigurationFileReader().Read(Encoding.UTF8.GetBytes(json)));
			InAppPurchaseDatabase.PublicKey = Convert.ToBase64String(StoreKey.ExportSubjectPublicKeyInfo());
			return new Save();
		}

		// A paid purchase as Google Play reports it, signed by `signer`.
		static GooglePurchase Paid(string sku, RSA signer)
		{
			string json = "{\"orderId\": \"order-" + sku + "\", \"productId\": \"" + sku + "\"}";
			return new GooglePurchase
			{
				productId = sku,
				orderId = "order-" + sku,
				purchaseToken = new string('t', 120),
				originalJson = json,
				signature = Convert.ToBase64String(signer.SignData(Encoding.UTF8.GetBytes(json), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
			};
		}

		static List<string> BuyTwice(Save save)
		{
			var results = new List<string>();
			for (int i = 0; i < 2; i++)
			{
				ConfigurationFile.Instance.Store.Get("gems").Purchase(save, "test").HandlePurchaseResult(save,
					() => results.Add("paid"), () => results.Add("failed"), () => results.Add("cancelled"));
			}
			return results;
		}

		[Fact]
		public void AnUnconsumedPurchaseWithAValidSignatureIsAppliedOnceAndConsumed()
		{
			var save = Start("com.example.gems.valid");
			GoogleIAB.TestSetPurchase(Paid("com.example.gems.valid", StoreKey));
			IAP.Initialize();
			Assert.True(IAP.IsUnconsumedPurchasesInitialized);
			Assert.True(IAP.UnconsumedPurchases.ContainsKey("com.example.gems.valid"));

			// The second time billing answers unpaid: the purchase was consumed.
			Assert.Equal(new[] { "paid", "failed" }, BuyTwice(save));
			Assert.Equal(1, save.Inventory["gems_x"]);
			Assert.True(save.TransactionsBase.TransactionExists("order-com.example.gems.valid"));
			Assert.False(IAP.UnconsumedPurchases.ContainsKey("com.example.gems.valid"));
		}

		[Fact]
		public void APurchaseWithABadSignatureIsNotApplied()
		{
			var save = Start("com.example.gems.forged");
			GoogleIAB.TestSetPurchase(Paid("com.example.gems.forged", RSA.Create(2048)));
			IAP.Initialize();

			Assert.Equal(new[] { "failed", "failed" }, BuyTwice(save));
			Assert.Equal(0, save.Inventory["gems_x"]);
			Assert.False(save.TransactionsBase.TransactionExists("order-com.example.gems.forged"));
			Assert.True(IAP.UnconsumedPurchases.ContainsKey("com.example.gems.forged"));
		}
	}
}
