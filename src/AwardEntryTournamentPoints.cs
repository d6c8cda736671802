/*
 * Adds tournament points to the player's per-lake tally in the save, keyed by the lake ID that
 * SetLake records. Entries merge only with tournament-point entries for the same lake.
 */
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;

/// <summary>
/// Tournament points, counted for the lake set with SetLake (none: counted without a lake); in
/// dictionaries under "pts".
/// </summary>
public class AwardEntryTournamentPoints : AwardEntry
{
    private const string AwardKey = "Award.TournamentPoints";
    private AldedexAwardType AldedexType = AldedexAwardType.TournamentPoints;
    /// <summary>
    /// The empty string is the key for points not tied to any lake.
    /// </summary>
    private string LakeID = string.Empty;

    /// <summary>
    /// Used by the parser before the fields are deserialized.
    /// </summary>
    internal AwardEntryTournamentPoints() : base(AwardKey, 0)
    {
    }

    public AwardEntryTournamentPoints(int amount) : base(AwardKey, amount)
    {
    }

    public void SetLake(Lake lake)
    {
        LakeID = lake == null ? string.Empty : lake.ID;
    }

    public override void Apply(ISaveGameBase saveGame, string source)
    {
        var points = ((SaveGame)saveGame).GameData.Player.LakeTournamentPoints;
        SecureValue held;
        // A lake with no tally yet starts from 0, so 50 points make 50; an existing 120 becomes
        // 170.
        points[LakeID] = (points.TryGetValue(LakeID, out held) ? (int)held : 0) + Amount;
    }

    public override AwardEntry Combine(AwardEntry other)
    {
        var points = other as AwardEntryTournamentPoints;
        if (points == null || points.LakeID != LakeID)
        {
            return null;
        }
        var combined = new AwardEntryTournamentPoints(Amount + points.Amount);
        // The constructor leaves LakeID empty, so it is copied here to keep the merged award at
        // the same lake.
        combined.LakeID = LakeID;
        return combined;
    }

    public override void AddToDictionary(Dictionary<string, object> dict)
    {
        AddAmount(dict, "pts", Amount);
    }

    public override string GetDisplayString()
    {
        return Amount.ToString("N0") + " Tournament Points";
    }
}
