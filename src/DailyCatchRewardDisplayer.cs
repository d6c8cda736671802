/*
 * Shows a daily catch reward: the maximum award in both panels, and either the ready panel with
 * its radiance or, while the redemption percent is below 1, the in-progress panel with a timer to
 * the redemption time and a filling progress bar. Each timer tick resets the bar and partial
 * reward from the save, and a coroutine fills the bar smoothly between ticks. When the countdown
 * ends the ready panel shows and the coroutine stops.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Rebar.Saving;
using Rebar.Util;
using System;

public class DailyCatchRewardDisplayer : MonoBehaviour
{
	SaveGame SaveGame;
	
	public GameObject Radiance;
	
	public GameObject RewardReady;
	public Text TotalReward;
	
	public GameObject RewardInProgress;
	public Text CurrentPartialReward;
	public Text LaterMaxReward;

	FishCaughtData.FishCaughtEntry Entry;
	
	public CountdownTimer Timer;
	public Image ProgressBar;

	DateTime StartTime, EndTime;

	public void Initialize(SaveGame saveGame, FishCaughtData.FishCaughtEntry entry)
	{
		SaveGame = saveGame;
		Entry = entry;

		var maxReward = saveGame.DailyCatch.GetMaximumAward (Entry);
		TotalReward.text = LaterMaxReward.text = maxReward.GetList();
		
		if (SaveGame.DailyCatch.GetCurrentRedemptionPercent (Entry) < 1) {
			
			StartTime = entry.DateCaught;
			EndTime = SaveGame.DailyCatch.GetRedemptionTime(entry);
			Timer.ToDate = EndTime;
			
			Timer.OnTimeElapsed += UpdateProgressBar;
			Timer.OnCountdownFinished += HandleOnCountdownFinished;
			
			RewardInProgress.SetActive(true);
			RewardReady.SetActive(false);
			Radiance.SetActive(false);

			StartCoroutine(AnimateProgressBar());
			
		} else {
			
			RewardInProgress.SetActive(false);
			RewardReady.SetActive(true);
			Radiance.SetActive(true);
			
		}
	}

	void HandleOnCountdownFinished ()
	{
		RewardInProgress.SetActive (false);
		RewardReady.SetActive (true);
		Radiance.SetActive (true);
		StopAllCoroutines ();
	}

	IEnumerator AnimateProgressBar()
	{
		UpdateProgressBar(TimeSpan.Zero);
		
		TimeSpan totalTime = EndTime - StartTime;
		// Linear fill rate over the whole wait; a 24 hour wait adds 1/86400 per second.
		float pctPerSecond = 1f / (float)totalTime.TotalSeconds;
		
		while (true) {
			ProgressBar.fillAmount += pctPerSecond * Time.deltaTime;
			yield return null;
		}

	}

	void UpdateProgressBar(TimeSpan dt)
	{
		float curPct = SaveGame.DailyCatch.GetCurrentRedemptionPercent (Entry);
		var curReward = SaveGame.DailyCatch.GetCurrentAward (Entry);
		
		ProgressBar.fillAmount = curPct;
		CurrentPartialReward.text = curReward.GetList(separateWithNewlines: true);
	}
}
