using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// Base class for all challenges in the game.
/// Subclasses should create their own saveable class that extends
/// ChallengeData and cast saveGame stored ChallengeData objects
/// appropriately. 
/// </summary>
public abstract class Challenge : Item
{
    /// <summary>
    /// Group 1 is the number with optional thousands commas, group 2 is any non-digit text up to
    /// the unit, and group 3 is the unit. For example, "1,500 big pounds" gives "1,500", " big "
    /// and "pounds".
    /// </summary>
    private const string PoundsRegexStr = @"\b([0-9,]+)\b([^0-9]*?)(pounds?|lbs?)\b";

    protected readonly HashSet<string> FishTypes;
    protected bool NeedAllFishTypes;

    public string RemainingText;

    protected int Total;

    // The award for completing the challenge
    public AwardData Awards;

    // Whether or not can this challenge be cancelled
    public bool Skippable;

    // The allowed time for the challenge
    public int TimeAllowed;

    // Level that a player must be in order to complete this challenge
    public int MinLevel;

    public bool DoublePayout;

    // Function that returns zero if a given fish doesn't count, nonzero
    // if it does. Checked when FishTypes is not null/empty (escape clause)
    // but when FishTypes is empty, this function returning zero means a valid
    // fish is actually invalid.
    private EvaluatorFunc<double> FishFitsConstraints;

    private static Challenge defaultChallenge;

    public Challenge(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        List<object> fishList = dict.GetList("fishTypes");
        if (fishList != null && fishList.Count > 0)
        {
            FishTypes = new HashSet<string>(fishList.Cast<string>().ToList());
        }
        else
        {
            FishTypes = null;
        }

        // Forced to false when no fish types are listed, so ChallengeWeight then needs only one
        // matching type.
        NeedAllFishTypes = FishTypes != null && dict.GetValueType("needAllFish", false);

        RemainingText = dict.Get("remainingText", "{0} to go");

        Total = dict.GetValueType("value", 3);

        Awards = new AwardData();
        Awards.AddRaputation(dict.GetValueType("reputationAward", 20));
        Awards.AddBasicCurrency(dict.GetValueType("basicCurrencyAward", 0));
        Awards.AddPremiumCurrency(dict.GetValueType("premiumCurrencyAward", 0));

        TimeAllowed = dict.GetValueType("timeAllowed", -1);
        Skippable = dict.GetValueType("skippable", ID != "tutorialChallenge");
        MinLevel = dict.GetValueType("minLevel", 0);
        DoublePayout = dict.GetValueType("doublePayout", false);

        string Constraint = dict.Get("constraint", null as string);
        if (!string.IsNullOrEmpty(Constraint))
        {
            bool canUseTest;
            FishFitsConstraints = ExpressionParser.ParseInfixToFunction<double>(Constraint, out canUseTest);

            // Whether or not this was actually a test, fold it away into a
            // marker value, so when we check the fish types, it will be escaped
            if (FishFitsConstraints != null && canUseTest)
            {
                // A constraint that passes canUseTest is evaluated once here with a null context,
                // not once per fish.
                bool conditionIsTrue = NumberUtil.IsNonZero(FishFitsConstraints(null));
                // A true constraint is dropped, so every fish passes the constraint half of
                // DoesFishCount.
                FishFitsConstraints = null;
                if (!conditionIsTrue)
                {
                    // A false constraint becomes an empty type set, so Contains never matches and
                    // DoesFishCount rejects every fish.
                    FishTypes = new HashSet<string>();
                }
            }
        }
    }

    protected abstract float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame);

    public abstract float GetCurrentDisplayValue(ChallengeData challengeData, SaveGame saveGame);

    public virtual int DisplayTotal { get { return this.Total; } }

    /// <summary>
    /// Both halves must hold. A listed type matches either the species group (FishType) or the
    /// exact fish ID, and a null set accepts any fish.
    /// </summary>
    public virtual bool DoesFishCount(FishEntry fish, EvaluatorVariables context)
    {
        // If the constraint is true or if the constraint is unassigned
        // and our FishTypes set is assigned
        return (FishFitsConstraints == null || NumberUtil.IsNonZero(FishFitsConstraints(context)))
            && (this.FishTypes == null
            || this.FishTypes.Contains(fish.ReferenceFish.FishType)
            || this.FishTypes.Contains(fish.ReferenceFish.ID));
    }

    public string GetTime(float timeElapsed)
    {
        // Zero or negative (the default is -1) means the challenge is untimed.
        if (TimeAllowed <= 0)
        {
            return string.Empty;
        }

        // Elapsed time is truncated. For example, 300 allowed and 45.7 elapsed leaves 255, which
        // is shown as "4 min 15 sec.", while 180 left is shown as "3 minutes".
        int timeLeft = TimeAllowed - (int)timeElapsed;
        // Anything under a minute uses the seconds form, including zero or negative values once
        // the time has run out.
        if (timeLeft < 60)
        {
            return timeLeft + " seconds";
        }

        if (timeLeft % 60 == 0)
        {
            return timeLeft == 60 ? "1 minute" : timeLeft / 60 + " minutes";
        }

        return timeLeft / 60 + " min " + timeLeft % 60 + " sec.";
    }

    /// <summary>Gets/creates a description using the given params.</summary>
    /// <param name="format">Format for string (use "{0}" to include the
    /// amount of fish, etc.)</param>
    /// <param name="time">The units of time in string form</param>
    /// <param name="amount">The amount of some object (could be fish,
    /// could be cast lines, whatever)</param>
    /// <returns>The formatted description.</returns>
    protected virtual string GetDisplayAmount(
        string format, string time, int amount, bool useAlternativeUnits,
        SaveGame saveGame)
    {
        // The base version ignores the unit flag and the save game. {1} is always empty and {2} is
        // the time text.
        return string.Format(format, amount, string.Empty, time);
    }

    /// <summary>
    /// Returns <code>true</code> if the current value is higher or equal to
    /// the total.
    /// 
    /// Also returns <code>false</code> if <see cref="ChallengeData.ElapsedTime" />
    /// of
    /// <paramref name="challengeData" />
    /// is above the <see cref="TimeAllowed"/> and <see cref="TimeAllowed"/>
    /// is above <code>0</code>.
    /// </summary>
    /// <param name="challengeData">Data for the challenge.</param>
    /// <param name="saveGame">Global save game</param>
    /// <returns><code>true</code> if challenge was completed,
    /// <code>false</code> otherwise.</returns>
    public virtual bool IsChallengeCompletedSuccessfully(
        ChallengeData challengeData, SaveGame saveGame)
    {
        // Truncated before the comparison, so 2.9 of a total of 3 is not complete.
        int currentValue = (int)GetCurrentValue(challengeData, saveGame);

        // Elapsed time is also truncated here, so 300.9 seconds against 300 allowed still counts
        // as within the time.
        return (TimeAllowed <= 0
            || (int)challengeData.ElapsedTime <= TimeAllowed)
            && !(currentValue < this.Total);
    }

    public virtual bool IsChallengeFailed(
        ChallengeData challengeData, SaveGame saveGame)
    {
        return TimeAllowed > 0
            && challengeData.ElapsedTime > TimeAllowed;
    }

    public virtual string GetGoalText(ChallengeData challengeData, SaveGame saveGame)
    {
        float currentValue = challengeData != null
            ? GetCurrentValue(challengeData, saveGame) : 0;

        // Negative once the total is exceeded. For example, a total of 3 with 1.5 done leaves 1.5,
        // which CeilToInt turns into 2.
        float amountToCatch = Total - currentValue;

        float timeElapsed = challengeData != null
            ? challengeData.ElapsedTime : 0;

        return
            GetDescriptionWithCorrectUnit(
            GetDisplayAmount(
                  Description,
                  GetTime(timeElapsed),
                  Mathf.CeilToInt(amountToCatch), true, saveGame));
    }

    public virtual string GetRemainingText(ChallengeData challengeData, SaveGame saveGame)
    {
        float currentValue = challengeData != null
            ? GetCurrentValue(challengeData, saveGame) : 0;

        float amountToCatch = Total - currentValue;

        float timeElapsed = challengeData != null
            ? challengeData.ElapsedTime : 0;

        return GetDescriptionWithCorrectUnit(GetDisplayAmount(
            RemainingText,
            GetTime(timeElapsed),
            Mathf.CeilToInt(amountToCatch), 
            true, saveGame));
    }

    private static string GetDescriptionWithCorrectUnit(string description)
    {
        // local units
        if (Units.Imperial)
            return description;

        // Rewrites every pound amount in the text, including numbers inside longer sentences.
        description = Regex.Replace(description, PoundsRegexStr,
            WeightFormat, RegexOptions.IgnoreCase);

        return description;
    }

    private static string WeightFormat(Match match)
    {
        string weight = match.Groups[1].Captures[0].Value;
        string text = match.Groups[2].Captures[0].Value;
        // AllowThousands with the invariant culture parses "1,500" as 1500 whatever the device
        // culture is.
        int weightInt = int.Parse(weight, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        // Rounded up to whole kilograms. Group 2 is kept, so any words between the number and the
        // unit survive.
        string output = Mathf.CeilToInt(Units.PoundsToKG(weightInt))
            + text + "kg";
        return output;
    }

    public virtual int ChallengeWeight(LakeLocation location, SaveGame saveGame)
    {
        // This needs at least two locations on the tutorial lake. There, only the tutorial
        // challenge can be picked.
        if (location.Lake.ID == "lakeTutorial"
            && location.ID == location.Lake.LocationIDs[1])
        {
            return (ID == "tutorialChallenge") ? 2 : -1000;
        }

        if (FishTypes != null)
        {
            int count = FishTypes.Intersect(location.GetFishInLocation()).Count();

            // If we don't need all fish types, just need one, otherwise,
            // must catch all fish.
            int shouldEqual = NeedAllFishTypes ? FishTypes.Count : 1;
            // -1000 is the rejection marker. IsInvalid treats any negative weight as invalid.
            if (count < shouldEqual)
            {
                return -1000;
            }
        }

        // exception to prevent the Tutorial Challenge
        // from being rendered in the pick list
        return (ID == "tutorialChallenge")
            ? -1000 : 0;
    }

    public bool IsInvalid(LakeLocation location, SaveGame saveGame)
    {
        return ChallengeWeight(location, saveGame) < 0
            || saveGame.GameData.Player.Level < MinLevel;
    }

    public static Challenge DefaultChallenge
    {
        get
        {
            if (defaultChallenge == null)
            {
                var data = new Dictionary<string, object>();
                data.Add("id", "defaultChallenge");
                data.Add("name", "Default challenge");
                // Only id and name are set, so every other field takes its constructor default: a
                // total of 3, 20 reputation, untimed and skippable.
                defaultChallenge = new TotalCountChallenge(data, 0);
            }
            return defaultChallenge;
        }
    }
}
