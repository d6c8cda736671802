using System;
using System.Collections.Generic;
using System.Globalization;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// Builds awards from their dictionary form (config payouts, server answers, ToDictionary):
    /// "basic"/"premium": amount; "inv": [id | {"id", "amt"}]; "exp": [expirable id];
    /// "tf": [{"cur", "amt" a day, "days"}]. An amount is a number or an expression evaluated with
    /// the context. The game puts its own parser (with its own keys) in Instance at start.
    /// </summary>
    public class AwardDataParser
    {
        public static AwardDataParser Instance { get; set; } = new AwardDataParser();

        public virtual AwardData ConstructFromDictionary(Dictionary<string, object> dict, EvaluatorVariables context = null)
        {
            var award = new AwardData();
            foreach (CurrencyType type in EnumUtil.GetValues<CurrencyType>(true))
            {
                int amount = ParseAmount(dict, type.ToString().ToLowerInvariant(), context, 0);
                if (amount > 0)
                {
                    award.AddCurrency(type, amount);
                }
            }
            foreach (object item in dict.GetList("inv") ?? new List<object>())
            {
                var itemDict = item as Dictionary<string, object>;
                string id = itemDict == null ? item.ToString() : itemDict.Get("id", string.Empty);
                int amount = itemDict == null ? 1 : ParseAmount(itemDict, "amt", context, 1);
                if (amount > 0 && id.Length > 0)
                {
                    award.Add(new AwardEntryInventory(id, amount));
                }
            }
            foreach (object item in dict.GetList("exp") ?? new List<object>())
            {
                award.Add(new AwardEntryExpirable(item.ToString()));
            }
            foreach (Dictionary<string, object> fund in dict.GetList("tf") ?? new List<object>())
            {
                CurrencyType type;
                if (Enum.TryParse(fund.Get("cur", string.Empty), true, out type))
                {
                    award.Add(new AwardEntryTrustFund(type, ParseAmount(fund, "amt", context, 0), ParseAmount(fund, "days", context, 1)));
                }
            }
            return award;
        }

        /// <summary>
        /// The value under key as a whole number: a number as it is, text as an expression
        /// evaluated with context. Missing or unreadable gives defaultValue.
        /// </summary>
        protected int ParseAmount(Dictionary<string, object> dict, string key, EvaluatorVariables context, int defaultValue)
        {
            object value;
            if (dict == null || !dict.TryGetValue(key, out value) || value == null)
            {
                return defaultValue;
            }
            var text = value as string;
            if (text == null)
            {
                return (int)Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            bool constant;
            EvaluatorFunc<double> function = ExpressionParser.ParseInfixToFunction<double>(text, out constant, true);
            return function == null ? defaultValue : (int)Math.Round(function(context));
        }
    }
}
