using System.Collections.Generic;
using Rebar;
using Rebar.Config;
using Rebar.Saving;

/// <summary>
/// Recovers in-app purchases the store still reports as unconsumed and offers to apply the matching
/// store items to this save.
/// </summary>
public static class LostIAPConsumer
{
    public static void CheckForUnconsumedInAppPurchases(SaveGame saveGame)
    {
        // always make sure we have all IAP purchases consumed
        List<StoreItem> unconsumedStoreItems = new List<StoreItem>();

        // Iterates over a copy so the unconsumed-purchase dictionary can change while the loop
        // consumes entries.
        foreach (var unconsumedPurchase in new List<IAPPurchase>(IAP.UnconsumedPurchases.Values))
        {
            // A recorded transaction means the goods were already granted, so the purchase is only
            // consumed and never offered again.
            if (saveGame.Transactions.TransactionExists(unconsumedPurchase.PurchaseID))
            {
                // IAP Code will deal with this
                IAP.consumePurchase(unconsumedPurchase);
            }
            else
            {
                StoreItem unconsumedItem = null;
                // The purchase is matched to a store item by product ID; a purchase with no
                // matching item is neither consumed nor offered.
                foreach (StoreItem storeItem in ConfigurationFile.Instance.Store)
                {
                    if (storeItem.Product != null && storeItem.Product.ProductId.Equals(unconsumedPurchase.ProductID))
                    {
                        // this store item has the same purchase ID as the unconsumed purchase
                        if (unconsumedItem == null)
                        {
                            unconsumedItem = storeItem;
                        }
                        else
                        {
                            // this is a duplicate product ID, this means we don't know which to choose so don't choose any of them :(
                            unconsumedItem = null;
                            // Two items sharing the product ID make the match ambiguous, so this
                            // purchase is skipped entirely.
                            break;
                        }
                    }
                }

                if (unconsumedItem != null)
                {
                    unconsumedStoreItems.Add(unconsumedItem);
                }
            }
        }

        // if we had found any items
        if (unconsumedStoreItems.Count > 0)
        {
            string message;
            if (1 == unconsumedStoreItems.Count)
            {
                message = "There is a pending purchase. Would you like to apply it to your account now?";
            }
            else
            {
                message = "There are " + unconsumedStoreItems.Count + " pending purchases. Would you like to apply them to your account now?";
            }

            // Only a Yes answer applies the items; on No nothing is purchased or consumed here.
            MessageQueue.GameMessages.QueueMessage(message, string.Empty, (result) =>
                {
                if (result.Result == DialogResult.Yes)
                {
                    foreach (StoreItem storeItem in unconsumedStoreItems)
                    {
                        storeItem.Purchase(saveGame, "PreviousUnconsumedPurchase").HandlePurchaseResult(saveGame);
                    }
                }
            }, "Yes", "No");
        }
    }
}
