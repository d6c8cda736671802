using System.Collections.Generic;
using System.Linq;
using Rebar.Config;

/// <summary>
/// The fishing spots of the configuration ("locations"), each unlocked at a player level.
/// </summary>
public class LakeLocationDatabase : ItemDatabase<LakeLocation>
{
    public LakeLocationDatabase(List<object> itemDefinitions, TackleBox config) : base(itemDefinitions, config)
    {
    }

    protected override LakeLocation MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
    {
        return new LakeLocation(dict, index);
    }

    /// <summary>
    /// The spots unlocked at or below the level.
    /// </summary>
    public IEnumerable<LakeLocation> GetAllUnlocked(int level)
    {
        return GetItems().Where(e => e.UnlockLevel <= level);
    }

    /// <summary>
    /// The spots that going from oldLevel up to newLevel unlocks (oldLevel excluded, newLevel
    /// included).
    /// </summary>
    public IEnumerable<LakeLocation> GetUnlockedBetweenLevels(int oldLevel, int newLevel)
    {
        return GetItems().Where(e => e.UnlockLevel > oldLevel && e.UnlockLevel <= newLevel);
    }
}
