/*
 * Keeps achievement state in the SaveGame and exposes tracked counters to the evaluator. The
 * static @TrackValue, @TrackDaily and @GetValue functions read and update counters through the
 * SaveGame found from the evaluation context. Instance methods mark achievements unlocked, queue
 * unclaimed awards, and hand progress to AchievementsManager through GameServices.RunWhenLoggedIn.
 * The tiered list is built on the first GetTieredAchievements call and dropped by Reset when a
 * config file loads, achievements reload, or the game resigns, and the next call rebuilds it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Rebar;
using Rebar.Saving;
using Rebar.Util;

/// <summary>
/// Class responsible for a) managing navigation between tiered achievements and b) managing the state of
/// local achievements in SaveGame.
/// </summary>
public class GameAchievements
{
	#region Properties

	SaveGame SaveGame;
	List<TieredAchievement> TieredAchievements;

	#endregion

	#region Class methods

	public GameAchievements(SaveGame saveGame)
	{
		this.SaveGame = saveGame;
		// Backfills the "ll" tier from fish already recorded, so a save that predates the counter
		// still gets credit.
		this.CheckAchievement("ll", CountLegendsOfTheLegendary);
	}

	public static void InitializeEvaluatorFunctions()
	{
		if (!EvaluatorFunctions.HasFunction("@TrackValue"))
		{
			EvaluatorFunctions.AddFunction("@TrackValue", new Func<EvaluatorVariables, string, double>(EvaluatorTrackValue));
			EvaluatorFunctions.AddFunction("@TrackDaily", new Func<EvaluatorVariables, string, double, double>(EvaluatorTrackDaily));
			EvaluatorFunctions.AddFunction("@GetValue", new Func<EvaluatorVariables, string, double>(EvaluatorGetValue));
		}
	}

	/// <summary>
	/// A per-context flag named "__tracked_" plus the id makes the counter go up by 1 only on the
	/// first evaluation in this context, and later evaluations pass 0 and just read the stored
	/// value.
	/// </summary>
	private static double EvaluatorTrackValue(EvaluatorVariables context, string id)
	{
		SaveGame saveGame = SaveGame.SaveGameFromContext(context);
		
		string beenTrackedKey = "__tracked_" + id;
		bool beenTracked = NumberUtil.IsNonZero(context[beenTrackedKey]);
		var oldDoTrack = beenTracked ? 0 : 1;
		
		if (!beenTracked) {
			context.SetVariable(beenTrackedKey, (VariableValue)1d);
		}
		
		return saveGame.GameData.Achievements.IncrementTrackedData(id, oldDoTrack);
	}

	/// <summary>
	/// Clears stale date and data for the id based on today, then counts this call, and advances
	/// the tracked date only once the value reaches count. For example, with count 3 the first two
	/// calls return 0.
	/// </summary>
	private static double EvaluatorTrackDaily(EvaluatorVariables context, string id, double count)
	{
		var eval = SaveGame.SaveGameFromContext(context);
		System.DateTime today = GameTime.Now;
		var achievements = eval.GameData.Achievements;

		achievements.ResetOldTrackedDateAndData(id, today);
		if (EvaluatorTrackValue(context, id) >= count)
		{
			return achievements.IncrementTrackedDate(id, today);
		}
		return 0;
	}

	private static double EvaluatorGetValue(EvaluatorVariables context, string id)
	{
		SaveGame saveGame = SaveGame.SaveGameFromContext(context);
		return saveGame.GameData.Achievements.GetTrackedData(id);
	}

	int CountLegendsOfTheLegendary()
	{
		var uniqueLakesFishedIn = new HashSet<string>();
		foreach (var entry in SaveGame.GameData.Fish.InterestingFish)
		{
			if (entry.Fish.Level == FishSize.Level.Legendary)
			{
				uniqueLakesFishedIn.Add(entry.GetLake().ID);
			}
		}
		return uniqueLakesFishedIn.Count;
	}

	/// <summary>
	/// Runs the counter only while the stored value is still 0. A positive result is saved and sent
	/// to every achievement with this TierID, with the same number as both the amount added and the
	/// total.
	/// </summary>
	void CheckAchievement(string tierAndVariableName, Func<int> counter)
	{
		if (SaveGame.GameData.Achievements.GetTrackedData(tierAndVariableName) == 0)
		{
			int achievedValue = counter();
			if (achievedValue > 0)
			{
				SaveGame.GameData.Achievements.SetTrackedData(tierAndVariableName, achievedValue);
				foreach (var action in TackleBox.Instance.AllActions.GetUnorderedItems<EvaluatedAchievement>().Where(e => e.TierID == tierAndVariableName))
				{
					SetOrIncrementAchievementProgress(action, achievedValue, achievedValue);
				}
			}
		}
	}

	/// <summary>
	/// The unlocked check keeps a second call from queuing a duplicate award or repeating the
	/// platform unlock.
	/// </summary>
	public void UnlockAchievement(EvaluatedAchievement achievement)
	{
		if (!this.SaveGame.GameData.Achievements[achievement.UniqueIndex])
		{
			this.SaveGame.GameData.Achievements[achievement.UniqueIndex] = true;
			this.SaveGame.GameData.UnclaimedAwards.Add(
				new UnclaimedAwardData(achievement, GameTime.Now)
			);
			GameServices.RunWhenLoggedIn(() => {
				AchievementsManager.UnlockAchievementOnce(achievement.AchievementID);
			});
		}
	}

	/// <summary>
	/// Progress is reported even below MaxSteps, but the achievement is only marked unlocked and
	/// its award queued once total reaches MaxSteps. For example, with MaxSteps 5 a total of 3 is
	/// only reported, while 5 also unlocks it. Already unlocked achievements are ignored.
	/// </summary>
	public void SetOrIncrementAchievementProgress(EvaluatedAchievement achievement, int toAdd, int total)
	{
		if (!this.SaveGame.GameData.Achievements[achievement.UniqueIndex])
		{
			var maxSteps = achievement.MaxSteps;
			if (total >= maxSteps)
			{
				this.SaveGame.GameData.Achievements[achievement.UniqueIndex] = true;
				this.SaveGame.GameData.UnclaimedAwards.Add(
					new UnclaimedAwardData(achievement, GameTime.Now)
				);
			}
			GameServices.RunWhenLoggedIn(() => {
				AchievementsManager.SetOrIncrementAchievementProgress(achievement.AchievementID, toAdd, total, maxSteps);
			});
		}
	}

	public List<TieredAchievement> GetTieredAchievements()
	{
		// The subscriptions are made only while building, so each build adds one observer and one
		// handler, and Reset removes them again.
		if (this.TieredAchievements == null)
		{
			this.TieredAchievements = GenerateTieredAchievements();
			NotificationCenter.DefaultCenter.AddObserver(ConfigurationFileLoaded, "ConfigFileLoaded");
			AchievementsManager.AchievementsReloaded += Reset;
		}
		return this.TieredAchievements;
	}

	void Reset()
	{
		this.TieredAchievements = null;
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		AchievementsManager.AchievementsReloaded -= Reset;
	}

	public void ResignCurrentGame()
	{
		this.Reset();
	}

	void ConfigurationFileLoaded(Notification note)
	{
		this.Reset();
	}

	/// <summary>
	/// Groups all evaluated achievements by TierID into one tier each and drops any tier whose
	/// first achievement has no metadata.
	/// </summary>
	List<TieredAchievement> GenerateTieredAchievements()
	{
		var tackleBox = TackleBox.Instance;
		var allActions = tackleBox.AllActions.GetUnorderedItems<EvaluatedAchievement>();
		var groupedActions = allActions.GroupBy((e) => e.TierID);
		var achievements = new List<TieredAchievement>();
		foreach (var group in groupedActions)
		{
			var tier = new TieredAchievement(SaveGame, group);
			if (tier.Valid) {
				achievements.Add(tier);
			}
		}

		return achievements;
	}

	#endregion

	public bool IsAchievementUnlocked(EvaluatedAchievement achievement)
	{
		return this.SaveGame.GameData.Achievements[achievement.UniqueIndex];
	}
}
