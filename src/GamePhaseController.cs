/*
 * Treats the GenericPhase components on one GameObject as a state machine in which only the
 * requested phase stays enabled. It also turns escape presses into pause or reset. When the app
 * pauses or loses focus during a pausable phase, it opens the pause phase.
 */
using UnityEngine;
using System;
using Rebar.Util;
using Rebar;

/// <summary>
///		GamePhaseController manages the  state machine of the game.
/// </summary>
public class GamePhaseController : MonoBehaviour
{
	public LakeController LakeController;
	
	void Start()
	{
		Aragog.Instance.OnPause += PauseWhenLeavingGame;
		Aragog.Instance.OnUnfocus += PauseWhenLeavingGame;
	}

	void OnDestroy()
	{
		// Unsubscribing stops the events from calling into a destroyed controller.
		Aragog.Instance.OnPause -= PauseWhenLeavingGame;
		Aragog.Instance.OnUnfocus -= PauseWhenLeavingGame;
	}

	public GenericPhase PreviousPhase { get; private set; }
	public GenericPhase CurrentPhase { get; private set; }
	public T SwitchToPhase<T>(bool reset = false) where T : GenericPhase
	{
		return SwitchToPhase(typeof(T), reset) as T;
	}
	public GenericPhase SwitchToPhase(Type newPhaseType, bool reset = false)
	{
		var comp = GetComponent(newPhaseType) as GenericPhase;
		// If the requested phase is not a component here, the call returns null and changes
		// nothing.
		if (comp == null)
			return null;

		// Disable all but the requested phase
		var comps = GetComponents<GenericPhase>();
		PreviousPhase = null;
		foreach (var c in comps)
		{
			// With reset true, the requested phase is also disabled and re-enabled, so its
			// OnDisable and OnEnable run again. PreviousPhase becomes the last other enabled phase
			// found, or null if there was none.
			if (reset || c != comp)
				if (c.enabled)
				{
					if (c != comp)
						PreviousPhase = c;
					c.enabled = false;
				}
		}

		CurrentPhase = comp;
		comp.enabled = true;

		// Tutorials and sounds are notified only after the new phase is enabled and CurrentPhase
		// is set.
		LakeController.SaveGame.Tutorials.Step(TutorialStep.PhaseChange, CurrentPhase);
		LakeController.Tutorials.SwitchedToPhase(comp);
		comp.FishingSounds.SwitchedToPhase(comp);

		return comp;
	}

	public void EscapePressed()
	{
		if (!LakeController.Game.CanPause)
			return;

		// Escape toggles pause when the pause button is visible or the pause menu is open.
		// Otherwise it sends Reset to every component on this object.
		if (LakeController.Status.PauseButtonVisible || LakeController.PauseController.gameObject.activeSelf)
			GetComponent<PausedPhase>().TogglePaused();
		else
			SendMessage("Reset");
	}

	void PauseWhenLeavingGame()
	{
		if (LakeController.Game.CanPause && LakeController.Status.PauseButtonVisible && !(CurrentPhase is PausedPhase))
			GetComponent<PausedPhase>().Pause();
	}
}
