/*
 * Edits the schedule part of a given save game's data. The fields cover the launch streak, the
 * last launch date and the double payout date, ad and session counters, and the daily spinner.
 * Each control reads or writes through the save game captured by the constructor, so changes apply
 * to that live object immediately.
 */
using System;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleScheduleDataScreen : DesignConsoleScreen
{
    public DesignConsoleScheduleDataScreen(SaveGame saveGame) : base("Schedule Data")
    {
        // Consecutive days is clamped to zero or more.
        AddIntTextField("Consecutive days launched", () => saveGame.GameData.Schedule.ConsecutiveDays, value => saveGame.GameData.Schedule.ConsecutiveDays = value, 0, int.MaxValue);
        AddButton("Make Double Payout Day Today", () => saveGame.GameData.Schedule.DoublePayoutDate = GameTime.Now.Date);
        AddButton("Make Last Launch Yesterday", () => saveGame.GameData.Schedule.LastLaunch = GameTime.Now.AddDays(-1).Date);
        AddButton("Make Last Launch Two Days Ago", () => saveGame.GameData.Schedule.LastLaunch = GameTime.Now.AddDays(-2).Date);
        AddToggle("Has Seen IAP Ad", saveGame.GameData.Schedule.IAPAdDisplayed, value => saveGame.GameData.Schedule.IAPAdDisplayed = value);
        AddIntTextField("Long Sessions Today", () => saveGame.GameData.Schedule.LongSessionsToday, value => saveGame.GameData.Schedule.LongSessionsToday = value);
        AddButton("Reset \"Daily Spinner\" For Today", () => saveGame.GameData.DailySpin.ResetToNewDay());
		// This sets the last activation to Now minus the configured delay plus 10 seconds, so
		// activation plus delay falls 10 seconds from now. For example, with a delay of 100
		// seconds the activation is set 90 seconds in the past.
		AddButton("Expire \"Daily Spinner\" in 10 seconds", () => saveGame.GameData.Schedule.LastDailySpinActivationDate = GameTime.Now.AddSeconds(-TackleBox.Instance.GetValue("DailySpin.Delay", null, 57600d) + 10));
    }
}
