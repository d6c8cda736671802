/*
 * Freezes time while enabled and restores it when disabled. It also hides the fish indicators and
 * shows the pause controller. Pause posts PausedNotification and switches here only when the game
 * allows; Unpause posts ResumedNotification and returns to the previous phase's type, or simply
 * disables itself if there is none.
 */
using Rebar.Util;
using UnityEngine;

public class PausedPhase : GenericPhase 
{
	public const string PausedNotification = "PausePhasePaused";
	public const string ResumedNotification = "PausePhaseResumed";

	protected override bool Countdown { get { return false; } }

	public void TogglePaused()
	{
		// Being enabled is what marks the game as paused.
		if (enabled)
		{
			Unpause();
		} else
		{
			Pause();
		}
	}

	public void Pause()
	{
		if (Lake.Game.CanPause)
		{
			NotificationCenter.DefaultCenter.PostNotification(PausedNotification, this);
			SwitchToPhase<PausedPhase>();
		}
	}

	public void Unpause()
	{
		NotificationCenter.DefaultCenter.PostNotification(ResumedNotification, this);

		var previous = GetComponent<GamePhaseController>().PreviousPhase;
		if (previous != null)
		{
			SwitchToPhase(previous.GetType());
		} else
		{
			enabled = false;
		}
	}

	protected override void Update()
	{
		// Forces timeScale to 0 every frame, overriding any other code that changes it while
		// paused.
		Time.timeScale = 0f;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

		StopTime();
		Lake.Status.CurrentFishIndicator.SetActive(false);
		Lake.Findicator.gameObject.SetActive(false);
		Lake.PauseController.gameObject.SetActive(true);
		Lake.Status.SetResetButtonToNothing();
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		ResumeTime();

		// Each object is checked to still exist before it is touched.
		if (Lake && Lake.Status && Lake.Status.CurrentFishIndicator && Lake.PauseController)
		{
			Lake.Status.CurrentFishIndicator.SetActive(Lake.Status.CurrentFish != null);
			Lake.PauseController.gameObject.SetActive(false);
		}
	}
}
