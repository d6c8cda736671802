/*
 * Shows the tournament progress screen with the HUD, either after a catch or when time runs out,
 * which also stops time. KeepFishing resumes time and then returns to the previous phase after a
 * timeout, or resets to the first phase after a catch.
 */
using UnityEngine;

public class TournamentProgressPhase : GenericPhase
{
	public bool Forfeit;

	bool ShowingBecauseTimeRanOut;

	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.EnableHUD();
		Lake.TournamentProgress.gameObject.SetActive(true);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		// Resuming here undoes TimeRanOut however the phase is left.
		ResumeTime();
		if (Lake)
		{
			Lake.DisableHUD();
			if (Lake.TournamentProgress)
			{
				Lake.TournamentProgress.gameObject.SetActive(false);
			}
		}
	}

	public void SetCaughtFish(FishEntry fish)
	{
		ShowingBecauseTimeRanOut = false;
		Lake.TournamentProgress.SetFishCaught(fish);
	}

	public void TimeRanOut()
	{
		ShowingBecauseTimeRanOut = true;
		StopTime();
	}

	public void KeepFishing()
	{
		ResumeTime();
		if (ShowingBecauseTimeRanOut)
		{
			SwitchToPhase(GetComponent<GamePhaseController>().PreviousPhase.GetType());
		} else
		{
			Lake.ResetToFirstPhase(GameFishingEndReason.None);
		}
	}

	protected override bool Countdown { get { return false; } }

	void Reset()
	{
		if (enabled)
		{
			// Reset while shown acts like pressing back on the progress screen.
			Lake.TournamentProgress.PressedBack();
		}
	}
}
