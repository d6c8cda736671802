/*
 * A leaderboards dialog cell for one fish: Initialize shows the fish's name and icon, and pressing
 * the cell asks the enclosing dialog to load that fish's weight scores.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks one fish's weight leaderboard in the leaderboards dialog.
/// </summary>
public class LeaderboardsDialogFishCell : MonoBehaviour
{
	public Text FishName;
	public Image FishIcon;

	public EvaluatedLeaderboard Leaderboard { get; private set; }

	public void Initialize(EvaluatedLeaderboard leaderboard)
	{
		Leaderboard = leaderboard;
		gameObject.SetActive(true);
		Fish fish = TackleBox.Instance.Fish.Get(leaderboard.Fish);
		FishName.text = fish.Name;
		fish.LoadIcon(FishIcon);
	}

	public void Pressed()
	{
		// The cell must sit under a LeaderboardsDialog for this lookup to find one.
		GetComponentInParent<LeaderboardsDialog>().LoadFishWeightScores(this);
	}
}
