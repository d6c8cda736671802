/*
 * Shows one tournament in a list: title, minimum level, a start-notification button, and a
 * countdown with a progress bar. `Initialize` can be called again and again. Each call first
 * unhooks its timer handlers and cancels any pending `Refresh`, so handlers never stack. When a
 * countdown ends, `Refresh` asks the tournament to reload and then calls `Initialize` with the
 * result, which closes the loop. If the start time has passed but the tournament is not yet
 * active, the row polls with a growing delay.
 */
using UnityEngine;
using System;
using Rebar;
using Rebar.Util;
using Rebar.Sauron.TeamPlay;
using UnityEngine.UI;

public class TournamentInformationRow : MonoBehaviour
{
	public Text TournamentTitle;
	public Text RaputationLevel;
	public CountdownTimer CountdownTimer;
	public Button NotifyStart;
	public AldedexTournament Tournament;
	public Image CountdownProgressBar;
	
	DateTime CountingDownTo;
	
	SaveGame SaveGame;
	int RefreshCount;

	double Duration;

	public void Initialize(SaveGame saveGame, AldedexTournament tournament)
	{
		DateTime now = GameTime.Now;
		
		this.Tournament = tournament;
		this.SaveGame = saveGame;
		this.TournamentTitle.text = tournament.Title;
		this.RaputationLevel.text = "LVL " + tournament.MinimumLevel;
		
		bool isPlayerElgiible = saveGame.GameData.Player.Level >= tournament.MinimumLevel;
		// Two end times are used: entry is disabled from `EndDate`, but the row only shows the
		// tournament as over from `BufferedEndDate`.
		bool hasEnded = now >= tournament.EndDate;
		bool displayedExpired = now >= tournament.BufferedEndDate;
		AldedexTournament.UIState displayState = tournament.DisplayState(now);
		
		NotifyStart.gameObject.SetActive(isPlayerElgiible && displayState == AldedexTournament.UIState.NotStarted
		                                 && !AldedexLocalNotifications.IsTournamentStartNotificationScheduled(tournament));
		
		bool isActive = displayState == AldedexTournament.UIState.Active || displayState == AldedexTournament.UIState.ProcessingResults;
		// A `Button` on this same object is required. It is interactable only for an eligible
		// player while the tournament is active or processing results and `EndDate` has not
		// passed.
		GetComponent<Button>().interactable = isPlayerElgiible && isActive && !hasEnded;


		CountingDownTo = isActive
			? tournament.BufferedEndDate
			: tournament.StartDate;

		// Removing a handler that was never added does nothing, so these removals are harmless on
		// the first call.
		this.CountdownTimer.OnCountdownFinished -= Refresh;
		this.CountdownTimer.OnCountdownFinished -= CountdownFinished;
		this.CountdownTimer.OnTimeElapsed -= CountdownElapsed;
		CancelInvoke("Refresh");
		
		if (displayedExpired)
		{
			CountdownFinished();
		}
		else
		{
			this.CountdownTimer.OnCountdownFinished += CountdownFinished;
			if (!hasEnded && !displayedExpired)
			{
				CountdownProgressBar.fillAmount = 0;
				// The start time has passed, yet the state is not active. The row retries after 5
				// seconds times the retry count, so 5s, 10s, 15s…, and from the twelfth retry on
				// it waits a flat 60s.
				if (!isActive && CountingDownTo <= now)
				{
					this.CountdownTimer.Timer.text = "Stand By...";

					// Backoff w/ max backoff time of 60s
					RefreshCount++;
					Invoke("Refresh", Mathf.Min(5 * RefreshCount, 60));
				}
				else
				{
					if (isActive)
					{
						// The full span is `EndDate` minus `StartDate` in ticks, even though the
						// countdown runs to `BufferedEndDate`.
						Duration = (tournament.EndDate - tournament.StartDate).Ticks;
						this.CountdownTimer.OnTimeElapsed += CountdownElapsed;
					}
					this.CountdownTimer.Format = isActive ? "{0}:{1:D2}:{2:D2} Remaining": "Starts in {0}:{1:D2}:{2:D2}";
					this.CountdownTimer.ToDate = CountingDownTo;
					this.CountdownTimer.OnCountdownFinished += Refresh;
				}
			}
		}
		
		foreach (ConfigurableUIComponent comp in GetComponentsInChildren<ConfigurableUIComponent>(true))
		{
			comp.ApplyConfiguration(tournament.GetViewConfiguration(comp.name));
		}
	}

	void CountdownFinished()
	{
		CountdownProgressBar.fillAmount = 0;
		// The state is read one second ahead, so a countdown that fires right on a boundary sees
		// the state that follows it.
		AldedexTournament.UIState state = Tournament.DisplayState(GameTime.Now.AddSeconds(1));
		if (state == AldedexTournament.UIState.Expired)
		{
			this.CountdownTimer.Timer.text = "Tournament Over";
		}
		else if (state == AldedexTournament.UIState.ProcessingResults)
		{
			this.CountdownTimer.Timer.text = "Processing Results...";
		}
	}

	void CountdownElapsed(TimeSpan timeRemaining)
	{
		// `Duration` is 0 until an active `Initialize` sets it; the guard keeps the bar at its
		// reset value instead of dividing by zero. Example: 2h total with 30 min left gives a fill
		// of 0.25.
		if (Duration > 0)
		{
			CountdownProgressBar.fillAmount = (float)(timeRemaining.Ticks / Duration);	
		}
	}

	void Refresh()
	{
		// The button is disabled while the reload is pending; the `Initialize` that follows sets
		// it again.
		CancelInvoke("Refresh");
		
		// Update the state of Tournament and kick off delayed refresh if necessary
		this.GetComponent<Button>().interactable = false;
		Tournament.Refresh(String.Empty, (result, tournament) =>
		{
			// Bail if this row item was just destroyed
			if (!this || !(tournament is AldedexTournament))
				return;
			
			this.Initialize(this.SaveGame, tournament as AldedexTournament);
		});
	}
	
	public void RequestNotification()
	{
		// Once scheduled, the `IsTournamentStartNotificationScheduled` check in `Initialize` keeps
		// this button hidden on later refreshes.
		AldedexLocalNotifications.ScheduleTournamentStartNotification(Tournament);
		
		NotifyStart.gameObject.SetActive(false);
	}
}
