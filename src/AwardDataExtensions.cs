/*
 * Extension methods that add typed award entries to an AwardData and look them up again. Each Add
 * helper appends an entry only when its amount is above zero, or, for lake locations, when the ID
 * is non-empty. It returns the same AwardData so calls can be chained, as AldedexAwardDataParser
 * does. Each Get helper returns the first entry of its kind, or null when there is none, so later
 * entries of the same type are not seen by it.
 */
using Rebar.Saving;
using System.Linq;

public static class AwardDataExtensions
{
    public static AwardData AddRaputation(this AwardData self, int amount)
    {
        if (amount > 0)
        {
            self.Add(new AwardEntryRaputation(amount));
        }
        return self;
    }

    public static AwardData AddTournamentPoints(this AwardData self, int amount)
    {
        if (amount > 0)
        {
            self.Add(new AwardEntryTournamentPoints(amount));
        }
        return self;
    }

    public static AwardData AddBasicCurrency(this AwardData self, int amount)
    {
        if (amount > 0)
        {
            self.Add(new AwardEntryCurrency(CurrencyType.Basic, amount));
        }
        return self;
    }

    public static AwardData AddPremiumCurrency(this AwardData self, int amount)
    {
        if (amount > 0)
        {
            self.Add(new AwardEntryCurrency(CurrencyType.Premium, amount));
        }
        return self;
    }

    /// <summary>
    /// The value is a percent of the basic currency cap, not a currency amount.
    /// AwardEntryBasicCurrencyPercent converts it when applied: for example, 10 with a cap of 500
    /// and an empty balance gives 50.
    /// </summary>
    public static AwardData AddBasicCurrencyPercent(this AwardData self, int percentFrom100)
    {
        if (percentFrom100 > 0)
        {
            self.Add(new AwardEntryBasicCurrencyPercent(percentFrom100));
        }
        return self;
    }

    /// <summary>
    /// Adds to the award data that the specified item will have its durability restored
    /// up to the specified amount of durability.
    /// </summary>
    public static AwardData AddDurability(this AwardData self, string id, int amount)
    {
        if (amount > 0)
        {
            self.Add(new AwardEntryDurability(id, amount));
        }
        return self;
    }

    /// <summary>
    /// Adds to the award data that the specified lake location will be unlocked.
    /// </summary>
    public static AwardData AddLakeLocation(this AwardData self, string locID)
    {
        if (string.IsNullOrEmpty(locID) == false)
        {
            self.Add(new AwardEntryLakeLocation(locID));
        }
        return self;
    }

    public static AwardEntryRaputation GetRaputation(this AwardData self)
    {
        return self.OfType<AwardEntryRaputation>().FirstOrDefault();
    }

    /// <summary>
    /// AwardEntryBasicCurrencyPercent derives from AwardEntryCurrency with CurrencyType.Basic, so a
    /// percent entry can be returned here, and its Amount is then a percent.
    /// </summary>
    public static AwardEntryCurrency GetBasicCurrency(this AwardData self)
    {
        return self.OfType<AwardEntryCurrency>().FirstOrDefault(
            e => e.Type == CurrencyType.Basic
        );
    }

    public static AwardEntryCurrency GetPremiumCurrency(this AwardData self)
    {
        return self.OfType<AwardEntryCurrency>().FirstOrDefault(
            e => e.Type == CurrencyType.Premium
        );
    }

    public static AwardEntryTournamentPoints GetTournamentPoints(this AwardData self)
    {
        return self.OfType<AwardEntryTournamentPoints>().FirstOrDefault();
    }

    /// <summary>
    /// Compares against the ID left after the Award.Location. key prefix is stripped, so it must
    /// match exactly.
    /// </summary>
    public static AwardEntryLakeLocation GetLakeLocation(this AwardData self, string locID)
    {
        return self.OfType<AwardEntryLakeLocation>().FirstOrDefault(
            e => e.LocationID == locID
        );
    }

}
