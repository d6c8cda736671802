/*
 * Tracks day-based and count-based player history kept in the save's schedule data. This covers
 * launch streaks and bonus days, free gift and daily spin cooldowns, long sessions for an in-app
 * purchase ad, and counters that decide when rescue tutorials are due. BecomeCurrentGame rolls the
 * daily values forward and subscribes to game, shop, jig pattern and tutorial notifications, and
 * ResignCurrentGame unsubscribes. The handlers update the counters, and the boolean members
 * compare them with TackleBox settings that have built-in defaults.
 */
using System;
using Rebar;
using Rebar.Config;
using Rebar.Util;

public class ScheduleManager {
    private readonly SaveGame SaveGame;
    /// <summary>
    /// Schedule data of the game data present at construction; every read and write goes through
    /// this reference.
    /// </summary>
    private readonly ScheduleData Schedule;

    public ScheduleManager(SaveGame saveGame) {
        SaveGame = saveGame;
        Schedule = SaveGame.GameData.Schedule;
    }

    public void BecomeCurrentGame() {
        DateTime now = GameTime.Now;
        DateTime today = now.Date;
        // The day after the last launch. If the last launch was the 4th and today is the 5th, they
        // match and the streak grows; if today is the 7th, the 5th is earlier and the streak
        // restarts at 1.
        DateTime lastLaunchDay = Schedule.LastLaunch.AddDays(1d).Date;

        // LastLaunch is stored as a bare date, so a second launch on the same day changes nothing.
        // If the clock went back, neither branch runs, but LastLaunch still moves to today.
        if(Schedule.LastLaunch != today) {

            if(lastLaunchDay == today) {
                // We launched yesterday
                Schedule.ConsecutiveDays++;
                Schedule.LongSessionsToday = 0;

            } else if(lastLaunchDay < today) {
                Schedule.ConsecutiveDays = 1;
                Schedule.LongSessionsToday = 0;
            }

            Schedule.LastLaunch = today;
        }

        // A default activation date means no spin has started a cooldown. MaxValue marks a cleared
        // cooldown, which NextDailySpinAvailable maps to MinValue so any time is past it.
        if(Schedule.LastDailySpinActivationDate != default(DateTime) && now > NextDailySpinAvailable && SaveGame.GameData.DailySpin.TryCount > 0) {
            Schedule.LastDailySpinActivationDate = DateTime.MaxValue;
            SaveGame.GameData.DailySpin.ResetToNewDay();
        }

        // These stay registered until ResignCurrentGame removes them.
        NotificationCenter.DefaultCenter.AddObserver(FishingEnded, "GameFishingEnded");
        NotificationCenter.DefaultCenter.AddObserver(ItemPurchased,
                                                     "ShopItemPurchased");
        NotificationCenter.DefaultCenter.AddObserver(JigPatternCompleted, "JigPatternFinishedNotification");
        NotificationCenter.DefaultCenter.AddObserver(TutorialStarted, "TutorialBegan");
    }

    public void WillSaveForPause() {
        // The minimum is scaled by 1000 before the comparison, so the default of 300 gives a
        // threshold of 300000 session-time units.
        if(TimeUtil.AppCurrentSessionTime >= 
            1000 * TackleBox.Instance.GetIntValue("IAPAd.MinSessionDurationSeconds", null, 300)) 
        {
            Schedule.LongSessionsToday++;
        }
        if(SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog)) {
            // Set only once, on the first pause save after the claim dialog tutorial; a default
            // value means not yet set.
            if(Schedule.FirstLaunch == default(DateTime)) {
                Schedule.FirstLaunch = GameTime.Now;
            }
        }
    }

    public void ResignCurrentGame() {
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }

    //
    // Double payout days
    //

    public bool IsBonusDay() {
        int consecDays = Schedule.ConsecutiveDays;
        // True on streak days 7, 14, 21 and so on; day 0 is excluded by the greater-than-6 test.
        return SaveGame.Tutorials.HasSeenTutorial(Tutorial.ClaimDialog) && consecDays > 6 && (consecDays % 7 == 0);
    }

    public bool PayoutsDoubledToday() {
        return Schedule.DoublePayoutDate == GameTime.Now.Date;
    }

    public void ActivateDoublePayouts() {
        if(IsBonusDay()) {
            Schedule.DoublePayoutDate = GameTime.Now.Date;
        }
    }

    //
    // Free gift
    //

    public bool FreeGiftAvailable() {
        // Defaults are level 2 and 21600 seconds since the last redemption; the time must be
        // strictly past that point.
        double minLevel = TackleBox.Instance.GetValue("FreeGift.MinLevel", null, 2);
        if(SaveGame.GameData.Player.Level < minLevel) {
            return false;
        }

        double delay = TackleBox.Instance.GetValue("FreeGift.Delay", null, 21600);
        return GameTime.Now > Schedule.LastFreeGiftRedeemed + TimeSpan.FromSeconds(delay);
    }

    //
    // Iap ad
    //

    private void FishingEnded(Notification note) {
        CastResult cast = note.UserInfo.Get<CastResult>("cast", null);
        // Notifications without a cast are ignored. End reasons other than a catch or a reel-in
        // leave the jig counter unchanged.
        if(cast != null) {
            GameFishingEndReason reason = note.UserInfo.Get<GameFishingEndReason>("reason", GameFishingEndReason.None);
            if(reason == GameFishingEndReason.FishCaught) {
                Schedule.CastsWithoutCompletingJigPattern = 0;
            } else if(reason == GameFishingEndReason.ReeledIn) {
                Schedule.CastsWithoutCompletingJigPattern++;
            }

            if(cast.Hotspot != HotspotType.None) {
                Schedule.GamesWithoutHotspot = -1; // This gets incremented in GameComplete()
            }
        }
    }

    public void GameComplete(Game game) {
        Schedule.GamesWithoutHotspot++;
        if(game is TournamentGame) {
            Schedule.ConsecutiveSoloGames = 0;
        } else {
            Schedule.ConsecutiveSoloGames++;
        }
    }

    private void ItemPurchased(Notification note) {
        StoreItemBundle store = note.UserInfo.Get<StoreItemBundle>("item", null);
        if(store == null) { return; }

        InventoryItem item = TackleBox.Instance.Inventory.Get(store.PrimaryInventoryItem);
        if(item is Lure) {
            // Recording the level keeps ShouldHavePurchasedLureByNowButHasNot false until the
            // player is two levels higher.
            Schedule.LastBuyLureReminderLevel = SaveGame.GameData.Player.Level;

        } else if(item is Rod || item is Reel) {
            // int.MaxValue keeps ShouldHavePurchasedUpgradeByNowButHasNot false until the upgrade
            // or short rod tutorial stores the current level again.
            Schedule.LastUpgradeReminderLevel = int.MaxValue;
        }
    }

    private void JigPatternCompleted(Notification note) {
        Schedule.CastsWithoutCompletingJigPattern = 0;
    }

    private void TutorialStarted(Notification note) {
        Tutorial tut = note.UserInfo.Get<Tutorial>("tutorial", default(Tutorial));

        // Starting a rescue tutorial resets the counter or level that made it due; other tutorials
        // are ignored.
        switch(tut) {
        case Tutorial.RescueJigPattern:
            Schedule.CastsWithoutCompletingJigPattern = 0;
            break;

        case Tutorial.RescueEnterTournament:
            Schedule.ConsecutiveSoloGames = 0;
            break;

        case Tutorial.RescueUpgradeRodReel:
            Schedule.LastUpgradeReminderLevel = SaveGame.GameData.Player.Level;
            break;

        case Tutorial.RescueBuyLure:
            Schedule.LastBuyLureReminderLevel = SaveGame.GameData.Player.Level;
            break;

        case Tutorial.ShortRod:
            Schedule.LastUpgradeReminderLevel = SaveGame.GameData.Player.Level;
            Schedule.LastShortRodLevel = SaveGame.GameData.Player.Level;
            break;
        }
    }

    public void IAPAdDisplayed() {
        Schedule.IAPAdDisplayed = true;
    }


    public bool HotspotNotHitRecently {
        // Default thresholds are 3 games without a hotspot, 5 casts without a finished jig pattern
        // and 5 solo games in a row.
        get { return Schedule.GamesWithoutHotspot >= TackleBox.Instance.GetIntValue("Tutorial.RescueHotspotGameCount", null, 3); }
    }
    public bool JigNotCompletedRecently {
        get { return Schedule.CastsWithoutCompletingJigPattern >= TackleBox.Instance.GetIntValue("Tutorial.RescueJigCastCount", null, 5); }
    }
    public bool HasNotEnteredTournamentRecently {
        get { return Schedule.ConsecutiveSoloGames >= TackleBox.Instance.GetIntValue("Tutorial.RescueTournamentSoloGameCount", null, 5); }
    }

    public bool ShouldHavePurchasedLureByNowButHasNot {
        get {
            int level = SaveGame.GameData.Player.Level;
            // At level 5, a reminder level of 3 gives true (3 < 4) and 4 gives false; below level
            // 3 the result is false.
            return level >= 3 && Schedule.LastBuyLureReminderLevel < level - 1;
        }
    }

    public bool ShouldHavePurchasedUpgradeByNowButHasNot {
        get {
            int level = SaveGame.GameData.Player.Level;
            return level >= 3 && Schedule.LastUpgradeReminderLevel < level - 1;
        }
    }

    public bool UserProbablyForgotTheyHaveAShortRod {
        get { return Schedule.LastShortRodLevel < SaveGame.GameData.Player.Level; }
    }

    public bool ReadyForIAPAd() {
        // The ad is offered at most once, and only after today's long sessions reach the setting
        // (default 4). BecomeCurrentGame zeroes that count when the launch day moves forward.
        if(Schedule.IAPAdDisplayed) { return false; }
        int sessionCount = TackleBox.Instance.GetIntValue("IAPAd.MinSessionCount", null, 4);
        if(Schedule.LongSessionsToday < sessionCount) { return false; }

        return true;
    }

    //
    // Daily Spin
    //
    
    public int DaysSinceFirstLaunch {
        get {
            // Counts whole calendar days, so a first launch late yesterday gives 1.
            if(Schedule.FirstLaunch == default(DateTime)) { return 0; }
            return (GameTime.Now.Date - Schedule.FirstLaunch.Date).Days;
        }
    }

    public void DailySpinActivated() {
        // Only the first try of a cycle records the time, so the cooldown runs from the first
        // spin.
        if(SaveGame.GameData.DailySpin.TryCount == 1) {
            Schedule.LastDailySpinActivationDate = GameTime.Now;
        }
    }

    public DateTime NextDailySpinAvailable {
        get {
            if(Schedule.LastDailySpinActivationDate == DateTime.MaxValue) {
                return DateTime.MinValue;
            } else {
                // The default delay is 57600 seconds after that first spin.
                return Schedule.LastDailySpinActivationDate + TimeSpan.FromSeconds(TackleBox.Instance.GetValue("DailySpin.Delay", null, 57600));
            }
        }
    }

    public bool UpdateDailySpinAvailable() {
        bool haveTriedDailySpin = SaveGame.GameData.DailySpin.TryCount > 0;
        // With no tries, or with the cooldown over, the marker is cleared and true is returned;
        // the day is reset only when tries were used. Otherwise the result is whether any tries
        // remain.
        if(!haveTriedDailySpin || GameTime.Now > NextDailySpinAvailable) {
            Schedule.LastDailySpinActivationDate = DateTime.MaxValue;
            if(haveTriedDailySpin) {
                SaveGame.GameData.DailySpin.ResetToNewDay();
            }
            return true;
        }

        return SaveGame.GameData.DailySpin.TriesRemaining() > 0;
    }
}
