using Rebar;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One score in the leaderboards dialog; tapping it opens that player's card.
/// </summary>
public class LeaderboardsDialogRow : MonoBehaviour
{
	public Text Rank;
	public Text PlayerName;
	public Text Score;

	public LeaderboardScore CurrentScore { get; private set; }

	/// <summary>
	/// Weight boards show the score as a weight; the others as a count.
	/// </summary>
	public void Initialize(LeaderboardScore score, GameLeaderboards.LeaderboardType type)
	{
		CurrentScore = score;
		Rank.text = score.Rank.ToString();
		PlayerName.text = score.DisplayName;
		Score.text = type == GameLeaderboards.LeaderboardType.FishWeight
			? Units.GetWeightString(GameLeaderboards.GetScoreAsWeightInPounds(score))
			: score.Value.ToString("N0");
	}

	public void Pressed()
	{
		GetComponentInParent<LeaderboardsDialog>().ShowPlayerCard(this);
	}
}
