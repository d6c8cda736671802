/*
 * Base class for the game phases. It reaches the lake through the sibling GamePhaseController,
 * enables and disables the phase's camera controller along with the phase, and advances the game
 * timer. It also offers phase-switching shortcuts, freezing and restoring of the time scale, and
 * lazily cached sound managers.
 */
using System;
using Rebar.Util;
using UnityEngine;

/// <summary>
/// The GenericPhase is a generic class that implements some common logic needed to move from one
///						state to another.  Each state must have an enter and an exit function that will be called whenever
///						the state changes.
/// </summary>
public class GenericPhase : MonoBehaviour
{
	public LureBehavior Lure { get; protected set; }

	private FishingSoundManager fishingSounds;
	private ReelSoundManager reelingSounds;

	public LakeController Lake { get { return GetComponent<GamePhaseController>().LakeController; } }
	public Camera Camera2D { get { return Lake.Camera2D; } }
	public Camera Camera3D { get { return Lake.Camera3D; } }

	public CameraController CameraController;


	protected virtual void LureCreated(LureBehavior lure)
	{
		Lure = lure;
	}

	protected virtual void Update()
	{
		if (Countdown)
		{
			// Game time does not accrue while a message queue or a tutorial is active.
			if (MessageQueue.ActiveQueue == null && Lake.SaveGame.Tutorials.ActiveTutorial == null)
				Lake.Game.TimeElapsed += Time.deltaTime;
		}
	}

	protected virtual bool Countdown { get { return true; } }

	protected virtual void OnEnable()
	{
		if (CameraController)
			CameraController.enabled = true;

		// The pause button and timer appear only when the game allows them and this phase counts
		// down.
		Lake.Status.PauseButtonVisible = (Lake.Game.CanPause && Countdown);
		Lake.Status.TimerVisible = (Lake.Game.TimedGame && Countdown);
	}

	protected virtual void OnDisable()
	{
		if (CameraController)
			CameraController.enabled = false;
	}

	protected T SwitchToPhase<T>() where T : GenericPhase
	{
		return GetComponent<GamePhaseController>().SwitchToPhase<T>();
	}

	protected void SwitchToPhase(Type t)
	{
		GetComponent<GamePhaseController>().SwitchToPhase(t);
	}

	private float OldTimeScale;
	/// <summary>
	/// The scale is saved only when it is nonzero, so a second call cannot overwrite it with 0.
	/// Starting at 1, StopTime saves 1 and sets 0, and a repeat call does nothing. ResumeTime then
	/// restores 1 and clears the saved value, so a second resume is a no-op.
	/// </summary>
	public virtual void StopTime()
	{
		if (Time.timeScale > 0.0f)
		{
			OldTimeScale = Time.timeScale;
			Time.timeScale = 0.0f;
		}
	}
	public void ResumeTime()
	{
		if (OldTimeScale > 0.0f)
		{
			Time.timeScale = OldTimeScale;
			OldTimeScale = 0f;
		}
	}

	public FishingSoundManager FishingSounds
	{
		get
		{
			// The Unity null check triggers a re-fetch if the cached component was destroyed.
			if (!fishingSounds)
				fishingSounds = GetComponent<FishingSoundManager>();
			return fishingSounds;
		}
	}
	public ReelSoundManager ReelingSounds
	{
		get
		{
			if (!reelingSounds)
				reelingSounds = GetComponent<ReelSoundManager>();
			return reelingSounds;
		}
	}

	public virtual MusicSituation MusicSituation { get { return MusicSituation.Fishing; } }
}
