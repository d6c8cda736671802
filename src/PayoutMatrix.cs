/*
 * Keeps an ordered list of conditional award payouts read from configuration. Each entry has an
 * id, an infix condition expression, a payout dictionary and optional metadata. Conditions are
 * evaluated against EvaluatorVariables, and any nonzero result counts as true. Callers can look up
 * a payout by ID, take the first payout that matches, or list every matching payout. An award is
 * built from a payout's raw dictionary only when GetAward is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;
using UnityEngine;

public class PayoutMatrix
{
    public class Payout
    {
        /// <summary>
        /// The raw award dictionary is kept as it is, and GetAward builds a new AwardData from it
        /// with the given context on every call.
        /// </summary>
        private readonly Dictionary<string, object> PayoutInfo;
        public readonly string ID;
        public readonly EvaluatorFunc<double> Condition;
        public readonly string Metadata;

        public Payout(string id, Dictionary<string, object> payout, EvaluatorFunc<double> condition, string metadata)
        {
            ID = id;
            PayoutInfo = payout;
            Condition = condition;
            Metadata = metadata;
        }

        public AwardData GetAward(EvaluatorVariables context)
        {
            return AwardDataParser.Instance.ConstructFromDictionary(PayoutInfo, context);
        }

        public override string ToString()
        {
            return string.Format("[Payout: ID={0}, Metadata={1}]", ID, Metadata);
        }
    }

    private readonly List<Payout> Payouts = new List<Payout>();
    private readonly Dictionary<string, Payout> PayoutsByID = new Dictionary<string, Payout>();

    public Payout this[string ID]
    {
        get
        {
            // An unknown ID returns a new placeholder with an empty award dictionary and the
            // constant condition "1". The placeholder is not stored.
            if (PayoutsByID.ContainsKey(ID))
            {
                return PayoutsByID[ID];
            }
            bool useCache;
            return new Payout(ID, new Dictionary<string, object>(), ExpressionParser.ParseRPNToFunction<double>("1", out useCache, false), string.Empty);
        }
    }

    public PayoutMatrix(List<object> list)
    {
        // A null list leaves both collections empty.
        if(null == list)
        {
            return;
        }

        bool useCache;

        // List entries that are not dictionaries are skipped.
        foreach (Dictionary<string, object> payoutInfo in list.OfType<Dictionary<string, object>>())
        {
            string id = payoutInfo.Get<string, string, object>("id", null);
            string conditionText = payoutInfo.Get<string, string, object>("condition", null);
            Dictionary<string, object> payoutDict = payoutInfo.GetChildDictionary("payout");
            string metadata = payoutInfo.Get<string, string, object>("metadata", String.Empty);

            // An entry is kept only if it has a non-empty payout dictionary and a condition text
            // that parses to a function.
            if (null != payoutDict && payoutDict.Count > 0 && !string.IsNullOrEmpty(conditionText))
            {
                EvaluatorFunc<double> condition = ExpressionParser.ParseInfixToFunction<double>(conditionText, out useCache, Application.isPlaying);

                if (null != condition)
                {
                    Payouts.Add(new Payout(id, payoutDict, condition, metadata));
                }
            }
        }

        // ToDictionary throws if two kept entries share an id or if an entry has no id.
        PayoutsByID = Payouts.ToDictionary(e => e.ID);
    }

    public Payout GetPayout(EvaluatorVariables context)
    {
        foreach (Payout payout in Payouts)
        {
            // Entries are checked in configuration order, so the first entry whose condition is
            // nonzero wins.
            if (NumberUtil.IsNonZero(payout.Condition(context)))
            {
                return payout;
            }
        }
        // If no condition matches, the last entry is returned regardless of its condition. If the
        // matrix is empty, the result is null.
        return Payouts.LastOrDefault();
    }

    public IEnumerable<Payout> GetValidPayouts(EvaluatorVariables context)
    {
        // The query is lazy, so conditions are evaluated again each time the result is enumerated.
        return Payouts.Where(e => NumberUtil.IsNonZero(e.Condition(context)));
    }

    public IEnumerable<Payout> GetAllPayouts()
    {
        return Payouts;
    }
}
