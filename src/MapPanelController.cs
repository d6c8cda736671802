/*
 * Fills a lake detail panel from the save game and store data. It loads the lake's map icon
 * asynchronously and picks one of three states: locked with an unlock level and price, licensed
 * with an expiry countdown, or unlicensed with a permit price, buy button and optional watch-video
 * button. It then shows the lake's current weather, water condition and fish names. `Initialize`
 * must run before any button handler, because every handler reads the `lake` it stores. Finishing
 * the licence countdown, buying the unlock, or completing the video calls `Initialize` again so
 * the panel reflects the new save state.
 */
using UnityEngine;
using System;
using System.Linq;
using UnityEngine.UI;
using Rebar.Saving;
using Rebar.Sauron.TeamPlay;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using Object = UnityEngine.Object;

public class MapPanelController : MonoBehaviour
{
	public GameTypeSelector Owner;
	public GameObject PurchasePermit;
	public Text Price;
	public Text PriceOnSale;
	public Text PriceOnSaleRegularPrice;
	public GameObject PermitExpiring;
	public CountdownTimer ExpirationTimer;
	public SaleBanner UnlockSaleBanner;
	public SaleBanner PermitSaleBanner;
	
	public GameObject LakeLocked;
	public Text UnlockLevel;
	public Text UnlockPrice;
	public GameObject BuyButton;
	public GameObject BuyOnSaleButton;
	public GameObject WatchButton;
	
	public Text[] FishLabels;
	public Text[] FishBullets;
	
	public Text WeatherCondition;
	public Text WaterCondition;

	public Image MapIcon;
	
	Lake lake;
	
	public void Initialize(Lake selectedLake)
	{
		lake = selectedLake;
		
		// The icon stays hidden until the asynchronous load hands back a sprite.
		MapIcon.gameObject.SetActive(false);

		selectedLake.LoadLakeMapIcon((sprite) =>
		{
			// The callback can arrive after this Image has been destroyed; a destroyed Unity
			// object tests false here, so the callback then does nothing.
			if (MapIcon)
			{
				MapIcon.gameObject.SetActive(true);
				MapIcon.sprite = sprite;
			}
		});
		
		// The licence is only checked for unlocked lakes, which makes exactly one of
		// `PurchasePermit`, `PermitExpiring` and `LakeLocked` active below.
		bool isLocked = Owner.Owner.SaveGame.Lakes.GetLakeStatus(lake) == LakeData.LocationStatus.Locked;
		bool hasLicense = !isLocked && Owner.Owner.SaveGame.Lakes.HasLicenseForLake(lake);

		PurchasePermit.SetActive(!isLocked && !hasLicense);
		PermitExpiring.SetActive(hasLicense);
		LakeLocked.SetActive(isLocked);
		
		if (isLocked)
		{
			// The shown unlock level comes from the lake's first location only.
			UnlockLevel.text = "LVL " + lake.GetLocations()[0].UnlockLevel;
		
			StoreItem item = TackleBox.Instance.Store.Get(lake.PermanentUnlockID);
			// The price text is written only for an item that is unlocked and not hidden. The
			// price container is still shown whenever the item exists, so in the other cases it
			// keeps whatever text it already had.
			if (item != null && item.GetUnlocked(Owner.Owner.SaveGame) && !item.GetHidden(Owner.Owner.SaveGame))
			{
				UnlockPrice.text = item.DisplayPrice;
			}
			UnlockPrice.transform.parent.gameObject.SetActive(item != null);
			UnlockSaleBanner.Initialize(item);
		}
		else if (hasLicense)
		{
			// The timer counts to the licence expiry. When it finishes, the handler hooked in
			// `Start` rebuilds the panel, which then reads the lake's new status.
			ExpirationTimer.ToDate = Owner.Owner.SaveGame.Lakes.ExpirationDateForLakeLicense(lake);
			ExpirationTimer.RelatedExpirable = Owner.Owner.SaveGame.Lakes.ActiveLicenseIDForLake(lake);
		}
		else
		{
			var purchaseItem = lake.License.GetStoreItem();
			PermitSaleBanner.Initialize(purchaseItem);
			
			// Only bundle items set the price texts and the buy button; other item types leave
			// them as they were.
			if (purchaseItem is AldedexStoreItemBundle)
			{
				var bundleItem = (AldedexStoreItemBundle)purchaseItem;
				Price.text = purchaseItem.VirtualCurrency.Value.ToString(purchaseItem.Price);
				PriceOnSaleRegularPrice.text = purchaseItem.VirtualCurrency.Value.ToString(purchaseItem.Price);
				
				if (!String.IsNullOrEmpty(bundleItem.DisplaySalePrice))
				{
					PriceOnSale.text = bundleItem.DisplaySalePrice;
				}
				
				// `ShowBanner` chooses the sale button over the regular one.
				GameObject buyButton = SetBuyButton(bundleItem.ShowBanner);
				buyButton.SetActive(purchaseItem != null);
			}
			
			// The video option appears only after the `ToFirstGame` tutorial has been seen and
			// when a short licence exists to grant.
			WatchButton.SetActive(Owner.Owner.SaveGame.Tutorials.HasSeenTutorial(Tutorial.ToFirstGame) 
			&& lake.ShortLicense != null);
		}
		
		WeatherType weather = selectedLake.GetWeather(GameTime.Now);
		WeatherCondition.text = weather.Description();
		
		WaterConditionType waterCondition = selectedLake.GetWaterCondition(GameTime.Now);
		WaterCondition.text = waterCondition.Description();
		
		// Gathers fish IDs from every location, removes duplicates, looks up each fish and orders
		// by `SortOrder`; the query runs lazily as the loop below advances it.
		var fish = selectedLake.GetLocations()
			.SelectMany(loc=>loc.GetFishInLocation())
			.Distinct()
			.Select(id=>TackleBox.Instance.Fish.Get(id))
			.OrderBy(e=>e.SortOrder)
		.GetEnumerator();

		int cur;
		// Fills labels in order and then hides the rest. With 3 fish and 5 labels, slots 0–2 get
		// names and slots 3–4 are hidden; fish beyond the label count are dropped. `FishBullets`
		// must be at least as long as `FishLabels`.
		for (cur = 0; cur < FishLabels.Length; ++cur)
		{
			if (!fish.MoveNext()) break;
			FishLabels[cur].text = fish.Current.Name;
			FishLabels[cur].gameObject.SetActive(true);
			FishBullets[cur].gameObject.SetActive(true);
		}
		for (; cur < FishLabels.Length; ++cur)
		{
			FishLabels[cur].gameObject.SetActive(false);
			FishBullets[cur].gameObject.SetActive(false);
		}
	}
	private void Start()
	{
		ExpirationTimer.OnCountdownFinished += Reinitialize;
	}
	private void Reinitialize()
	{
		Initialize(lake);
	}
	/// <summary>
	/// The callback given to `HandlePurchaseResult` rebuilds this panel, re-enables the owner's
	/// `Tournaments` control and refreshes the lake icons.
	/// </summary>
	public void PurchaseLakeUnlockButtonClicked()
	{
		TackleBox.Instance.Store.Get(lake.PermanentUnlockID)
			.Purchase(Owner.Owner.SaveGame, "worldMap", 1)
			.HandlePurchaseResult(Owner.Owner.SaveGame, ()=>
		    	{
					Reinitialize();
					Owner.Tournaments.interactable = true;
					Owner.Owner.SetupLakeIcons();
				});
	}
	public void PurchaseLicenseButtonClicked()
	{
		// Buying a permit is not done here; the lake is handed to the owner's solo-play map flow.
		Owner.Owner.GotoLakeMapForSoloPlay(lake);
	}

	/// <summary>
	/// Exactly one of the two buy buttons is left active, and that one is returned.
	/// </summary>
	protected GameObject SetBuyButton(bool isOnSale)
	{
		if (isOnSale)
		{
			BuyButton.SetActive(false);
			BuyOnSaleButton.SetActive(true);
			return BuyOnSaleButton;
		}
		else
		{
			BuyButton.SetActive(true);
			BuyOnSaleButton.SetActive(false);
			return BuyButton;
		}
	}
	
	public void WatchLicensebuttonClicked()
	{
		// When the reward video completes, the short licence is granted in-game and the panel and
		// owner UI are refreshed, as after a purchase.
		IncentivizedVideoLoader incentiveVid = new IncentivizedVideoLoader("lakeLicense", () => 
		{
			Owner.Owner.SaveGame.Expirables.PurchaseInGame(lake.ShortLicense);
			Reinitialize();
			Owner.Tournaments.interactable = true;
			Owner.Owner.SetupLakeIcons();
		});
		incentiveVid.LoadVideo();
	}
}
