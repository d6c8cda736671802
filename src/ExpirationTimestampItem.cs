/*
 * Defines an expirable item whose expiration is the fixed "timestamp" from its configuration,
 * whatever start date is passed in; a missing timestamp gives DateTime.MinValue.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class ExpirationTimestampItem : ExpirableItem
{
    private System.DateTime ExpirationDate = System.DateTime.MinValue;

    public ExpirationTimestampItem(Dictionary<string, object> dict, int sortOrder)
        : base(dict, sortOrder)
    {
        ExpirationDate = dict.GetDateTime("timestamp", System.DateTime.MinValue, System.DateTime.MinValue);
    }

    public override System.DateTime CalculateExpirationDate(System.DateTime startDate)
    {
        return ExpirationDate;
    }
}
