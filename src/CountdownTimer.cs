/*
 * Shows a countdown to a target date in a UI Text and raises events as it runs. All instances
 * share one static list and one scheduled callback. StartCounter refreshes a timer and lists it
 * while time remains. ScheduleTick arms the callback just after the next whole second, and Tick
 * refreshes the listed timers, drops finished ones and re-arms while any remain.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public class CountdownTimer : MonoBehaviour
{
	/// <summary>
	/// Arguments 0 to 2 are total hours, minutes and seconds, so 1 day 2 h 3 min 4 s left shows as
	/// 26:03:04 with the default.
	/// </summary>
	[Multiline]
	public string Format = "{0}:{1:D2}:{2:D2}";
	[Multiline]
	public string ExpiredMessage = string.Empty;

	public Text Timer;
	private static List<CountdownTimer> ActiveTimers;
	private static object ActiveCounter;
	private static List<CountdownTimer> ActiveTimerSwap = new List<CountdownTimer>();

	private DateTime toDate;
	public DateTime ToDate
	{
		get { return toDate; }
		set {
			// Setting a date refreshes the display and rejoins the shared tick, so an expired
			// timer counts again if the new date is later.
			this.toDate = value.Truncate(TimeSpan.FromSeconds(1));
			StartCounter(this);
		}
	}

	private string relatedExpirable;
	public string RelatedExpirable
	{
		get { return relatedExpirable; }
		set
		{
			if (relatedExpirable != value)
			{
				if (relatedExpirable != null)
					NotificationCenter.DefaultCenter.RemoveObserver(this, "ExpirableItemExpirationDateChanged", null);

				if (value != null)
					NotificationCenter.DefaultCenter.AddObserver(ExpirationDateChanged, "ExpirableItemExpirationDateChanged", null, false);

				relatedExpirable = value;
			}
		}
	}

	public event Action OnCountdownFinished;
	public event Action<TimeSpan> OnTimeElapsed;

	private void Start()
	{
		StartCounter(this);
	}

	private static void StartCounter(CountdownTimer timer)
	{
		if (ActiveTimers == null)
			ActiveTimers = new List<CountdownTimer>();

		DateTime realNow = GameTime.Now;
		DateTime now = realNow.Truncate(TimeSpan.FromSeconds(1));

		// Update now, so that timers don't appear at a previous value
		if (timer.UpdateCountdown(now))
		{
			if (!ActiveTimers.Contains(timer))
				ActiveTimers.Add(timer);

			// A callback is armed only when none is pending, so one tick serves all timers. A
			// timer that is not listed (no Text, or already expired) still shows its final state
			// from the call above.
			if (ActiveCounter == null)
				ScheduleTick(realNow, now);
		}
	}

	private static void ScheduleTick(DateTime realNow, DateTime truncatedNow)
	{
		// realNow is passed in so that drift caused by slow updates doesn't accumulate

		// Stop any existing counter
		if (ActiveCounter != null)
			ThreadingUtil.Instance.CancelRunLater(ActiveCounter);

		// Start a new counter
		DateTime tickTime = truncatedNow.AddSeconds(1);
		// Example: realNow 10:00:05.300 gives a tick at 10:00:06 and an interval of 0.7 s. The
		// extra 0.01 s lands the callback past the boundary, so truncating there yields the new
		// second.
		TimeSpan interval = tickTime - realNow;
		ActiveCounter = ThreadingUtil.Instance.RunLater(Tick, (float)interval.TotalSeconds + 0.01f);
	}

	private static void StopCounter(CountdownTimer timer)
	{
		if (ActiveTimers == null)
			return;

		ActiveTimers.Remove(timer);

		if (ActiveTimers.Count == 0)
		{
			ThreadingUtil.Instance.CancelRunLater(ActiveCounter);
			ActiveCounter = null;
		}
	}

	private static void Tick()
	{
		if (ActiveTimers == null)
			return;

		DateTime realNow = GameTime.Now;
		DateTime now = realNow.Truncate(TimeSpan.FromSeconds(1));

		// Iterating a snapshot lets timers be removed here, and lets handlers raised by
		// UpdateCountdown call StartCounter or StopCounter, without breaking the loop.
		ActiveTimerSwap.AddRange(ActiveTimers);

		foreach (CountdownTimer timer in ActiveTimerSwap)
		{
			try
			{
				// Unity's == treats destroyed components as null, so they are dropped here. A
				// timer that throws is logged and stays listed, and it does not stop the others
				// from updating.
				if (timer == null || !timer.UpdateCountdown(now))
					ActiveTimers.Remove(timer);
			}
			catch (Exception e)
			{
				Debug.LogError(e, timer);
			}
		}
		ActiveTimerSwap.Clear();

		// This callback has already fired, so its handle is cleared rather than cancelled, also when
		// no timer is left, so that the next StartCounter schedules a tick again.
		ActiveCounter = null;

		// Resume counter
		if (ActiveTimers.Count > 0)
		{
			ScheduleTick(realNow, now);
		}
	}

	private void ExpirationDateChanged(Notification note)
	{
		// The notification comes from any expirable item, so only a sender whose ID matches
		// RelatedExpirable changes the date. A missing expiration key yields default(DateTime).
		ExpirableItem expirable = (ExpirableItem)note.Sender;
		if (expirable.ID == this.relatedExpirable)
			this.ToDate = (DateTime)DictionaryExtensions.Get(note.UserInfo, "expiration", default(DateTime));
	}

	private void OnDisable()
	{
		StopCounter(this);
	}

	private void OnEnable()
	{
		StartCounter(this);
	}

	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void OnApplicationFocus(bool focusStatus)
	{
		if (focusStatus)
		{
			StartCounter(this);
		}
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		if (!pauseStatus)
		{
			StartCounter(this);
		}
	}

	private bool UpdateCountdown(DateTime now)
	{
		if (!Timer)
			return false;

		TimeSpan time = this.toDate.ToUniversalTime() - now;

		Timer.text = string.Format(Format, (int)(time.TotalHours), time.Minutes, time.Seconds);

		if (OnTimeElapsed != null)
			OnTimeElapsed(time);

		// If time == TimeSpan.Zero, we won't update until the next callback
		if (time.Ticks < 0)
		{
			// Returning false drops the timer. OnCountdownFinished fires on every update that
			// finds the time negative, including each StartCounter call on an already expired
			// timer.
			Timer.text = string.IsNullOrEmpty(ExpiredMessage) ? string.Format(Format, 0, 0, 0) : ExpiredMessage;

			if (OnCountdownFinished != null)
				OnCountdownFinished();

			return false;
		}

		return true;
	}
}
