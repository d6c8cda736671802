using System;
using UnityEngine;
using Rebar;
using Rebar.Saving;
using UnityEngine.UI;
using Rebar.Util;

// This component should be attached to TackleBoxInvoker buttons within the app,
// if the button is meant to trigger the Pick One minigame
[RequireComponent(typeof (Button))]
public class PickOneInvokerButton : MonoBehaviour
{
	public GlobeMapController Owner;
	public GameObject LockedIcon;
	public CountdownTimer Timer;
	public string FishID;
	
	// Put the button in the correct initial state
	public void Start()
	{
		UpdateState();
	}
	
	// Update the enable/disable state of the button and related UI elements to reflect
	// recent changes in the player's save-game data
	
	void UpdateState()
	{
		// Availability is refreshed before the early return so the schedule and the spin button
		// stay current even while this object is inactive.
		bool isAvailable = Owner.SaveGame.Schedule.UpdateDailySpinAvailable();
		Owner.SetupDailySpinButton();
		if (!this.gameObject.activeSelf)
			return;
		
		this.GetComponent<Button>().interactable = isAvailable;
		// The spin is free only when it is available and no tries have been used. Otherwise the
		// lock icon and countdown are shown.
		if (isAvailable && Owner.SaveGame.GameData.DailySpin.TryCount == 0) 
		{
			// You have a free spin and we just want to allow the user to click the button to start playing
			
			LockedIcon.SetActive(false);
			Timer.GetComponent<Text>().enabled = false;
		} 
		else
		{
			LockedIcon.SetActive(true);
			Timer.GetComponent<Text>().enabled = true;
		}
		
		var nextAvailable = Owner.SaveGame.Schedule.NextDailySpinAvailable;
		// Remove the handler before re-adding it so repeated updates keep at most one. A default
		// DateTime means no next spin, and then no handler is left.
		this.Timer.OnCountdownFinished -= UpdateState;
		if (nextAvailable != default(DateTime))
		{
			this.Timer.ToDate = nextAvailable;
			this.Timer.OnCountdownFinished += UpdateState;
		}
	}
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	public void OpenDialog()
	{
		PickOneDialog.Show(Owner.SaveGame, FishID);
		
		// Clear the old registration first so reopening the dialog never registers DialogClosed
		// twice.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
		NotificationCenter.DefaultCenter.AddObserver(DialogClosed, "StaticDialogHidden");
	}
	
	
	// React to the event sent when the Pick One dialog is closed
	
	void DialogClosed(Notification note)
	{
		UpdateState();
		// One-shot: stop listening once the dialog has closed.
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
}
