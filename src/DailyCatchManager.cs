using System;
using System.Collections.Generic;
using System.Linq;
using Rebar;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;
using Rebar.Saving;

/// <summary>
/// Handles interactions for the Daily Catch system.
/// </summary>
public class DailyCatchManager
{
	/// <summary>
	/// The name of the notification that is posted when a daily catch slot is filled with a fish.
	/// </summary>
	public const string SlotFilledNotification = "DailyCatchSlotFilled";

	/// <summary>
	/// The name of the key (within the unsername parameter dictionary) containing the updated slot.
	/// </summary>
	public const string SlotKey = "slot";

	/// <summary>
	/// Possible slot statuses.
	/// Full = 0: the slot is filled with a fish.
	/// Available = 1: the slot is empty, but the inventory item to unlock it has been purchased.
	/// Locked = 2: the slot is empty, and the inventory item to unlock it has not been purchased.
	/// </summary>
	public enum SlotStatus
	{
		Full = 0,

		Available = 1,

		Locked = 2
	}

	/// <summary>
	/// The default amount of time a caught fish must wait to be redeemed.
	/// </summary>
	private static readonly double[] DefaultRedemptionTimes = new[] { 4.0 * 3600, 8.0 * 3600, 12.0 * 3600, 24.0 * 3600 };

	/// <summary>
	/// The id format for the inventory items that unlock a daily catch slot.
	/// </summary>
	private const string SlotInventoryItemIDFormat = "dailycatch_slot{0}";

	private readonly SaveGame SaveGame;

	private readonly EvaluatorVariables Context = new EvaluatorVariables();

	public DailyCatchManager(SaveGame saveGame)
	{
		SaveGame = saveGame;
		SaveGame.AddToContext(Context);
	}

	/// <summary>
	/// Gets the fish in the specified slot.
	/// </summary>
	/// <param name="slot">A nonnegative integer in the range [0, 5] indicating the slot to check.</param>
	public FishCaughtData.FishCaughtEntry GetFishInSlot(int slot)
	{
		// There are always six slots, 0 to 5. Out-of-range indices yield null rather than an array
		// index error.
		if (slot < 0 || slot >= FishCaughtData.MaxRecentFishCount)
		{
			return null;
		}

		return SaveGame.GameData.Fish.RecentCatches[slot];
	}

	/// <summary>
	/// Gets the inventory item for the specified slot.
	/// </summary>
	/// <param name="slot">The index of the inventory item.</param>
	public Rebar.Config.InventoryItem GetInventoryItemForSlot(int slot)
	{
		// For example, slot 2 maps to the item ID "dailycatch_slot2".
		var inventoryID = string.Format(SlotInventoryItemIDFormat, slot);
		return TackleBox.Instance.Inventory.Get(inventoryID);
	}

	/// <summary>
	/// Gets the status of the slot.
	/// </summary>
	/// <returns>The slot status.</returns>
	/// <param name="slot">The index of the slot to check.</param>
	public SlotStatus GetSlotStatus(int slot)
	{
		if (slot < 0 || slot >= FishCaughtData.MaxRecentFishCount)
		{
			// Out-of-range slots report Locked, so a -1 from FirstSlotAvailable is never written
			// to.
			return SlotStatus.Locked;
		}

		if (GetFishInSlot(slot) != null)
		{
			return SlotStatus.Full;
		}

		var inventoryItem = GetInventoryItemForSlot(slot);
		// An empty slot with no configured unlock item is always Available. Otherwise the player
		// must own the item.
		if (inventoryItem == null || SaveGame.Inventory.OwnAny(inventoryItem.ID))
		{
			return SlotStatus.Available;
		}

		return SlotStatus.Locked;
	}

	/// <summary>
	/// Gets the award the player would receive for immediately redeeming a fish.
	/// </summary>
	/// <returns>The award for the fish.</returns>
	/// <param name="fish">The fish to throwback.</param>
	public AwardData GetAwardForImmediateThrowback(FishEntry fish)
	{
		// Percent 0 prices the fish as if it had not waited at all. An award that is not valid for
		// this save becomes null.
		var ret = GetAwardAtPercent(0, fish.Size.FishLevel, false);
		return !ret.IsValid(SaveGame) ? null : ret;
	}

	/// <summary>
	/// Awards the user for throwing back a fish.
	/// </summary>
	/// <param name="fish">The fish to throw back.</param>
	/// <returns>true if the award was successful; false otherwise.</returns>
	public bool ClaimAwardForImmediateThrowback(FishEntry fish)
	{
		var awardData = GetAwardForImmediateThrowback(fish);
		return awardData != null && awardData.ApplyAwards(SaveGame, "RedeemFish");
	}

	/// <summary>
	/// Claim the fish in the slot.  Awards the user accordingly
	/// </summary>
	/// <param name="fish">The fish to claim.</param>
	/// <param name="withBonus">If true, the claim will include a bonus payout.</param>
	public bool ClaimFish(FishCaughtData.FishCaughtEntry fish, bool withBonus)
	{
		if (fish == null)
		{
			return false;
		}

		// The entry must still be held in one of the slots. An entry already claimed and cleared
		// returns false.
		var index = System.Array.IndexOf(SaveGame.GameData.Fish.RecentCatches, fish);
		if (index == -1)
		{
			return false;
		}

		AwardData awardData = null;

		awardData = GetCurrentAward(fish, withBonus);
		
		if (awardData != null && awardData.ApplyAwards(SaveGame, "RedeemFish"))
		{
			// The slot is cleared only after the awards apply. On failure the fish stays in place
			// and can be claimed again.
			SaveGame.GameData.Fish.RecentCatches[index] = null;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Gets the total amount of time a caught fish must wait to be redeemed.
	/// </summary>
	/// <returns>The total wait time for the fish.</returns>
	/// <param name="entry">The entry to check.</param>
	private TimeSpan TotalWaitTimeForFish(FishCaughtData.FishCaughtEntry entry)
	{
		// The config key embeds the level as the enum's text. The default array is indexed by its
		// numeric value, so a level above 3 fails when no config value exists.
		var value = TackleBox.Instance.GetValue("DailyCatch."+ entry.Fish.Level + ".RedemptionTime", Context, DefaultRedemptionTimes[(int)entry.Fish.Level]);
		return System.TimeSpan.FromSeconds(value);
	}

	/// <summary>
	/// Gets the redemption time of a caught fish.
	/// </summary>
	/// <returns>The redemption time of the fish.</returns>
	/// <param name="entry">The entry to check.</param>
	public DateTime GetRedemptionTime(FishCaughtData.FishCaughtEntry entry)
	{
		return (entry.DateCaught + TotalWaitTimeForFish(entry));
	}

	/// <summary>
	/// Gets the current redemption percent for an entry.
	/// The returned value is at most 1.
	/// </summary>
	/// <returns>The current redemption percent.</returns>
	/// <param name="entry">The entry to check.</param>
	public float GetCurrentRedemptionPercent(FishCaughtData.FishCaughtEntry entry)
	{
		var start = entry.DateCaught;
		var end = GetRedemptionTime(entry);
		var totalWaitTime = end - start;

		var now = GameTime.Now;
		var progress = now - start;
		// Elapsed over total wait, capped at 1; e.g. 2 h into an 8 h wait gives 0.25. There is no
		// lower bound, so a clock earlier than DateCaught gives a negative value.
		return Math.Min(1.0f, (float)(progress.TotalSeconds / totalWaitTime.TotalSeconds));
	}

	/// <summary>
	/// Causes the specified fish to have waited as if the required waiting period has passed.
	/// </summary>
	/// <param name="entry">The entry whose redemption time should be expired.</param>
	public void FinishWaitingForFish(FishCaughtData.FishCaughtEntry entry)
	{
		// Moving DateCaught back by exactly one full wait makes the percent reach 1 now. The date
		// only ever moves earlier, so an already finished wait is left untouched.
		var effectiveTime = GameTime.Now - TotalWaitTimeForFish(entry);
		if (effectiveTime < entry.DateCaught)
		{
			entry.DateCaught = effectiveTime;
		}
	}

	/// <summary>
	/// Gets the maximum possible award for the specified caught fish.
	/// </summary>
	/// <returns>The maximum award for the fish.</returns>
	/// <param name="entry">The entry to check.</param>
	public AwardData GetMaximumAward(FishCaughtData.FishCaughtEntry entry)
	{
		return GetAwardAtPercent(1, entry.Fish.Level, false);
	}

	/// <summary>
	/// Gets the currently available award for the specified caught fish.
	/// </summary>
	/// <returns>The current award for the fish.</returns>
	/// <param name="entry">The entry being checked.</param>
	/// <param name="withBonus">Whether to add the bonus into the award.</param>
	public AwardData GetCurrentAward(FishCaughtData.FishCaughtEntry entry, bool withBonus = false)
	{
		return GetAwardAtPercent(GetCurrentRedemptionPercent(entry), entry.Fish.Level, withBonus);
	}

	private AwardData GetAwardAtPercent(float percent, FishSize.Level level, bool withBonus)
	{
		AwardData ret = new AwardData();
		// Context is one shared instance. "pct" and "bonus" are overwritten on every call and read
		// by the award expression.
		Context["pct"] = percent;
		Context["bonus"] = withBonus ? 1 : 0;
		// The award for each level is found by offset from FishCoins_Perfect. This assumes those
		// award IDs follow the level order.
		AwardIDAdditions.GetAwardData(AwardID.FishCoins_Perfect + (int)level, Context, ref ret);
		return ret;
	}

	/// <summary>
	/// Gets the index of the first slot that is available to be written to.
	/// </summary>
	/// <value>The first available slot index, or -1 if there is no such slot.</value>
	public int FirstSlotAvailable
	{
		get 
		{
			// The lowest available index wins.
			for(int i = 0; i < FishCaughtData.MaxRecentFishCount; i++)
			{
				if(SaveGame.DailyCatch.GetSlotStatus(i) == SlotStatus.Available)
				{
					return i;
				}
			}
			return -1;
		}
	}

	/// <summary>
	/// Saves the fish in the first available slot.
	/// </summary>
	/// <param name="fish">The fish that was caught.</param>
	/// <param name="game">The game that fish was caught in.</param>
	/// <returns>true if the fish was saved; false otherwise.</returns>
	public bool SaveFishForLaterRedemptionInAnySlot(FishEntry fish, Game game)
	{
		return SaveFishForLaterRedemption(fish, game, FirstSlotAvailable);
	}

	/// <summary>
	/// Saves the fish for later redemption.
	/// </summary>
	/// <param name="fish">The fish that was caught.</param>
	/// <param name="game">The game that fish was caught in.</param>
	/// <param name="slot">The slot to save the fish to, if possible.</param>
	/// <returns>true if the fish was saved; false otherwise.</returns>
	public bool SaveFishForLaterRedemption(FishEntry fish, Game game, int slot)
	{
		if (SaveGame.DailyCatch.GetSlotStatus(slot) == SlotStatus.Available)
		{
			// Stamped with GameTime.Now, the same clock that GetCurrentRedemptionPercent measures
			// against.
			SaveGame.GameData.Fish.RecentCatches[slot] = new FishCaughtData.FishCaughtEntry(fish, game, GameTime.Now, (string)null);
			// Observers find the filled slot index under SlotKey in the user info.
			NotificationCenter.DefaultCenter.PostNotification(SlotFilledNotification, this, new Dictionary<string, object>{{SlotKey, slot}});
			return true;
		}

		return false;
	}
}
