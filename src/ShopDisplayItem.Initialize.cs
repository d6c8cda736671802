/*
 * Fills one shop entry's UI from a StoreItem and the save game, then subscribes the entry to shop
 * purchase notifications; every UI reference is checked before use except BuyButton, which the
 * prefab must set.
 */
using Rebar.Config;
using Rebar.Util;

public partial class ShopDisplayItem
{
	/// <summary>
	/// Shows the store item: name, description, icon, what the player owns of it, sale banner and
	/// price; the buy button follows CanPurchase, also after any other shop purchase.
	/// </summary>
	public virtual void Initialize(SaveGame saveGame, Game currentGame, StoreItem item, string source)
	{
		SaveGame = saveGame;
		CurrentGame = currentGame;
		DisplayedItem = item;
		Source = source;
		if (Name) { Name.text = item.Name; }
		if (Description) { Description.text = item.Description; }
		if (Image) {
			// The icon arrives later through the callback; the checks drop it if the Image was
			// destroyed or the display was initialized with another item in the meantime.
			item.LoadIcon(sprite => { if (Image && DisplayedItem == item) { Image.texture = sprite.texture; } });
		} else if (FormattedImage) {
			item.LoadIcon(FormattedImage);
		}

		string itemID = item.PrimaryInventoryItem;
		bool owned = itemID != null && saveGame.Inventory.OwnAny(itemID);
		InventoryItem inventoryItem = itemID != null ? TackleBox.Instance.Inventory.Get(itemID) : null;
		bool permanent = inventoryItem != null && inventoryItem.UnlimitedUse;
		if (Owned) { Owned.SetActive(owned); }
		if (Unowned) { Unowned.SetActive(!owned); }
		if (Permanent) { Permanent.SetActive(owned && permanent); }
		// An owned item shows either Permanent or Quantity, never both; an unowned one shows
		// neither and gets an empty quantity text.
		if (Quantity) { Quantity.SetActive(owned && !permanent); }
		if (QuantityAmount) { QuantityAmount.text = owned ? saveGame.Inventory[itemID].ToString() : string.Empty; }

		var bundle = item as AldedexStoreItemBundle;
		if (Banner) { Banner.Initialize(item); }
		if (PopularSticker) { PopularSticker.gameObject.SetActive(bundle != null && bundle.Popular); }
		if (bundle != null && BuyOnSaleButton) { SetSaleStatus(item); }
		UpdateButtonText();
		BuyButton.interactable = CanPurchase();

		NotificationCenter.DefaultCenter.RemoveObserver(this, ShopItemPurchasedNotification);
		NotificationCenter.DefaultCenter.AddObserver(OtherItemPurchased, ShopItemPurchasedNotification);
	}
}
