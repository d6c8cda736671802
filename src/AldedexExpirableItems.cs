/*
 * Builds expirable items from configuration and adds date checks to ExpirablesManager for the tip
 * sheet and large-purchase items. Setup registers a factory that turns the type strings "date" and
 * "timestamp" into item classes and returns null for any other type. The query methods find each
 * item by its fixed ID in TackleBox.Instance.Expirables. They then ask the manager passed as self
 * for that item's expiration date and compare it with the given reference date.
 */
using System;
using Rebar.Config;
using Rebar.Saving;

public static class AldedexExpirableItems
{
    public const string DefaultLakeLicenseID = "minnetonkaLicense";
    public const string OneWeekTipSheetID = "tipSheet";
    public const string SubscriptionTipSheetID = "tipSheet90";
    public const string LargePurchaseMarkerID = "largePurchase";

    public static void Setup()
    {
        ItemDatabase<ExpirableItem>.AddItemFactory((index, type, dict, config) =>
        {
            if ("date".Equals(type))
            {
                return new ExpireOnDayOfWeekItem(dict, index);
            }
            if ("timestamp".Equals(type))
            {
                return new ExpirationTimestampItem(dict, index);
            }
            return null;
        });
    }

    /// <summary>
    /// Returns the later of the one-week and subscription expirations. An item that is missing
    /// counts as DateTime.MinValue, so if neither is configured the result is DateTime.MinValue.
    /// </summary>
    public static DateTime GetTipSheetExpirationDate(this ExpirablesManager self)
    {
        DateTime oneWeekExpiration = DateTime.MinValue;
        DateTime subscriptionExpiration = DateTime.MinValue;

        ExpirableItem item = TackleBox.Instance.Expirables.Get(OneWeekTipSheetID);
        if (null != item)
        {
            oneWeekExpiration = self.GetExpirationDate(item);
        }

        item = TackleBox.Instance.Expirables.Get(SubscriptionTipSheetID);
        if (null != item)
        {
            subscriptionExpiration = self.GetExpirationDate(item);
        }

        return oneWeekExpiration > subscriptionExpiration ? oneWeekExpiration : subscriptionExpiration;
    }

    /// <summary>
    /// Either tip sheet is enough. The comparison is strict, so an expiration equal to
    /// referenceDate already counts as expired.
    /// </summary>
    public static bool HasTipSheet(this ExpirablesManager self, System.DateTime referenceDate)
    {
        ExpirableItem oneWeekItem = TackleBox.Instance.Expirables.Get(OneWeekTipSheetID);
        if (null != oneWeekItem && self.GetExpirationDate(oneWeekItem) > referenceDate)
        {
            return true;
        }

        ExpirableItem subscriptionItem = TackleBox.Instance.Expirables.Get(SubscriptionTipSheetID);
        if (null != subscriptionItem && self.GetExpirationDate(subscriptionItem) > referenceDate)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same strict rule as HasTipSheet. A missing marker item always gives false.
    /// </summary>
    public static bool HasMadeRecentLargePurchase(this ExpirablesManager self, System.DateTime referenceDate)
    {
        ExpirableItem item = TackleBox.Instance.Expirables.Get(LargePurchaseMarkerID);
        return ((item != null) && (self.GetExpirationDate(item) > referenceDate));
    }
}
