/*
 * Fills the objective panel in one of two modes. A tournament shows only its condition. A
 * challenge shows title, goal text, numeric progress, a double-payout tag and a skip button.
 * Skipping plays a rewarded video whose completion callback picks a new challenge and redraws.
 * SetChallengeLocation stores the location and save game that the skip path reads, so it must run
 * before any skip.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChallengeDisplayer : MonoBehaviour
{
	public LakeController Controller;

	LakeLocation Location;
	SaveGame SaveGame;

	public Text ObjectiveTitle;
	public Text Objective;
	
	public Button SkipChallengeButton;
	
	public GameObject ProgressContainer;
	public Text ChallengeProgressAmount;
	public Image ChallengeProgressBar;

    public GameObject DoublePayoutTag;

	public void SetActiveTournament( AldedexTournament tournament )
	{
		ObjectiveTitle.text = "Objective";
		Objective.text = tournament.Condition;
		SkipChallengeButton.gameObject.SetActive( false );
		ProgressContainer.SetActive(false);
	}
	
	public void SetChallengeLocation( LakeLocation location, ChallengeData challenge, SaveGame saveGame )
	{
		Location = location;
		SaveGame = saveGame;

		ProgressContainer.SetActive( true );

		ObjectiveTitle.text = challenge.Title;
		Objective.text = challenge.Challenge.GetGoalText(null, saveGame);

		float current = challenge.Challenge.GetCurrentDisplayValue( challenge, saveGame );
		int total = challenge.Challenge.DisplayTotal;

	    if( DoublePayoutTag != null )
	    {
		    DoublePayoutTag.SetActive( challenge.Challenge.DoublePayout );
	    }

	    // N0 rounds to whole numbers with group separators: current 1234.6 and total 5000 show
	    // "1,235/5,000" and fill 0.247, while a total of 0 shows a full bar.
	    ChallengeProgressAmount.text = string.Format( "{0:N0}/{1:N0}", current, total );
	    if( total > 0 )
	    {
		    ChallengeProgressBar.fillAmount = current/total;
	    }
	    else
	    {
		    ChallengeProgressBar.fillAmount = 1;
	    }

	    SkipChallengeButton.gameObject.SetActive( challenge.Challenge.Skippable );
	    // The skip button only works at a location that is not locked.
	    SkipChallengeButton.interactable = saveGame.Lakes.GetLocationStatus( location ) != LakeData.LocationStatus.Locked;
    }

	public void WatchSkipChallengeVideo()
	{
		IncentivizedVideoLoader loader = new IncentivizedVideoLoader("skipChallenge", SelectNewChallenge);
		loader.LoadVideo();
	}
	
	void SelectNewChallenge()
	{
		SoundManager.PlaySound(SoundEffect.ChallengeSkipped);
		ChallengeData lastChallenge = SaveGame.Challenges.GetActiveChallenge(Location);
		if( lastChallenge != null )
		{
		    AnalyticsEvents.ChallengeSkipped( lastChallenge.Challenge );
	    }
		ChallengeData active = SaveGame.Challenges.SelectActiveChallenge(Location, true);

		if( Controller != null )
		{
			// The new attempt is timed from the game clock only when a controller is assigned.
			active.StartChallengeAttempt(Controller.Game.TimeElapsed);
		}
		SetChallengeLocation( Location, active, SaveGame );
	}
}
