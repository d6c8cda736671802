/*
 * An award entry that unlocks a lake location or a whole lake, with the ID stored inside its Key.
 * Apply, GetDisplayString and GetValidity each look the ID up in TackleBox, first as a location
 * and then as a lake. Apply and GetValidity cast the save to SaveGame. AddToDictionary writes the
 * ID into the loc list that AldedexAwardDataParser reads back.
 */
using Rebar.Config;
using Rebar.Util;
using Rebar.Saving;
using System.Collections.Generic;
public class AwardEntryLakeLocation : AwardEntry
{
    private const string KeyPrefix = "Award.Location.";
    private AldedexAwardType AldedexType = AldedexAwardType.LakeLocation;

    /// <summary>
    /// Placeholder key for the deserializer's use; LocationID reads &lt;Unset&gt; from it.
    /// </summary>
    internal AwardEntryLakeLocation() : base("Award.Location.<Unset>", 1)
    {
        // Empty
    }

    public AwardEntryLakeLocation(string locID) : base(KeyPrefix + locID, 1)
    {
        // Empty
    }

    /// <summary>
    /// Strips the prefix from Key, so an entry built with ID x has Key Award.Location.x and
    /// LocationID x.
    /// </summary>
    public string LocationID
    {
        get { return Key.Substring(KeyPrefix.Length); }
    }

    public override void Apply(ISaveGameBase saveGame, string source)
    {
        // The ID names a location or a whole lake; a locked lake is stored New, as unlocking one of
        // its locations does. IDs that match neither are skipped without error.
        var location = TackleBox.Instance.LakeLocations.Get(LocationID);
        var lake = TackleBox.Instance.Lakes.Get(LocationID);
        if (location != null)
        {
            ((SaveGame)saveGame).Lakes.UnlockLakeLocation(location);
        }
        else if (lake != null && ((SaveGame)saveGame).GameData.Lakes.GetStatus(lake.ID) == LakeData.LocationStatus.Locked)
        {
            ((SaveGame)saveGame).GameData.Lakes.SetStatus(lake.ID, LakeData.LocationStatus.New);
        }
    }

    public override string GetDisplayString()
    {
        // The ID names a location or, as MergedTransactionData adds it, a whole lake.
        var location = TackleBox.Instance.LakeLocations.Get(LocationID);
        if (location != null)
        {
            return location.Name;
        }
        var lake = TackleBox.Instance.Lakes.Get(LocationID);
        // Falls back to the raw ID when neither lookup finds it.
        return lake != null ? lake.Name : LocationID;
    }

    public override void AddToDictionary(Dictionary<string, object> dict)
    {
        var locList = dict.GetList<string>("loc");
        if (locList == null)
        {
            dict["loc"] = locList = new List<object>();
        }
        // Keeps the list free of duplicates when several entries name the same ID.
        if (locList.Contains(LocationID) == false)
        {
            locList.Add(LocationID);
        }
    }

    public override AwardEntry Combine(AwardEntry other)
    {
        // Returns this entry unchanged, whatever other is.
        return this;
    }
    public override AwardEntry.Validity GetValidity(ISaveGameBase saveGame)
    {
        var baseValid = base.GetValidity(saveGame);
        if (baseValid == AwardEntry.Validity.AlwaysInvalid)
        {
            return baseValid;
        }

        var location = TackleBox.Instance.LakeLocations.Get(LocationID);
        var lake = TackleBox.Instance.Lakes.Get(LocationID);
        // Valid only while the permanent status is Locked. An already unlocked location or lake,
        // or an ID matching neither, is ConditionallyInvalid rather than AlwaysInvalid.
        if (location != null)
        {
            return ((SaveGame)saveGame).Lakes.GetPermanentLocationStatus(location) == LakeData.LocationStatus.Locked ? AwardEntry.Validity.Valid : AwardEntry.Validity.ConditionallyInvalid;
        }
        else if (lake != null)
        {
            return ((SaveGame)saveGame).Lakes.GetPermanentLakeStatus(lake) == LakeData.LocationStatus.Locked ? AwardEntry.Validity.Valid : AwardEntry.Validity.ConditionallyInvalid;
        }

        return AwardEntry.Validity.ConditionallyInvalid;
    }


}
