/*
 * Shows time-related state for debugging and lets the game's time scale and local-time settings be
 * changed. The constructor adds the editable controls. OnGUI first draws them through the base
 * class, then prints read-only values from the Rebar time utilities, Unity's Time, .NET DateTime
 * and the game's GameTime.
 */
using System;
using Rebar.Util;
using Rebar.Util.DesignConsole;

public class DesignConsoleTimeScreen : DesignConsoleScreen
{
    public DesignConsoleTimeScreen() : base("Time")
    {
        // Time scale is limited to the range 0 to 1 here, so it can only slow the game down or
        // pause it.
        AddSlider("Time Scale", 0, 1, () => UnityEngine.Time.timeScale, v => UnityEngine.Time.timeScale = v);
        AddToggle("Use Local Device Time", GameplayConfigurationConstants.Instance.UseLocalTime, value => GameplayConfigurationConstants.Instance.UseLocalTime = value);
        // Day offset can be set from -3 to 30 days.
        AddIntSlider("Day Offset", -3, 30, GameplayConfigurationConstants.Instance.LocalTimeDayOffset, value => GameplayConfigurationConstants.Instance.LocalTimeDayOffset = (int)value);
    }

    private GameplayConfigurationConstants Consts
    {
        get
        {
            return GameplayConfigurationConstants.Instance;
        }
    }

    private void ShowDateTime(string label, DateTime dateTime)
    {
        // The DateTime's Kind is printed alongside it, which shows whether a value is local, UTC
        // or unspecified.
        DesignConsoleTextControl.DisplayOnce(string.Format("  {0}: {1} {2}", label, dateTime, dateTime.Kind), false);
    }

    public override void OnGUI(DesignConsoleDisplayer displayer)
    {
        base.OnGUI(displayer);

        DesignConsoleTextControl.DisplayOnce("<b>Rebar Time Util</b>", false);
        DesignConsoleTextControl.DisplayOnce("  App Running Time: " + TimeUtil.AppRunningTime, false);
        ShowDateTime("Best Guess Current Date/Time", TimeUtil.BestGuessCurrentDateTime);
        DesignConsoleTextControl.DisplayOnce("  Boot Time: " + TimeUtil.BootTime, false);
        DesignConsoleTextControl.DisplayOnce("  Current Time: " + TimeUtil.CurrentTime, false);
        ShowDateTime("Current Date", TimeUtil.CurrentDate);
        DesignConsoleTextControl.DisplayOnce("  Has Server Time: " + TimeUtil.HasServerTime, false);

        // The source found for server-time timestamps is reused below to shift the timestamp.
        String timeSource = TimeManager.Instance.AnySourceForTimestampType(Timestamp.TimestampType.ServerTime);
        DesignConsoleTextControl.DisplayOnce("  Time Source: " + timeSource, false);

        Timestamp ts = Timestamp.NewElapsedRealtimeTimestamp();
        Timestamp wallTS = TimeManager.Instance.ConvertElapsedRealtime(ts, " wallClock");
        Timestamp shiftedWallTS = TimeManager.Instance.ConvertElapsedRealtime(ts, timeSource);
        // The same elapsed-realtime timestamp is converted through two sources, and the difference
        // is turned from milliseconds into seconds. For example, a 1500 ms gap prints "+1.500 s",
        // and negative values keep their own minus sign.
        double timeChange = ((double)shiftedWallTS.TimestampMillis - wallTS.TimestampMillis) / 1000.0;
        DesignConsoleTextControl.DisplayOnce("  Server Time offset: " + (timeChange >= 0 ? "+" : "") + timeChange.ToString("F3") + " s", false);

        DesignConsoleTextControl.DisplayOnce("<b>Unity Time</b>", false);
        DesignConsoleTextControl.DisplayOnce("  Time:" + UnityEngine.Time.time, false);
        DesignConsoleTextControl.DisplayOnce("  Unscaled Time:" + UnityEngine.Time.unscaledTime, false);
        DesignConsoleTextControl.DisplayOnce("  Fixed Time:" + UnityEngine.Time.fixedTime, false);
        DesignConsoleTextControl.DisplayOnce("  Realtime Since Startup:" + UnityEngine.Time.realtimeSinceStartup, false);
        DesignConsoleTextControl.DisplayOnce("  Time Since Level Load:" + UnityEngine.Time.timeSinceLevelLoad, false);

        DesignConsoleTextControl.DisplayOnce("<b>.NET DateTime</b>", false);
        ShowDateTime("Now", DateTime.Now);

        DesignConsoleTextControl.DisplayOnce("<b>Aldedex GameTime</b>", false);
        ShowDateTime("Now", GameTime.Now);
    }
}
