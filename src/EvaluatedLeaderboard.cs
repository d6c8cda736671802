/*
 * Defines a leaderboard action that submits a score when its expression fires, together with
 * metadata holding the player's final lure, selected line and a running count of submissions. The
 * leaderboard id comes from the Android-specific key or the generic one, and a leading '#' on an
 * enabled board keeps the id but blocks submission. For weight boards tied to a specific location,
 * the submit callback reloads the weekly scores. When it finds the player's entry whose score
 * context matches the submitted metadata, it posts HighScorePostedNotification with that entry's
 * rank under RankKey.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using UnityEngine;

public class EvaluatedLeaderboard : EvaluatedAction
{
    public const string HighScorePostedNotification = "EvaluatedLeaderboardHighScorePosted";
    public const string RankKey = "rank";

    public readonly string LeaderboardID;
    public readonly IEvaluatorExpression<double> Score;
    public readonly GameLeaderboards.LeaderboardType Type;
    public readonly bool CanSubmitScores;
    public readonly string Location;
    public readonly string Fish;
    public readonly bool ChecksForHighScores;

    public EvaluatedLeaderboard(Dictionary<string, object> dict, int sortOrder)
            : base(dict, sortOrder)
    {
        // Find ID

        LeaderboardID = dict.Get<string, string, object>("leaderboardID-Android", string.Empty);
        if (string.IsNullOrEmpty(LeaderboardID))
        {
            LeaderboardID = dict.Get<string, string, object>("leaderboardID", string.Empty);
        }

        // Disabled leaderboards still have IDs but don't report scores
        if (Enabled && !string.IsNullOrEmpty(LeaderboardID) && LeaderboardID[0] == '#' && LeaderboardID.Length > 1)
        {
            LeaderboardID = LeaderboardID.Substring(1);
            CanSubmitScores = false;
        }
        else
        {
            // CanSubmitScores copies Enabled at this point, and the score check below can still
            // clear Enabled; base.EvaluateAction checks Enabled again, so a disabled board never
            // submits.
            Enabled = Enabled && (!string.IsNullOrEmpty(LeaderboardID) && LeaderboardID[0] != '#');
            CanSubmitScores = Enabled;
        }

        // Parse expression

        string scoreString = dict.Get<string, string, object>("score", string.Empty);
        Score = ExpressionParser.ParseInfixToExpression<double>(scoreString, Application.isPlaying);
        // A missing or constant score expression disables the board.
        if (Score == null || Score.IsConstant)
        {
            Debug.LogWarning("Constant score for leaderboard " + LeaderboardID + ". Disabling.");
            Enabled = false;
        }

        // Parse metadata

        var typeString = dict.Get<string, string, object>("leaderboardType", "topAngler");
        // Unknown types fall back to FishCount and log a warning.
        switch (typeString)
        {
            case "topAngler": Type = GameLeaderboards.LeaderboardType.TournamentPoints; break;
            case "fishCaught": Type = GameLeaderboards.LeaderboardType.FishCount; break;
            case "largestFish": Type = GameLeaderboards.LeaderboardType.FishWeight; break;
            default:
                Type = GameLeaderboards.LeaderboardType.FishCount;
                Debug.LogWarning("Unknown leaderboard type: " + typeString);
                break;
        }

        Location = dict.Get<string, string, object>("location", "global");

        if (Type == GameLeaderboards.LeaderboardType.FishWeight)
        {
            // Only weight boards read a fish name; every other type leaves Fish null.
            Fish = dict.Get<string, string, object>("fish", null);
        }
        else
        {
            Fish = null;
        }

        // Only location-specific weight boards check for high scores. For those, a completion
        // callback posts the rank notification.
        ChecksForHighScores = Type == GameLeaderboards.LeaderboardType.FishWeight && Location != "global";
    }

    public bool Global { get { return Location == "global"; } }

    public override bool EvaluateAction(SaveGame game, EvaluatorVariables context)
    {
        // Submission needs CanSubmitScores, a logged-in player and a non-zero base expression,
        // checked in that order.
        return CanSubmitScores && GameServices.IsLoggedIn() && base.EvaluateAction(game, context);
    }

    /// <summary>
    /// The generic id is checked first here, while the constructor prefers the Android id.
    /// </summary>
    protected override string GetDefaultID(Dictionary<string, object> dict)
    {
        if (dict.ContainsKey("leaderboardID"))
        {
            return dict.Get<string, string, object>("leaderboardID", string.Empty);
        }
        if (dict.ContainsKey("leaderboardID-Android"))
        {
            return dict.Get<string, string, object>("leaderboardID-Android", string.Empty);
        }
        if (dict.ContainsKey("leaderboardID-iOS"))
        {
            return dict.Get<string, string, object>("leaderboardID-iOS", string.Empty);
        }
        return null;
    }

    protected override void ActivateAction(SaveGame saveGame, EvaluatorVariables context)
    {
        double scoreDouble = Score.GetValue(context);
        
        // Without a game in the context, the metadata is empty and the submission counter is not
        // raised.
        var game = Game.GameFromContext(context);
        GameLeaderboards.ScoreMetadata metadata;
        if (game != null)
        {
            var player = game.Player;
            var finalLure = player.FinalLure;
            var selectedLine = player.SelectedLine;
            var playerData = saveGame.GameData.Player;
            // The pre-increment raises the saved counter before it is stored, so the first
            // submission carries 1.
            metadata = new GameLeaderboards.ScoreMetadata(finalLure, selectedLine, ++playerData.TotalLeaderboardScoresSubmitted);
        }
        else
        {
            metadata = new GameLeaderboards.ScoreMetadata(null, null, 0);
        }
        // The cast truncates toward zero: 12.9 is submitted as 12.
        long longScore = (long)scoreDouble;
        // The rank callback is attached only when ChecksForHighScores is set; otherwise null is
        // passed.
        LeaderboardsManager.SubmitScore(LeaderboardID, longScore, metadata.ToRaw(), ChecksForHighScores ? FinishedSubmit(longScore, metadata) : null);
    }

    private Action<bool> FinishedSubmit(long score, GameLeaderboards.ScoreMetadata metadata)
    {
        return delegate (bool success)
            {
                if (success)
                {
                    // A failed submission skips the reload entirely.
                    LeaderboardsManager.LoadScores(LeaderboardID, LeaderboardScope.Weekly, false, TimeSpan.FromMinutes(1), delegate (List<LeaderboardScore> newScores)
                        {
                            if (newScores != null && newScores.Count > 0)
                            {
                                var playerID = GameServices.PlayerID;
                                var metaString = metadata.ToRaw();
                                foreach (var newScore in newScores)
                                {
                                    // The player's entry is matched by player id, the same
                                    // metadata string that was submitted, and a rank of at least
                                    // 1.
                                    if (newScore.PlayerID == playerID && newScore.GetScoreContext() == metaString && newScore.Rank >= 1)
                                    {
                                        NotificationCenter.DefaultCenter.PostNotification(HighScorePostedNotification, this, new Dictionary<string, object>
                                        {
                                            { RankKey, (int)newScore.Rank },
                                        });
                                        // Only the first matching entry posts a notification.
                                        break;
                                    }
                                }
                            }
                        });
                }
            };
    }
}
