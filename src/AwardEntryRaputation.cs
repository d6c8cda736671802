/*
 * An award entry of a fixed amount that adds that amount to the save's Raputation when applied;
 * two such entries merge by summing.
 */
using Rebar.Saving;
using System.Collections.Generic;

/// <summary>
/// Raputation (experience) for the player; in dictionaries under "rap".
/// </summary>
public class AwardEntryRaputation : AwardEntry
{
    private const string AwardKey = "Award.Raputation";
    private AldedexAwardType AldedexType = AldedexAwardType.Raputation;

    internal AwardEntryRaputation() : base(AwardKey, 0)
    {
    }

    public AwardEntryRaputation(int amount) : base(AwardKey, amount)
    {
    }

    /// <summary>
    /// The save passed in must be the game's SaveGame for this cast; source is not used.
    /// </summary>
    public override void Apply(ISaveGameBase saveGame, string source)
    {
        ((SaveGame)saveGame).Raputation.AwardRaputation(Amount);
    }

    public override AwardEntry Combine(AwardEntry other)
    {
        // Example: entries of 300 and 200 give one of 500; any other entry type gives null.
        return other is AwardEntryRaputation ? new AwardEntryRaputation(Amount + other.Amount) : null;
    }

    public override void AddToDictionary(Dictionary<string, object> dict)
    {
        AddAmount(dict, "rap", Amount);
    }

    public override string GetDisplayString()
    {
        // N0 groups digits and drops decimals, so 12500 shows as "12,500 Reputation" in an English
        // culture.
        return Amount.ToString("N0") + " Reputation";
    }
}
