using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// One purchase or redeemed code: what it gives, when, and whether the player has claimed it.
    /// Identified by ID, so the same transaction seen on two devices merges into one.
    /// </summary>
    public class TransactionData
    {
        public string ID;
        public DateTime TransactionDate;
        public AwardData Contents = new AwardData();
        public bool Claimed;
        public DateTime ClaimDate;
        public Dictionary<CurrencyType, int> Withdrawn = new Dictionary<CurrencyType, int>();

        private TransactionData()
        {
        }

        public TransactionData(string id, DateTime transactionDate, AwardData contents, bool claimed)
        {
            ID = id;
            TransactionDate = transactionDate;
            Contents = contents;
            Claimed = claimed;
            ClaimDate = claimed ? transactionDate : default(DateTime);
        }

        /// <summary>
        /// The plain currency of that type the transaction gives (trust funds not counted).
        /// </summary>
        public int GetCurrency(CurrencyType type)
        {
            return Contents.OfType<AwardEntryCurrency>().Where(e => e.Type == type).Sum(e => e.Amount);
        }

        /// <summary>
        /// What its trust funds of that type have paid out by now and was not yet withdrawn; 0
        /// before the claim.
        /// </summary>
        public int GetWithdrawableCurrency(DateTime now, CurrencyType type)
        {
            if (!Claimed)
            {
                return 0;
            }
            int paid = Contents.OfType<AwardEntryTrustFund>().Where(e => e.Currency == type).Sum(e => e.GetPaidOut(ClaimDate, now));
            return paid - Withdrawn.Get(type, 0);
        }
    }
}
