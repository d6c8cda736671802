/*
 * An award entry that tops an inventory item up to a target count instead of adding a fixed
 * number. Apply, GetValidity and GetEntryForTransaction all rely on GetQuantity, the gap between
 * Amount and what the save already holds.
 */
using Rebar.Config;
using Rebar.Saving;
using Rebar.Util;
using System.Collections.Generic;

public class AwardEntryDurability : AwardEntryInventory
{
    /// <summary>
    /// Carries the tag value that AldedexAwardDataParser's deserializer maps to this class.
    /// </summary>
    private AldedexAwardType AldedexType = AldedexAwardType.Durability;
    /// <summary>
    /// Called by that deserializer, which then fills the fields from the dictionary.
    /// </summary>
    internal AwardEntryDurability() : base()
    {
        // Empty
    }
    public AwardEntryDurability(string inventoryItem, int amount) : base(inventoryItem, amount)
    {
        // Empty
    }

    public override void Apply(ISaveGameBase saveGame, string source)
    {
        saveGame.Inventory.AwardInGame(ItemID, GetQuantity(saveGame));
    }

    public override AwardEntry GetEntryForTransaction(ISaveGameBase saveGame)
    {
        var validity = GetValidity(saveGame);
        if (validity == AwardEntry.Validity.Valid)
        {
            // The transaction sees a plain inventory entry for the gap, not the target count.
            return new AwardEntryInventory(ItemID, GetQuantity(saveGame));
        }

        return null;
    }


    public override void AddToDictionary(Dictionary<string, object> dict)
    {
        var durList = dict.GetList<string>("dur");
        if (durList == null)
        {
            dict["dur"] = durList = new List<object>();
        }
        if ((int)Amount == 1)
        {
            durList.Add(ItemID);
        }
        else
        {
            durList.Add(new Dictionary<string, object>() { { "id", ItemID }, { "amt", (int)Amount} });
        }
    }

    /// <summary>
    /// For example, Amount 5 with 2 owned gives 3. Owning 5 or more gives 0 or less, which
    /// GetValidity reports as AlwaysInvalid.
    /// </summary>
    private int GetQuantity(ISaveGameBase saveGame)
    {
        return (int)Amount - saveGame.Inventory[ItemID];
    }

    public override AwardEntry.Validity GetValidity(ISaveGameBase saveGame)
    {
        return GetQuantity(saveGame) <= 0 ? AwardEntry.Validity.AlwaysInvalid : AwardEntry.Validity.Valid;
    }
}
