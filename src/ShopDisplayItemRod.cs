/*
 * Rod entry in the shop, whose items to use pair its own item with the reel entry on the same
 * GameObject.
 */
using UnityEngine;
using Rebar.Config;

public class ShopDisplayItemRod : ShopDisplayItemUpgradable<Rod>
{
	protected override InventoryItem[] GetItemsToUse ()
	{
		return new InventoryItem[]{GetItemToUse(), GetComponent<ShopDisplayItemReel>().GetItemToUse()};
	}

	protected override Rod GetCurrentlyUsedItem()
	{
		return CurrentGame.Player.SelectedRod;
	}
}
