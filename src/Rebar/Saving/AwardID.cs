namespace Rebar.Saving
{
    /// <summary>
    /// Awards the game gives by name (AwardIDAdditions maps them to config paths). The daily catch
    /// awards run in fish size order; DailyCatchManager reaches them as FishCoins_Perfect plus the
    /// fish's level, so the FishCoins names are the same awards.
    /// </summary>
    public enum AwardID
    {
        GreatCatch,
        LevelUp,
        DailyCatchMedium,
        DailyCatchLarge,
        DailyCatchMonster,
        DailyCatchLegendary,
        FishCoins_Perfect = DailyCatchMedium,
        FishCoins_Large = DailyCatchLarge,
        FishCoins_Monster = DailyCatchMonster,
        FishCoins_Legendary = DailyCatchLegendary,
    }
}
