/*
 * Serves weekly lake bonuses from configuration given as a list of weeks, where each week is a
 * list of per-lake bonus dictionaries. The constructor flattens those lists into one item list and
 * tags each dictionary with its week index. GetWeekIndex picks one configured week for each
 * calendar week, using a deterministic random draw seeded by the week number and the year.
 * GetFromLake then looks up the bonus by a combined week-and-lake ID.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rebar.Config;

public class WeeklyLakeBonusDatabase : ItemDatabase<WeeklyLakeBonus>
{
    public const System.DayOfWeek FirstDayOfWeeklyBonus = System.DayOfWeek.Thursday;

    /// <summary>
    /// Counts every top-level entry in the raw list, including entries that are not lists.
    /// </summary>
    private int Weeks;
    private DateTime LastCheck;
    private int LastWeekReturned;
    
    public WeeklyLakeBonusDatabase(List<object> itemDefinitions, TackleBox config) : base(GenerateProperItemList(itemDefinitions), config)
    {
        Weeks = (null == itemDefinitions) ? 0 : itemDefinitions.Count;
    }

    private static IEnumerable<object> GenerateProperItemList(List<object> list)
    {
        if(null == list)
        {
            return null;
        }
        // The index counts only the entries that are lists. The dictionaries are changed in place,
        // and the work happens only when the result is enumerated.
        var items = list.OfType<List<object>>().SelectMany((e, index) => e.OfType<Dictionary<string, object>>().Select(dict =>
        {
            dict["weekIndex"] = index;
            return dict;
        }));
        
        return items.Cast<object>();
    }

    public static string IDForLake(string lakeID, int weekIndex)
    {
        // Example: lake "L" in week 2 gives "2-L".
        return String.Format("{0}-{1}", weekIndex, lakeID);
    }

    public int GetWeekIndex(DateTime date)
    {
        if(0 == Weeks)
        {
            return 0;
        }
        // Only the last date and its result are cached, and the cache is hit only on an exact
        // DateTime match.
        if(date == LastCheck)
        {
            return LastWeekReturned;
        }
        LastCheck = date;
        int week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstDay, WeeklyLakeBonusDatabase.FirstDayOfWeeklyBonus);
        // Weeks begin on Thursday. The seed is week + 52 × year, so every date in the same
        // calendar week gives the same seed and therefore the same index in the range 0 to Weeks -
        // 1.
        int combination = week + date.Year * 52;

        LastWeekReturned = new Random(combination).Next(Weeks);

        return LastWeekReturned;
    }

    public WeeklyLakeBonus GetFromLake(string lakeID, DateTime time)
    {
        // The ID is built from the lake ID and the current week index. The result is whatever Get
        // returns, so a lake with no bonus that week gets the database's missing-item result.
        return Get(IDForLake(lakeID, GetWeekIndex(time)));
    }

    protected override WeeklyLakeBonus MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config)
    {
        // The flattened position becomes the item's index.
        return new WeeklyLakeBonus(dict, index);
    }
}
