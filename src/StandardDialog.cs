/*
 * Static helpers that queue alerts on GameMessages. ExplainWhyAwardCantBeClaimed reports the first
 * invalid currency entry of an award as a maxed-out currency. Otherwise it queues a generic alert.
 */
using System;
using Rebar.Saving;

public static class StandardDialog
{
    public static void ShowCurrencyMaxedOut(CurrencyType currency)
    {
        string name = currency.GetConfiguration().DisplayName;
        MessageQueue.GameMessages.QueueAlert("You've reached your current " + name + " limit! Spend some "+name+" or level up to increase your limit.");
    }

    public static void ExplainWhyAwardCantBeClaimed(SaveGame saveGame, AwardData toAward)
    {
        if(toAward == null || saveGame == null)
        {
            MessageQueue.GameMessages.QueueAlert("You can't do this because an error occurred.");
            return;
        }


        // Invalid entries that are not currency entries are skipped with continue. A
        // percent-of-basic entry reports the Basic currency.
        foreach(AwardEntry entry in toAward)
        {
            if(entry.GetValidity(saveGame) != AwardEntry.Validity.Valid)
            {
                CurrencyType type;
                if(entry is AwardEntryBasicCurrencyPercent)
                {
                    type = CurrencyType.Basic;
                }
                else if(entry is AwardEntryCurrency)
                {
                    type = ((AwardEntryCurrency)entry).Type;
                }
                else
                    continue;

                ShowCurrencyMaxedOut(type);
                return;
            }
        }

        // Callers must pass an award that is not valid for this save; a valid one throws instead
        // of queuing the generic alert.
        if(toAward.IsValid(saveGame))
            throw new ArgumentException("Valid data passed to ExplainWhyAwardCantBeClaimed!");

        MessageQueue.GameMessages.QueueAlert("You can't do this right now.");
    }
}
