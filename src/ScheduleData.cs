/*
 * Container of launch dates, reward timings and gameplay counters that is saved through
 * ReflectionSerializable; it holds no logic of its own.
 */
using System;
using Rebar.Saving;

public class ScheduleData : ReflectionSerializable
{
    public DateTime LastFreeGiftRedeemed;
    public DateTime LastLaunch;
    public int ConsecutiveDays;
    public DateTime DoublePayoutDate;
    /// <summary>
    /// Counters default to 0 and dates to DateTime.MinValue until set.
    /// </summary>
    [Optional] public int GamesWithoutHotspot;
    [Optional] public int CastsWithoutCompletingJigPattern;
    [Optional] public int LastBuyLureReminderLevel;
    [Optional] public int LastUpgradeReminderLevel;
    [Optional] public int ConsecutiveSoloGames;
    [Optional] public int LastShortRodLevel;
    [Optional] public int LongSessionsToday;
    [Optional] public bool IAPAdDisplayed;

    [Optional]
    public DateTime FirstLaunch;
    [Optional]
    public DateTime LastDailySpinActivationDate;

    [Optional]
    public bool TipSheetDiscountAvailable;
    [Optional]
    public bool FreeTipSheetEarned;
}
