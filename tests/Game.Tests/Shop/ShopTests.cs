using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Prime31;
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using TapjoyUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
	public class ShopTests
	{
		// The game's start as far as the shop needs it: config, save manager and its save, the overlay's dialogs.
		static SaveGame Start()
		{
			var save = TestSupport.NewSave();
			OnlineDialogs.Reset();
			return save;
		}

		static void SetBalance(SaveGame save, CurrencyType type, int balance)
		{
			Currency currency = save.Currency.GetCurrency(type);
			if (currency.Balance > balance)
				currency.Spend(currency.Balance - balance, "test");
			else
				currency.AwardInGame(balance - currency.Balance, "test");
		}

		// A shop entry as a shop page's prefab holds it: under a canvas that takes input.
		static ShopDisplayItem Display(SaveGame save, string storeItemID)
		{
			var canvas = new GameObject("Shop", typeof(Canvas), typeof(GraphicRaycaster));
			var entry = new GameObject("Entry");
			entry.transform.SetParent(canvas.transform, false);
			var display = entry.AddComponent<ShopDisplayItem>();
			display.Price = new GameObject("Price").AddComponent<Text>();
			display.BuyButton = new GameObject("Buy").AddComponent<Button>();
			display.Initialize(save, null, TackleBox.Instance.Store.Get(storeItemID), "Shop");
			return display;
		}

		static List<IQueueableMessage> ShownMessages()
		{
			var shown = new List<IQueueableMessage>();
			NotificationCenter.DefaultCenter.AddObserver(note => shown.Add((IQueueableMessage)note.UserInfo[MessageQueue.MessageKey]), MessageQueue.WillDisplayMessageNotification);
			return shown;
		}

		[Fact]
		public void ARodIsBoughtWithEnoughCurrencyAndNotWithTooLittleAndAnInAppBundleStaysUnpaid()
		{
			var save = Start();
			SetBalance(save, CurrencyType.Basic, 150);
			int rods = save.Inventory["rod_spinner1"];
			int reels = save.Inventory["reel_spinner1"];
			int premium = save.Currency.Premium.Balance;
			var shown = ShownMessages();

			// The shop's rods page: the spinner family's rod offers its first tier.
			SceneLoadHelper.RunOnLoad(ShopController.LoadedNotification, save, ShopController.Settings());
			SceneManager.LoadScene("ShopHome");
			StandInEngine.Run(2);
			var shop = UnityEngine.Object.FindObjectOfType<ShopController>();
			shop.ShowRods();
			shop.Rods.Content.GetComponentInChildren<ShopDisplayItemRod>().Purchase();
			Assert.Equal(50, save.Currency.Basic.Balance);
			Assert.Equal(rods + 1, save.Inventory["rod_spinner1"]);
			Assert.Empty(shown);

			// The lines page at level 1 lists the family's lines, the one unlocked at level 2 with its level badge.
			shop.Home.transform.Find("Lines").GetComponent<Button>().onClick.Invoke();
			var lines = shop.Line.Content.GetComponentsInChildren<ShopDisplayItemFishingLine>();
			Assert.Equal(2, lines.Length);
			Assert.Equal(new[] { false, true }, lines.Select(line => line.Locked.activeSelf));
			Assert.Equal("LVL 2", lines[1].UnlockLevel.text);
			Assert.Equal(new[] { "ProMix Light: 4.00 lbs test", "ProMix Medium: 8.00 lbs test" }, lines.Select(line => line.Name.text + ": " + line.Description.text));

			// 100 needed, 50 held: the "not enough coins" offer, nothing spent or given.
			Display(save, "reel_spinner1").Purchase();
			StandInEngine.Step();
			Assert.IsType<PrefabDialogMessage>(Assert.Single(shown));
			Assert.Equal(50, save.Currency.Basic.Balance);
			Assert.Equal(reels, save.Inventory["reel_spinner1"]);

			// An in-app bundle shows its store price once billing has listed the products (as at the start); billing answers
			// unpaid: no gems, and the shop takes input again.
			IAP.Initialize();
			var gems = Display(save, "premium_small");
			Assert.Equal("$0.99", gems.Price.text);
			gems.Purchase();
			Assert.Equal(premium, save.Currency.Premium.Balance);
			Assert.True(gems.GetComponentInParent<GraphicRaycaster>().enabled);
		}

		static readonly RSA StoreKey = RSA.Create(2048);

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

		[Fact]
		public void AnUnconsumedPurchaseIsAppliedOnceWhenItsSignatureIsValid()
		{
			var save = Start();
			InAppPurchaseDatabase.PublicKey = Convert.ToBase64String(StoreKey.ExportSubjectPublicKeyInfo());
			// A valid and a forged purchase wait unconsumed; billing lists both products at the start.
			StoreItem gems = TackleBox.Instance.Store.Get("premium_small");
			StoreItem subscription = TackleBox.Instance.Store.Get("tipSheet90_subscription");
			GoogleIAB.TestSetPurchase(Paid(gems.ProductID, StoreKey));
			GoogleIAB.TestSetPurchase(Paid(subscription.ProductID, RSA.Create(2048)));
			try
			{
				IAP.Initialize();
				int premium = save.Currency.Premium.Balance;
				var subscriptionExpiry = save.Expirables.GetExpirationDate(TackleBox.Instance.Expirables.Get("tipSheet90"));

				// The main menu's check, answered yes; at the next one only the forged purchase is left.
				for (int round = 0; round < 2; round++)
				{
					LostIAPConsumer.CheckForUnconsumedInAppPurchases(save);
					StandInEngine.Step();
					TestSupport.Answer("Yes");
					StandInEngine.Run(2);
					// The forged purchase is refused with an alert.
					Assert.Equal("Could not verify purchase from signature", TestSupport.Alert().Message);
					TestSupport.Answer("OK");
					StandInEngine.Run(2);
				}

				Assert.Equal(premium + 50, save.Currency.Premium.Balance);
				Assert.Equal(subscriptionExpiry, save.Expirables.GetExpirationDate(TackleBox.Instance.Expirables.Get("tipSheet90")));
				Assert.True(save.Transactions.TransactionExists("order-" + gems.ProductID));
				Assert.False(save.Transactions.TransactionExists("order-" + subscription.ProductID));
				Assert.Equal(new[] { subscription.ProductID }, IAP.UnconsumedPurchases.Keys);
			}
			finally
			{
				// The billing stand-in's purchases and the store key are process-wide.
				GoogleIAB.consumeProduct(gems.ProductID);
				GoogleIAB.consumeProduct(subscription.ProductID);
				InAppPurchaseDatabase.PublicKey = null;
			}
		}

		[Fact]
		public void ALakeLicenceBoughtInTheShopMakesTheLakeAvailable()
		{
			var save = Start();
			Lake minnetonka = TackleBox.Instance.Lakes.Get("lakeMinnetonka");
			Assert.False(save.Lakes.HasLicenseForLake(minnetonka));
			SetBalance(save, CurrencyType.Basic, 250);

			Display(save, "minnetonkaLicense_week").Purchase();
			Assert.Equal(50, save.Currency.Basic.Balance);
			Assert.True(save.Lakes.HasLicenseForLake(minnetonka));
		}

		[Fact]
		public void TheTipSheetShowsTheWeeksBestLurePerLakeOnlyOnceBought()
		{
			var save = Start();
			save.GameData.Schedule.FreeTipSheetEarned = true;
			SetBalance(save, CurrencyType.Premium, 10);
			// Opening the globe offers the week's report at its sale price, asking first: declined, nothing is spent and the
			// offer is gone.
			save.GameData.Schedule.TipSheetDiscountAvailable = true;
			GameScenes.Register();
			SceneManager.LoadScene("GlobeMap");
			StandInEngine.Run(2);
			TestSupport.Answer("No");
			StandInEngine.Run(2);
			Assert.Equal(10, save.Currency.Premium.Balance);
			Assert.False(save.GameData.Schedule.TipSheetDiscountAvailable);
			int bought = 0;
			TipSheet.ShowTipSheet(save, GameTime.Now, () => bought++);
			StandInEngine.Step();
			var sheet = UnityEngine.Object.FindObjectOfType<TipSheet>();
			Assert.True(sheet.BuyPage.activeSelf);
			Assert.False(sheet.NormalPage.gameObject.activeSelf);

			// Bought: the page flips to the first lake.
			sheet.BuyTipSheet();
			Assert.Equal(1, bought);
			Assert.Equal(0, save.Currency.Premium.Balance);
			StandInEngine.Run((int)(1.1f / StandInEngine.FrameLength));
			Assert.True(sheet.NormalPage.gameObject.activeSelf);

			// The next lake (the ad page between is skipped: no ad configured).
			sheet.FlipRight();
			StandInEngine.Run((int)(1.1f / StandInEngine.FrameLength));
			WeeklyLakeBonus bonus = TackleBox.Instance.WeeklyLakeBonuses.GetFromLake("lakePowell", GameTime.Now);
			Assert.Equal(bonus.ReportText, sheet.NormalPage.Tip.text);
			Assert.Contains(TackleBox.Instance.Inventory.Get(bonus.LureID).Name, sheet.NormalPage.Tip.text);
			Assert.True(sheet.NormalPage.ViewLureButton.activeSelf);
		}

		[Fact]
		public void TheOfferwallItemOpensTheOfferWallAndATapjoyBalanceChangeBecomesPremiumCurrencyOnce()
		{
			// The game starts as the host starts it: it connects Tapjoy, and its offerwall handler asks for the balance.
			TestSupport.Reset();
			OnlineDialogs.Reset();
			SceneManager.LoadScene("GameSplashScene");
			StandInEngine.Run(2);
			var save = AldedexSaveManager.Instance.CurrentSaveGame;
			try
			{
				int premium = save.Currency.Premium.Balance;
				// The shop's offerwall item opens the offer wall, where an offer is completed.
				Assert.IsType<PurchaseResultSuccess>(TackleBox.Instance.Store.Get("offerwall").Purchase(save, "Shop"));
				Tapjoy.AwardCurrency(25);
				// The unchanged balance is asked again after 3 s.
				StandInEngine.Run((int)(4f / StandInEngine.FrameLength));
				Assert.Equal(premium + 25, save.Currency.Premium.Balance);
				Tapjoy.GetCurrencyBalance();
				Assert.Equal(premium + 25, save.Currency.Premium.Balance);
			}
			finally
			{
				// The offerwall account (process-wide) is back at 0 for the saves of later tests.
				Tapjoy.SpendCurrency(25);
				Tapjoy.GetCurrencyBalance();
				Tapjoy.OnGetCurrencyBalanceResponse -= AldedexSaveManager.Instance.SetTapjoyCurrency;
			}
		}
	}
}
