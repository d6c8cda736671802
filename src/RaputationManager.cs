/*
 * Changes player raputation in the save game and derives level changes from it. Each change posts
 * notifications carrying old and new values. On a level change it grants level-up awards, unlocks
 * locations and runs automatic awards, and keeps the combined result in LastLevelUpReward.
 */
using Rebar;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;

public class RaputationManager
{

	public const string RaputationChangedNotification = "raputationChanged";
	public const string LevelChangedNotification = "levelChanged";
	public const string OldKey = "old";
	public const string NewKey = "new";
	
	SaveGame SaveGame;
	
	/// <summary>
	/// Replaced on every level change, including a level decrease.
	/// </summary>
	public AwardData LastLevelUpReward = new AwardData();
	
	public RaputationManager(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
	}
	public void AwardRaputation(int amount)
	{
		// Zero and negative amounts are ignored.
		if(amount > 0)
		{
			SetRaputation(this.SaveGame.GameData.Player.Raputation + amount);
		}
	}
	
	public void SetLevel(int newLevel)
	{
		if(this.SaveGame.GameData.Player.Level != newLevel)
		{
			// Sets raputation to the total for the target level, which then sets the level itself.
			SetRaputation(RaputationCalculator.TotalRaputationForLevel(newLevel));
		}
	}
	
	public void SetRaputation(int newAmount)
	{
		int oldAmount = this.SaveGame.GameData.Player.Raputation;
		if(oldAmount != newAmount)
		{
			int oldLevel = this.SaveGame.GameData.Player.Level;
			this.SaveGame.GameData.Player.Raputation = newAmount;
			// Level is read again after raputation is written, because it is derived from
			// raputation.
			int newLevel = this.SaveGame.GameData.Player.Level;			
			NotificationCenter.DefaultCenter.PostNotification(RaputationChangedNotification, this,
  				new Dictionary<string, object>() {
					{OldKey, oldAmount},
					{NewKey, newAmount}
			});
			// Order matters: the raputation notification goes first, then awards are applied, then
			// the level notification, and analytics runs only on a level increase.
			if(newLevel != oldLevel)
			{
				TapjoyUnity.Tapjoy.SetUserLevel(newLevel);
				LastLevelUpReward = ApplyAwardsForLevelUp();
				NotificationCenter.DefaultCenter.PostNotification(LevelChangedNotification, this,
	  				new Dictionary<string, object>() {
						{OldKey, oldLevel},
						{NewKey, newLevel}
				});
				if(newLevel > oldLevel){
					AnalyticsEvents.LevelUp(newLevel);
				}
			}
		}
	}
	
	public AwardData GetAwardForLevelingUp(int oldLevel, int newLevel)
	{
		AwardData accumulatedAward = new AwardData();
		EvaluatorVariables vars = new EvaluatorVariables();
		this.SaveGame.AddToContext(vars);
		// Covers levels oldLevel+1 through newLevel. Example: 3 to 5 adds the awards for levels 4
		// and 5; if newLevel is not above oldLevel, the award is empty.
		for(int level = oldLevel + 1; level <= newLevel; level++)
		{
			vars["Player.Level"] = level;
			AwardIDAdditions.GetAwardData(AwardID.LevelUp, vars, ref accumulatedAward);
		}
		return accumulatedAward;
	}
	
	public void UnlockOnStart()
	{
		this.SaveGame.Lakes.UnlockLocations(this.SaveGame.GameData.Player.Level);
	}
	
	private AwardData ApplyAwardsForLevelUp()
	{
		// Compares against LastLevelUpAwarded, so a level that is lost and regained is not
		// rewarded twice.
		int oldLevel = this.SaveGame.GameData.Player.LastLevelUpAwarded;
		int newLevel = this.SaveGame.GameData.Player.Level;
		AwardData totalAward = new AwardData();
		if(newLevel > oldLevel)
		{
			this.SaveGame.GameData.Player.LastLevelUpAwarded = newLevel;
			AwardData levelUpPayoutContent = GetAwardForLevelingUp(oldLevel, newLevel);
			levelUpPayoutContent.ApplyAwards(this.SaveGame, "levelUp");
			totalAward.AddRange(levelUpPayoutContent);
			foreach(CurrencyType currencyType in EnumUtil.GetValues<CurrencyType>(true))
			{
				AwardEntryCurrency entry = levelUpPayoutContent.GetCurrency(currencyType);
				if(entry != null)
				{
					// After applying, each awarded currency amount is subtracted from that
					// currency's Offset.
					this.SaveGame.Currency.GetCurrency(currencyType).Offset -= entry.Amount;
				}
			}
		}
		
		// Location unlocks and automatic awards are checked even when no level-up award was due.
		IEnumerable<LakeLocation> newLocations = this.SaveGame.Lakes.UnlockLocations(newLevel);
		if(newLocations != null)
		{
			foreach(LakeLocation location in newLocations)
			{
				totalAward.AddLakeLocation(location.ID);
			}
		}
		
		AwardData autoAward = this.SaveGame.PlayAwards.CheckAwards();
		if(autoAward != null)
		{
			totalAward.AddRange(autoAward);
		}
		
		return totalAward;
	}
}
