/*
 * Turns a stepped achievement into a challenge whose progress is read from the save game rather
 * than from caught fish. The Achievement property looks up the achievement by id in
 * TackleBox.Instance.AllActions on first use and copies its MaxSteps into the base Total.
 * ChallengeWeight uses that property to offer the challenge only to a logged-in player who has not
 * unlocked the achievement yet and has reached at least MinimumProgress of Total.
 */
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using UnityEngine;

public class AchievementChallenge : Challenge
{
    private string AchievementID;
    private float MinimumProgress;
    private EvaluatedAchievement achievement = null;

    public AchievementChallenge(Dictionary<string, object> dict, int index)
        : base(dict, index)
    {
        AchievementID = dict.Get<string, string, object>("achievementID", string.Empty);
        // MinimumProgress is a fraction of Total, compared in ChallengeWeight, with a default of
        // 0.9.
        MinimumProgress = dict.Get<float, string, object>("minimumProgress", 0.9f);
    }

    public EvaluatedAchievement Achievement
    {
        get
        {
            if (achievement == null)
            {
                achievement = TackleBox.Instance.AllActions.Get<EvaluatedAchievement>(AchievementID);
                // Only achievements with at least two steps and a progress expression qualify. A
                // failed lookup is not cached, so every access repeats the lookup.
                if (achievement == null || achievement.MaxSteps < 2 || achievement.TotalProgress == null)
                {
                    achievement = null;
                    return null;
                }
                // Total is assigned only here, so Achievement must be read before anything divides
                // by Total; ChallengeWeight's short-circuit order does that.
                Total = achievement.MaxSteps;
            }
            return achievement;
        }
    }

    public override bool DoesFishCount(FishEntry fish, EvaluatorVariables context)
    {
        return false;
    }

    public override bool IsChallengeCompletedSuccessfully(ChallengeData challengeData, SaveGame saveGame)
    {
        // A missing or unusable achievement counts as already completed.
        return Achievement == null || saveGame.Achievements.IsAchievementUnlocked(Achievement);
    }

    public override int ChallengeWeight(LakeLocation location, SaveGame saveGame)
    {
        // Example: with Total 10 and progress 8, 8 / 10 = 0.8 is below the 0.9 default, so the
        // weight is -1000; progress 9 passes and gets the base weight plus 1.
        if (Achievement == null || !GameServices.IsLoggedIn() || IsChallengeCompletedSuccessfully(null, saveGame) || GetCurrentValue(null, saveGame) / Total < MinimumProgress)
        {
            return -1000;
        }
        return base.ChallengeWeight(location, saveGame) + 1;
    }

    protected override float GetCurrentValue(ChallengeData challengeData, SaveGame saveGame)
    {
        if (Achievement == null || saveGame == null)
        {
            return 0;
        }
        var vars = new EvaluatorVariables();
        saveGame.AddToContext(vars);
        // The expression's double result is truncated toward zero, so 8.7 counts as 8.
        return (int)Achievement.TotalProgress.GetValue(vars);
    }

    public override float GetCurrentDisplayValue(ChallengeData challengeData, SaveGame saveGame)
    {
        return GetCurrentValue(challengeData, saveGame);
    }
}
