/*
 * Defines an expirable item that expires on the date TimeUtil.GetNextDateOnDayOfWeek returns for
 * the start date and the configured weekday, which defaults to Thursday.
 */
using System.Collections.Generic;
using Rebar.Config;
using Rebar.Util;

public class ExpireOnDayOfWeekItem : ExpirableItem
{
    private System.DayOfWeek BeginningOfWeek;

    public ExpireOnDayOfWeekItem(Dictionary<string, object> dict, int sortOrder)
        : base(dict, sortOrder)
    {
        BeginningOfWeek = dict.GetValueType<System.DayOfWeek>("date", System.DayOfWeek.Thursday);
    }

    public override System.DateTime CalculateExpirationDate(System.DateTime startDate)
    {
        // Date drops the time of day, so the expiration falls at midnight on that day.
        return TimeUtil.GetNextDateOnDayOfWeek(startDate, BeginningOfWeek).Date;
    }
}
