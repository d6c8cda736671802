/*
 * Shows the welcome, hides it, and half a second later resolves a secret hotspot before the first
 * phase. Outside the tutorial this starts after 3 seconds; any input skips the wait, and Finished
 * keeps it to a single run.
 */
using UnityEngine;

public class WelcomePhase : InputPhase
{
	bool Finished;

	void Start()
	{
		Lake.Status.ShowWelcome();

		if (!(Lake.Game is TutorialGame))
		{
			Invoke("FinishWelcome", 3f);
		}
	}

	void FinishWelcome()
	{
		if (Finished) { return; }

		Finished = true;

		Lake.Status.HideWelcome();

		Invoke("AfterWelcomeFinished", 0.5f);
	}

	void AfterWelcomeFinished()
	{
		Lake.ResolveSecretHotspot(() =>
		{
			Lake.ResetToFirstPhase(GameFishingEndReason.None);
		});
	}

	protected override bool Countdown { get { return false; } }


	protected override void OnBeginInput()
	{
		if (Finished) { return; }

		// Cancels the pending 3-second FinishWelcome timer.
		CancelInvoke();

		FinishWelcome();
	}
}
