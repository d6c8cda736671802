/*
 * Reel entry in the shop with the upgradable base behavior. While OwnAny is false it listens for
 * the sibling rod entry's purchase notification, then reinitializes itself with the same
 * arguments.
 */
using UnityEngine;
using Rebar.Config;

public class ShopDisplayItemReel : ShopDisplayItemUpgradable<Reel>
{
	public override void Initialize (SaveGame saveGame, Game currentGame, StoreItemBundle[] items, string source)
	{
		base.Initialize (saveGame, currentGame, items, source);
		if (!OwnAny) {
			// Clears earlier subscriptions so repeated Initialize calls never register
			// RodPurchased twice.
			Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver (this);
			ShopDisplayItemRod r = GetComponent<ShopDisplayItemRod> ();
			if (r) {
				Rebar.Util.NotificationCenter.DefaultCenter.AddObserver (RodPurchased, ShopItemPurchasedNotification, r, false);
			}
		}
	}
	void RodPurchased (Rebar.Util.Notification note)
	{
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver (this);
		// Reuses the stored arguments. If OwnAny is still false, Initialize subscribes again.
		Initialize (this.SaveGame, this.CurrentGame, this.AllItems, this.Source);
	}

	void OnDestroy ()
	{
		Rebar.Util.NotificationCenter.DefaultCenter.RemoveObserver (this);
	}
	
	protected override Reel GetCurrentlyUsedItem()
	{
		return CurrentGame.Player.SelectedReel;
	}
}
