using System.Collections.Generic;
using System.Linq;
using Rebar.Config;

/// <summary>
/// The challenges of the configuration ("challenges"). "type" picks the class: count (the
/// default), weight, length or achievement.
/// </summary>
public class ChallengeDatabase : ItemDatabase<Challenge>
{
    public ChallengeDatabase(List<object> itemDefinitions, TackleBox config) : base(itemDefinitions, config)
    {
    }

    protected override Challenge MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
    {
        switch (type)
        {
            case "weight":
                return new TotalWeightChallenge(dict, index);
            case "length":
                return new TotalLengthChallenge(dict, index);
            case "achievement":
                return new AchievementChallenge(dict, index);
            default:
                return new TotalCountChallenge(dict, index);
        }
    }

    /// <summary>
    /// The challenges the save may get at the spot, except the one given. Never empty: with none,
    /// the default challenge.
    /// </summary>
    public List<Challenge> GetValidChallenges(LakeLocation location, SaveGame saveGame, Challenge exclude)
    {
        List<Challenge> valid = GetItems().Where(e => e != exclude && !e.IsInvalid(location, saveGame)).ToList();
        if (valid.Count == 0)
        {
            valid.Add(Challenge.DefaultChallenge);
        }
        return valid;
    }
}
