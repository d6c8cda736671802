/*
 * Binds one shop row to a StoreItem. It shows the price or a loading placeholder and enables the
 * buy button from CanPurchase. A purchase blocks input to the row's canvas while it runs, and on
 * success re-runs Initialize and posts ShopItemPurchased. Subclasses change which item is bought,
 * which inventory items are used, the price text and the purchase check through the virtual
 * members, and UseInternal equips those items in the current game.
 */
using UnityEngine;
using UnityEngine.UI;
using Rebar.Util;
using Rebar.Config;
using System.Collections.Generic;
using Rebar;

public partial class ShopDisplayItem : MonoBehaviour
{
	public const string ShopItemPurchasedNotification = "ShopItemPurchased";
	public const string PurchasedItemKey = "item";

	[Tooltip("If present, set to the name of the store item")]
	public Text Name;
	[Tooltip("If present, set to the description of the store item")]
	public Text Description;
	[Tooltip("If set, display's the store item's icon")]
	public RawImage Image;
	[Tooltip("If set, and Image is not set, displays the store item's icon, useful for setting KeepAspectRatio")]
	public Image FormattedImage;
	
	public GameObject Owned;
	public GameObject Permanent;
	public GameObject Quantity;
	public Text QuantityAmount;
	
	public GameObject Unowned; //- simple way to toggle between owned and unowned.
	[Tooltip("Set to the price of the store item")]
	public Text Price;
	public Text PriceOnSale;
	public Text RegularPriceCrossedOut;
	[Tooltip("Disabled if the item is unpurchasable")]
	public Button BuyButton;
	public Button BuyOnSaleButton;
	public SaleBanner Banner;
	
	protected SaveGame SaveGame;
	protected Game CurrentGame;
	protected StoreItem DisplayedItem;
	protected string Source;

	public Animator PopularSticker = null;
	
	void ProductLoaded(Notification note)
	{
		// The observer is removed first so this runs once per product load.
		NotificationCenter.DefaultCenter.RemoveObserver(this, InAppPurchase.Notifications.InAppPurchaseProductLoaded);
		UpdateButtonText();
		BuyButton.interactable = CanPurchase();
	}
	
	void OtherItemPurchased(Notification note)
	{
		UpdateButtonText();
		BuyButton.interactable = CanPurchase();
	}
	
	protected virtual string GetDisplayPrice()
	{
		return DisplayedItem.DisplayPrice;
	}
	
	void UpdateButtonText()
	{
		string price = GetDisplayPrice();
		// A null price means the in-app product has not loaded yet, so the row waits for that
		// product's load notification; an item with no product keeps the "Loading" text.
		if(price != null) {
			Price.text = price;
		} else {
			Price.text = "Loading";
			var product = DisplayedItem.Product;
			if(product != null) {
				NotificationCenter.DefaultCenter.AddObserver(ProductLoaded, InAppPurchase.Notifications.InAppPurchaseProductLoaded, DisplayedItem.Product);
			}
		}
	}
	
	protected virtual bool CanPurchase()
	{
		var product = DisplayedItem.Product;
		// Unlocked items with no in-app product are purchasable; in-app items also need a Valid
		// product.
		return DisplayedItem.GetUnlocked(SaveGame) && (product == null || product.Validity == InAppPurchaseValidity.Valid);
	}
	
	void OnDestroy()
	{
		// Removes every observer registered for this row so no notification reaches a destroyed
		// object.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	
	public virtual void Purchase()
	{
		StoreItem item = GetItemToPurchase();
		//Disable the shop while the purchase is going on.
		var disabledHandler = GetComponentInParent<UnityEngine.UI.GraphicRaycaster>();
		// Input to the whole canvas stays blocked until one of the two result callbacks re-enables
		// it.
		disabledHandler.enabled = false;
		item.Purchase(SaveGame, Source).HandlePurchaseResult(SaveGame,
			delegate {
				// Unity reports a destroyed object as null, so a row destroyed during the purchase
				// does nothing here.
				if(this == null) { return; }
				disabledHandler.enabled = true;
				if(item is StoreItemBundle)
				{
					var bundle = ((StoreItemBundle)item).Contents;
					AwardSoundManager.PlaySoundForClaimingAward(bundle);
				}
	            PurchaseFinished();
	            NotificationCenter.DefaultCenter.PostNotification(ShopDisplayItem.ShopItemPurchasedNotification, this, new Dictionary<string, object>(){{PurchasedItemKey, item}});
			},
	        delegate {
				if(this == null) { return; }
				disabledHandler.enabled = true;
			});
	}
	
	protected virtual void PurchaseFinished()
	{
		Initialize(SaveGame, CurrentGame, DisplayedItem, Source);
	}
	
	protected virtual StoreItem GetItemToPurchase()
	{
		// by default, buy what is displayed
		return DisplayedItem;
	}
	
	protected virtual InventoryItem[] GetItemsToUse()
	{
		return new InventoryItem[1] {GetItemToUse()};
	}
	
	public virtual InventoryItem GetItemToUse()
	{
		return TackleBox.Instance.Inventory.Get(DisplayedItem.PrimaryInventoryItem);
	}
	
	protected void UseInternal(bool navigateBack)
	{
		// Outside a game there is nothing to equip, so the call does nothing.
		if(CurrentGame != null)
		{
			var items = GetItemsToUse();
			// Each item sets the player's selection and the matching last-selected preference; an
			// item of any other type returns at once, leaving earlier items selected and skipping
			// the back navigation.
			foreach(var item in items) {
				if(item is Lure) {
					CurrentGame.Player.SelectedLure = (Lure)item;
					SaveGame.Prefs.Data.LastSelectedLure = item.ID;
				} else if(item is Rod) {
					CurrentGame.Player.SelectedRod = (Rod)item;
					SaveGame.Prefs.Data.LastSelectedRod = item.ID;
				} else if(item is Reel) {
					CurrentGame.Player.SelectedReel = (Reel)item;
					SaveGame.Prefs.Data.LastSelectedReel = item.ID;
				} else if(item is FishingLine) {
					CurrentGame.Player.SelectedLine = (FishingLine)item;
					SaveGame.Prefs.Data.LastSelectedLine = item.ID;
				}
				else {
					return;
				}
			}
			if(navigateBack)
			{
				Overlay.ActiveOverlay.PressedBack();			
			}
		}		
	}
	
	protected virtual void SetSaleStatus (StoreItem item)
	{
		// The item must be a AldedexStoreItemBundle, or this cast throws.
		AldedexStoreItemBundle bundle = (AldedexStoreItemBundle)item;
		// The sale button is used when the bundle has a non-empty sale price; both regular price
		// fields get DisplayPrice, so the crossed-out text shows the normal price.
		Button buyButton = SetBuyButton(string.IsNullOrEmpty(bundle.DisplaySalePrice) == false);
		buyButton.interactable = item.GetUnlocked(SaveGame);
		Price.text = item.DisplayPrice;
		RegularPriceCrossedOut.text = item.DisplayPrice;
		if (!string.IsNullOrEmpty(bundle.DisplaySalePrice))
		{
			PriceOnSale.text = bundle.DisplaySalePrice;
		}
	}

	protected virtual Button SetBuyButton(bool isOnSale)
	{
		// Exactly one of the two buy buttons is left visible, and that one is returned.
		if (isOnSale)
		{
			//show the sale BUY button
			BuyButton.gameObject.SetActive(false);
			BuyOnSaleButton.gameObject.SetActive(true);
			return BuyOnSaleButton;
		}
		//else, use the normal buy button
		BuyButton.gameObject.SetActive(true);
		BuyOnSaleButton.gameObject.SetActive(false);
		return BuyButton;
	}
	
	public void Use()
	{
		UseInternal(true);		
	}


}
