/*
 * Holds the IDs of the default gear and registers the factory that builds inventory items from
 * configuration type strings. Each GetDefault extension method works down the same fallback chain:
 * first the item with the fixed ID, then the first item of that type in the database, then the
 * type's built-in static default. GetSponsorships counts how many configured sponsorships the
 * player's inventory owns.
 */
using System;
using System.Linq;
using Rebar;
using Rebar.Config;

public static class AldedexInventoryItems
{
    /// <summary>
    /// The tutorial lure and the default lure use the same ID value.
    /// </summary>
    public const string TutorialLureID = "lure_originalfloater";
    public const string DefaultLureID = "lure_originalfloater";
    public const string DefaultRodID = "rod_spinner1";
    public const string DefaultReelID = "reel_spinner1";
    public const string DefaultLineID = "line_promix4";
    public const string UnlockAllID  = "unlockall";

    public static Lure GetDefaultLure(this InventoryItemDatabase self)
    {
        // The null-coalescing chain moves to the next source only when the previous one gives
        // null.
        return self.Get<Lure>(DefaultLureID) ?? self.GetItems< Lure>().FirstOrDefault() ?? Lure.DefaultLure;
    }

    public static Rod GetDefaultRod(this InventoryItemDatabase self)
    {
        return self.Get<Rod>(DefaultRodID) ?? self.GetItems<Rod>().FirstOrDefault() ?? Rod.DefaultRod;
    }

    public static Reel GetDefaultReel(this InventoryItemDatabase self)
    {
        return self.Get<Reel>(DefaultReelID) ?? self.GetItems<Reel>().FirstOrDefault() ?? Reel.DefaultReel;
    }

    public static FishingLine GetDefaultLine(this InventoryItemDatabase self)
    {
        return self.Get<FishingLine>(DefaultLineID) ?? self.GetItems<FishingLine>().FirstOrDefault() ?? FishingLine.DefaultLine;
    }

    public static void Setup()
    {
        // Six type strings map to item classes. Any other type returns null from this factory.
        ItemDatabase<InventoryItem>.AddItemFactory((index, type, dict, config) =>
        {
            if ("lure".Equals(type))
            {
                return new Lure(dict, index);
            }
            if ("rod".Equals(type))
            {
                return new Rod(dict, index);
            }
            if ("line".Equals(type))
            {
                return new FishingLine(dict, index);
            }
            if ("reel".Equals(type))
            {
                return new Reel(dict, index);
            }
            if ("sponsorship".Equals(type))
            {
                return new Sponsorship(dict, index);
            }
            if ("dailyCatchSlot".Equals(type))
            {
                return new DailyCatchSlot(dict, index);
            }
            return null;
        });
    }

    public static int GetSponsorships(this Rebar.Saving.InventoryManager self)
    {
        // Counts each sponsorship type once if the player owns any of it, so quantity does not
        // affect the result.
        return TackleBox.Instance.Inventory.GetItems<Sponsorship>().Count(e => self.OwnAny(e.ID));
    }
}
