using Rebar.Util;
using Rebar.Saving;
using System;

/// <summary>
/// Amount holds a percentage, not currency. The real amount comes from the save's cap and balance
/// each time it is read.
/// </summary>
public class AwardEntryBasicCurrencyPercent : AwardEntryCurrency
{
    public AwardEntryBasicCurrencyPercent(int percentFrom100)
        : base(CurrencyType.Basic, percentFrom100)
    {

    }

    public override void Apply(ISaveGameBase saveGame, string source)
    {
        saveGame.Currency.Basic.AwardInGame(GetAmount(saveGame), source);
    }

    public override AwardEntry Combine(AwardEntry other)
    {
		if (other is AwardEntryBasicCurrencyPercent == false)
        {
            return null;
        }

        var o = (AwardEntryBasicCurrencyPercent)other;

        // Percentages add: 20 and 30 give 50. 60 and 60 give 120, which GetAmount treats as "fill
        // to the cap".
        return new AwardEntryBasicCurrencyPercent((int)Amount + (int)o.Amount);
    }

    public override AwardEntry GetEntryForTransaction(ISaveGameBase saveGame)
    {
        // Records a plain Basic currency entry holding the computed amount, not the percentage.
        return new AwardEntryCurrency(CurrencyType.Basic, GetAmount(saveGame)).GetEntryForTransaction(saveGame);
    }

    public int GetAmount(ISaveGameBase saveGame)
    {
        var maxBalance = saveGame.Currency.Basic.MaxBalance;
        var balance = saveGame.Currency.Basic.Balance;
        // Example: with cap 1000 and balance 800 the room is 200. 10% gives 100. 25% gives 250,
        // which is over 200, so it becomes 0.
        var maxAllowableBalanceAfterAward = maxBalance - balance;
        if ((int)Amount >= 100)
        {
            // If we're awarding 100% or more of the balance, just award enough to fill to the balance cap.
            return maxAllowableBalanceAfterAward;
        }

        // Convert Amount to a percentage
        var percentMultiplier = Mathd.Clamp01((int)Amount / 100.0);

        // Calculate the amount as a percentage of the maximum balance
        var amount = Mathd.RoundToInt(maxBalance * percentMultiplier);

        // Make sure we don't overflow the balance: if the amount is more than what
        // remains before the balance fills up, the amount is invalid (zero)
        if (amount > maxAllowableBalanceAfterAward)
        {
            amount = 0;
        }

        // It's not possible to award negative basic currency, for obvious reasons
        if (amount < 0)
        {
            return 0;
        }

        return amount;
    }

    public override AwardEntry.Validity GetValidity(ISaveGameBase saveGame)
    {
        // A full balance or a percentage too large for the remaining room gives 0, which makes the
        // entry always invalid.
        return GetAmount(saveGame) <= 0 ? AwardEntry.Validity.AlwaysInvalid : AwardEntry.Validity.Valid;
    }
}
