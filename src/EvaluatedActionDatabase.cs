using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Saving;

/// <summary>
/// Actions the game evaluates after a catch, an outing or a tournament ("actions"). "type" picks
/// the class: achievement, leaderboard, quest, tournament, else a plain EvaluatedAction.
/// </summary>
public class EvaluatedActionDatabase : ItemDatabase<EvaluatedAction>
{
    public EvaluatedActionDatabase(List<object> itemDefinitions, TackleBox config) : base(itemDefinitions, config)
    {
    }

    /// <summary>
    /// All the actions of the given databases.
    /// </summary>
    public EvaluatedActionDatabase(params EvaluatedActionDatabase[] databases)
        : base(databases.SelectMany(e => e.GetUnorderedItems<EvaluatedAction>()))
    {
    }

    protected override EvaluatedAction MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
    {
        switch (type)
        {
            case "achievement":
                return new EvaluatedAchievement(dict, index);
            case "leaderboard":
                return new EvaluatedLeaderboard(dict, index);
            case "quest":
                return new EvaluatedQuestEvent(dict, index);
            case "tournament":
                return new EvaluatedTournament(dict);
            default:
                return new EvaluatedAction(dict, index);
        }
    }

    /// <summary>
    /// The leaderboards of the type at the lake (the global ones when lake is null), for the fish
    /// when one is given.
    /// </summary>
    public List<EvaluatedLeaderboard> GetLeaderboards(GameLeaderboards.LeaderboardType type, Lake lake, string fish = null)
    {
        string location = lake != null ? lake.ID : "global";
        return GetItems<EvaluatedLeaderboard>().Where(e => e.Type == type && e.Location == location && (fish == null || e.Fish == fish)).ToList();
    }

    /// <summary>
    /// Null when no achievement has the ID.
    /// </summary>
    public AwardData GetAwardForAchievement(string id)
    {
        EvaluatedAchievement achievement = Get<EvaluatedAchievement>(id);
        return achievement != null ? achievement.Award : null;
    }

    public override void Unload()
    {
        base.Unload();
        foreach (EvaluatedAction action in this)
        {
            action.Unload();
        }
    }
}
