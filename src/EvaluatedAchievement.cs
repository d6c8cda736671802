/*
 * Defines an achievement action that either unlocks outright or, when "increment", "total" and
 * "maxSteps" are all configured, reports stepped progress to the save game. Evaluation has two
 * phases: PrepareEvaluateAction stores a snapshot of the progress expression, then EvaluateAction
 * runs the base expression and, if that does not fire, activates when progress has risen since the
 * snapshot. ActivateAction does nothing for achievements whose flag at UniqueIndex is already set
 * in the save game. The award is built from the "award" child dictionary on first access.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public delegate void AchievementProgressDelegate(EvaluatedAchievement achievement, int achievementChange, int newProgress);

public class EvaluatedAchievement : EvaluatedAction
{
    public readonly string AchievementID;
    public readonly IEvaluatorExpression<double> IncrementStep = null;
    public readonly IEvaluatorExpression<double> TotalProgress = null;
    public readonly int MaxSteps;
    public readonly string TierID;
    public readonly int TierIndex;
    public readonly int UniqueIndex;

    private Dictionary<string, object> AwardDict = null;
    private AwardData ConstructedAward = null;
    /// <summary>
    /// NaN means no snapshot exists; PrepareEvaluateAction sets it and EvaluateAction resets it
    /// after comparing.
    /// </summary>
    private double OldProgress = double.NaN;

    /// <summary>
    /// The base item takes its sort order from "index", falling back to the sortOrder argument.
    /// </summary>
    public EvaluatedAchievement(Dictionary<string, object> dict, int sortOrder)
            : base(dict, dict.Get<int, string, object>("index", sortOrder))
    {
        // Find ID
        AchievementID = dict.Get<string, string, object>("achievementID-Android", string.Empty);
        // The Android-specific id wins over the generic "achievementID".
        if (string.IsNullOrEmpty(AchievementID))
        {
            AchievementID = dict.Get<string, string, object>("achievementID", string.Empty);
        }

        // An id that is empty or starts with '#' disables the achievement.
        Enabled = Enabled && (!string.IsNullOrEmpty(AchievementID) && AchievementID[0] != '#');

        // By default every three consecutive sort orders share a tier: sortOrder 7 gives tier "2".
        TierID = dict.Get<string, string, object>("tierID", (sortOrder / 3).ToString());
        TierIndex = dict.GetValueType<int>("tierIndex", sortOrder);

        // UniqueIndex indexes the save game's achievement flags in ActivateAction, so a missing
        // value stops construction.
        UniqueIndex = dict.GetValueType<int>("uniqueIndex", -1);
        if (UniqueIndex < 0)
        {
            throw new System.Exception("Missing Unique Index");
        }

        string incStepString = dict.Get<string, string, object>("increment", string.Empty);
        string totalString = dict.Get<string, string, object>("total", string.Empty);
        MaxSteps = dict.Get<int, string, object>("maxSteps", 0);

        // Stepped progress needs all three settings; otherwise both expressions stay null and
        // ActivateAction unlocks directly.
        if (!string.IsNullOrEmpty(incStepString) && !string.IsNullOrEmpty(totalString) && MaxSteps > 0)
        {
            IncrementStep = ExpressionParser.ParseInfixToExpression<double>(incStepString, Application.isPlaying);
            TotalProgress = ExpressionParser.ParseInfixToExpression<double>(totalString, Application.isPlaying);

            // A failed parse, or a constant increment or total that evaluates to zero, disables
            // the achievement.
            if (IncrementStep == null || TotalProgress == null)
            {
                Enabled = false;
            }
            else if (IncrementStep.IsConstant && !IncrementStep.GetValue(null).IsNonZero())
            {
                Debug.LogWarning("Achievement " + AchievementID + " has invalid increment: " + incStepString);
                Enabled = false;
            }
            else if (TotalProgress.IsConstant && !TotalProgress.GetValue(null).IsNonZero())
            {
                Debug.LogWarning("Achievement " + AchievementID + " has invalid total: " + totalString);
                Enabled = false;
            }
        }
        else
        {
            IncrementStep = null;
            TotalProgress = null;
        }

        AwardDict = dict.GetChildDictionary("award");
    }

    public AwardData Award
    {
        get
        {
            if (ConstructedAward == null)
            {
                ConstructedAward = AwardDataParser.Instance.ConstructFromDictionary(AwardDict, null);
                // The dictionary is dropped once consumed, so the award is parsed only once.
                AwardDict = null;
            }
            return ConstructedAward;
        }
    }

    public override void PrepareEvaluateAction(SaveGame game, EvaluatorVariables context)
    {
        // Without stepped progress no snapshot is taken, and EvaluateAction relies on the base
        // expression alone.
        if (Enabled && IncrementStep != null && TotalProgress != null && MaxSteps > 0)
        {
            OldProgress = TotalProgress.GetValue(context);
        }
        else
        {
            OldProgress = double.NaN;
        }
    }

    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context)
    {
        // Logged-out players never get achievement progress or unlocks.
        if (!GameServices.IsLoggedIn()) { return false; }
		bool result = base.EvaluateAction(game, context);
        // The progress comparison runs only when the base expression did not fire and a snapshot
        // exists.
        if (!result && !double.IsNaN(OldProgress))
        {
            // Get new progress, and see if we went up
            bool increased = (TotalProgress.GetValue(context) > OldProgress);

            // Reset OldProgress for the next evaluation
            OldProgress = double.NaN;

            // Finally, award achievement if we increased
            if (increased)
			{
				// Example: a snapshot of 4 followed by a current value of 5 activates the action.
				ActivateAction(game, context);
                result = true;
            }
        }
		return result;
    }

    protected override string GetDefaultID(Dictionary<string, object> dict)
    {
        // The generic id is checked first here, then the Android and iOS ids.
        if (dict.ContainsKey("achievementID"))
        {
            return dict.Get<string, string, object>("achievementID", null);
        }
        if (dict.ContainsKey("achievementID-Android"))
        {
            return dict.Get<string, string, object>("achievementID-Android", null);
        }
        if (dict.ContainsKey("achievementID-iOS"))
        {
            return dict.Get<string, string, object>("achievementID-iOS", null);
        }
        return null;
    }

    /// <summary>
    /// Forcefully unlocks the given achievement
    /// </summary>
    public void ForceUnlockAchievement(SaveGame saveGame)
    {
        saveGame.Achievements.UnlockAchievement(this);
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context)
    {
        // The save game flag for this achievement is already set, so nothing more is recorded.
        if (!saveGame.GameData.Achievements[UniqueIndex])
        {
            if (IncrementStep != null && TotalProgress != null && MaxSteps > 0)
            {
                // Both values are truncated to int before they are passed to the save game.
                int step = (int)IncrementStep.GetValue(context);
                int total = (int)TotalProgress.GetValue(context);
                saveGame.Achievements.SetOrIncrementAchievementProgress(this, step, total);
            }
            else
            {
                saveGame.Achievements.UnlockAchievement(this);
            }
        }
    }
}
