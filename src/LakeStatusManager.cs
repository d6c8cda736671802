/*
 * Works out and updates unlock status for lakes and their fishing locations in one save game.
 * Stored status is combined with the unlock-all inventory item, transaction unlocks and per-lake
 * temporary unlocks. The same class answers license questions and tracks per-location secret
 * hotspots by day, comparing stored dates with each game's reference date.
 */
using Rebar.Config;
using Rebar.Util;
using System.Collections.Generic;
using Rebar.Saving;
using System;

public class LakeStatusManager
{
	/// <summary>
	/// Posted by UnlockLakeLocation when a lake moves from stored Locked to New; the userInfo holds
	/// the Lake under LakeKey.
	/// </summary>
	public static string LakeUnlockedNotification = "LakeUnlocked";
	public static string LakeKey = "lake";
	
	private SaveGame SaveGame;

	public LakeStatusManager(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
	}
	
	public void FinishedFishing(Game game)
	{
		// Once the game is over, the location and its lake are marked Available, replacing any New
		// status.
		LakeData lakes = this.SaveGame.GameData.Lakes;
		// Skips the update if either is permanently locked, so a temporary unlock is not turned
		// into a stored status.
		if(GetPermanentLocationStatus(game.Location) == LakeData.LocationStatus.Locked ||
		   GetPermanentLakeStatus(game.Lake) == LakeData.LocationStatus.Locked)
		{
			return;
		}
		lakes.SetStatus(game.Location.ID, LakeData.LocationStatus.Available);
		lakes.SetStatus(game.Lake.ID, LakeData.LocationStatus.Available);
	}
	
	/// <summary>
	/// Returns null, not an empty list, when no location was newly unlocked, so callers must check
	/// for null.
	/// </summary>
	public IEnumerable<LakeLocation> UnlockLocations(int level)
	{
		List<LakeLocation> unlockedLocations = null;
		foreach(LakeLocation location in TackleBox.Instance.LakeLocations.GetAllUnlocked(level))
		{
			if(UnlockLakeLocation(location))
			{
				if(unlockedLocations == null)
				{
					unlockedLocations = new List<LakeLocation>();
				}
				unlockedLocations.Add(location);
			}
		}
		return unlockedLocations;
	}
	
	public bool HasLicenseForLake(Lake lake)
	{
		// Either the main license or the optional short license being active is enough.
		return lake.License.IsActive(this.SaveGame) || (lake.ShortLicense != null && lake.ShortLicense.IsActive(this.SaveGame));
	}
	
	/// <summary>
	/// Returns the later of the two expiration dates. Example: main license ends on day 3 and short
	/// license on day 5, so the result is day 5.
	/// </summary>
	public DateTime ExpirationDateForLakeLicense(Lake lake)
	{
		DateTime longLicenseExpiration = this.SaveGame.Expirables.GetExpirationDate(lake.License);
		if(lake.ShortLicense != null)
		{
			DateTime shortLicenseExpiration = this.SaveGame.Expirables.GetExpirationDate(lake.ShortLicense);
			if(shortLicenseExpiration > longLicenseExpiration)
			{
				return shortLicenseExpiration;
			}
		}
		return longLicenseExpiration;
	}
	
	public string ActiveLicenseIDForLake(Lake lake)
	{
		// When both licenses are active, the main license's ID is returned.
		if(lake.License.IsActive(this.SaveGame))
		{
			return lake.License.ID;
		}
		else if(lake.ShortLicense != null && lake.ShortLicense.IsActive(this.SaveGame))
		{
			return lake.ShortLicense.ID;
		}
		else
		{
			return null;
		}
	}

	public LakeData.LocationStatus GetLakeStatus(Lake lake)
	{
		return GetGenericStatus(lake.ID, lake);
	}
	
	public LakeData.LocationStatus GetLocationStatus(LakeLocation location)
	{
		return GetGenericStatus(location.ID, location.Lake);
	}
	
	public LakeData.LocationStatus GetPermanentLakeStatus(Lake lake)
	{
		return GetPermanentGenericStatus(lake.ID);
	}
	
	public LakeData.LocationStatus GetPermanentLocationStatus(LakeLocation location)
	{
		return GetPermanentGenericStatus(location.ID);
	}
	
	/// <summary>
	/// Precedence runs in this order: stored non-Locked status, then ownership of the unlock-all
	/// item (Available), then a transaction unlock (New), then Locked.
	/// </summary>
	private LakeData.LocationStatus GetPermanentGenericStatus(string id)
	{
		LakeData.LocationStatus status = this.SaveGame.GameData.Lakes.GetStatus(id);
		if(status != LakeData.LocationStatus.Locked)
		{
			return status;
		}
		
		bool ownsMagicBait = this.SaveGame.Inventory.OwnAny(AldedexInventoryItems.UnlockAllID);
		if(ownsMagicBait)
		{
			return LakeData.LocationStatus.Available;
		}
		
		bool transactionallyUnlocked = this.SaveGame.Transactions.IsLocationUnlocked(id);
		if(transactionallyUnlocked)
		{
			return LakeData.LocationStatus.New;
		}
		
		return LakeData.LocationStatus.Locked;
	}
	
	/// <summary>
	/// A temporary unlock applies only on top of Locked. Locations use their lake's temporary
	/// unlock, so a temporary lake unlock covers all its locations.
	/// </summary>
	private LakeData.LocationStatus GetGenericStatus(string id, Lake lake)
	{
		LakeData.LocationStatus status = GetPermanentGenericStatus(id);
		if(status == LakeData.LocationStatus.Locked)
		{
			ExpirableItem temporaryUnlock = lake.TemporaryUnlock;
			if(temporaryUnlock != null && temporaryUnlock.IsActive(this.SaveGame))
			{
				return LakeData.LocationStatus.TemporarilyAvailable;
			}
		}
		return status;
	}
	
	public bool UnlockLakeLocation(LakeLocation location)
	{
		LakeData lakes = this.SaveGame.GameData.Lakes;
		// Uses the permanent status, so an owner of the unlock-all item never gets a stored New
		// for the location, and the method returns false.
		bool newLocation = (GetPermanentLocationStatus(location) == LakeData.LocationStatus.Locked);
		if(newLocation)
		{
			lakes.SetStatus(location.ID, LakeData.LocationStatus.New);
		}
		// The lake check reads the raw stored status instead, so the lake can still be marked New
		// and announced while the location is not.
		if(lakes.GetStatus(location.Lake.ID) == LakeData.LocationStatus.Locked)
		{
			lakes.SetStatus(location.Lake.ID, LakeData.LocationStatus.New);
			NotificationCenter.DefaultCenter.PostNotification(LakeUnlockedNotification, this, new Dictionary<string, object>() {
				{ LakeKey, location.Lake }
			});
		}
		return newLocation;
	}
	
	public void DiscoverSecretHotspot(Game game)
	{
		// Records a discovery only when the location has no discovery valid for the game's date.
		if(!HasDiscoveredSecretHotspot(game))
		{
			this.SaveGame.GameData.Lakes.SetHotSpotDiscovery(game.Location.ID, game.ReferenceTime.Date);
		}
	}
	
	public bool HasDiscoveredSecretHotspot(Game game)
	{
		// The unlock-all item counts as discovered. Otherwise the stored expiration date must be
		// on or after the game's reference date.
		return this.SaveGame.Inventory.OwnAny(AldedexInventoryItems.UnlockAllID) ||
		       (this.SaveGame.GameData.Lakes.GetHotSpotExpirationDate(game.Location.ID) >= game.ReferenceTime.Date);
	}
	
	public bool SecretHotspotNeedsResolution(Game game)
	{
		DateTime discoveryDate = this.SaveGame.GameData.Lakes.GetHotSpotExpirationDate(game.Location.ID);
		// Needs resolution only when a date was stored (later than MinValue) but falls before the
		// game's reference date.
		return discoveryDate > DateTime.MinValue && discoveryDate < game.ReferenceTime.Date;
	}
	
	public void ResolveSecretHotspot(Game game, bool refreshed)
	{
		// A refresh extends the expiration to the game's date; otherwise the discovery is removed.
		if(refreshed)
		{
			this.SaveGame.GameData.Lakes.SetHotSpotExpirationDate(game.Location.ID, game.ReferenceTime.Date);
		} else {
			this.SaveGame.GameData.Lakes.UnsetHotSpotDiscovery(game.Location.ID);
		}
	}
	
	public DateTime GetDateForSecretHotspot(Game game)
	{
		// If the hotspot expires on the game's date, the stored discovery date is returned;
		// otherwise the game's own date is returned.
		if(this.SaveGame.GameData.Lakes.GetHotSpotExpirationDate(game.Location.ID) == game.ReferenceTime.Date) {
			return this.SaveGame.GameData.Lakes.GetHotSpotDiscoveryDate(game.Location.ID);
		} else {
			return game.ReferenceTime.Date;
		}
	}
}
