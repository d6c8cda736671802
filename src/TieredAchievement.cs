/*
 * Holds one tier of evaluated achievements, ordered by SortOrder and paired index by index with
 * their AchievementsManager metadata. It uses the save game to find which step of the tier is in
 * progress and which has a claimable award.
 */
using System.Linq;
using Rebar;

public class TieredAchievement
{
	#region Properties

	SaveGame SaveGame;
	public string TierID;
	public EvaluatedAchievement[] Actions;
	public AchievementMetadata[] Achievements;
	public bool Valid;

	#endregion

	#region Evaluator setup

	public TieredAchievement(SaveGame saveGame, IGrouping<string, EvaluatedAchievement> group)
	{
		this.SaveGame = saveGame;
		this.TierID = group.Key;
		this.Actions = group.OrderBy((e) => e.SortOrder).ToArray();
		this.Achievements = Actions.Select((e) => AchievementsManager.GetMetadata(e.AchievementID)).ToArray();
		// Index 0 exists because GroupBy never yields an empty group, and the tier counts as valid
		// only when its first achievement has metadata.
		this.Valid = Achievements[0] != null;
	}

	#endregion

	#region Navigation

	/// <summary>
	/// Returns the first step not yet unlocked, or -1 once every step is unlocked.
	/// </summary>
	public int InProgressIndex
	{
		get {
			for (int i = 0; i < Actions.Length; i++)
			{
				var action = Actions[i];
				if (!this.SaveGame.GameData.Achievements[action.UniqueIndex])
				{
					return i;
				}
			}
			return -1;
		}
	}

	/// <summary>
	/// Returns the first step whose ID matches an unclaimed achievement award, or -1 when none
	/// match.
	/// </summary>
	public int ClaimableIndex
	{
		get {
			var unclaimedWithoutProgressToast = this.SaveGame.GameData.UnclaimedAwards.Where(e => e.AwardType == UnclaimedAwardData.UnclaimedAwardType.Achievement).ToList();
			for (int i = 0; i < Actions.Length; i++)
			{
				var action = Actions[i];
				var isClaimable = unclaimedWithoutProgressToast.Any(e => e.ID == action.ID);
				if (isClaimable)
				{
					return i;
				}
			}
			return -1;
		}
	}

	#endregion
}
