using Rebar;

/// <summary>
/// The game's leaderboard kinds and what goes with a submitted score. Weight boards store
/// hundredths of a pound (a "largestFish" board's score is Fish.Weight * 100).
/// </summary>
public static class GameLeaderboards
{
	public const float WeightScale = 100f;

	public enum LeaderboardType
	{
		TournamentPoints,
		FishCount,
		FishWeight,
	}

	/// <summary>
	/// The gear and the player's submission count, stored with a score as its context text.
	/// </summary>
	public class ScoreMetadata
	{
		readonly Lure Lure;
		readonly FishingLine Line;
		readonly int Count;

		public ScoreMetadata(Lure lure, FishingLine line, int count)
		{
			Lure = lure;
			Line = line;
			Count = count;
		}

		/// <summary>
		/// "lureID|lineID|count", with empty IDs for missing gear.
		/// </summary>
		public string ToRaw()
		{
			return (Lure == null ? "" : Lure.ID) + "|" + (Line == null ? "" : Line.ID) + "|" + Count;
		}
	}

	public static float GetScoreAsWeightInPounds(LeaderboardScore score)
	{
		return score.Value / WeightScale;
	}
}
