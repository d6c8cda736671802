using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// All transactions of a save. Unlike game data they are never lost to a conflict: the two sides'
    /// transactions are always merged. Claimed transactions count towards currency, inventory and
    /// expirables; unclaimed ones wait in the claim list.
    /// </summary>
    public abstract class MergedTransactionDataBase
    {
        protected List<TransactionData> Transactions = new List<TransactionData>();
        private int TapjoyTotal;

        [DoNotSerialize]
        public ISaveGameBase SaveGame { get; internal set; }

        /// <summary>
        /// Adds the transaction unless one with its ID is already there.
        /// </summary>
        public void AddTransaction(TransactionData transaction)
        {
            if (!TransactionExists(transaction.ID))
            {
                Transactions.Add(transaction);
                TransactionAdded(transaction);
            }
        }

        protected virtual void TransactionAdded(TransactionData transaction)
        {
        }

        public bool TransactionExists(string id)
        {
            return Transactions.Any(e => e.ID == id);
        }

        public List<TransactionData> GetUnclaimedTransactions()
        {
            return Transactions.Where(e => !e.Claimed).ToList();
        }

        internal IEnumerable<TransactionData> GetClaimedTransactions()
        {
            return Transactions.Where(e => e.Claimed);
        }

        /// <summary>
        /// From now on the transaction counts; what it gives beyond currency, items, expirables and
        /// trust funds is applied to the save at once.
        /// </summary>
        public void ClaimTransaction(TransactionData transaction)
        {
            if (transaction.Claimed)
            {
                return;
            }
            transaction.Claimed = true;
            transaction.ClaimDate = GameTime.Now;
            foreach (AwardEntry entry in transaction.Contents)
            {
                if (!(entry is AwardEntryCurrency || entry is AwardEntryInventory || entry is AwardEntryExpirable || entry is AwardEntryTrustFund))
                {
                    entry.Apply(SaveGame, "transaction");
                }
            }
        }

        public int GetCurrency(CurrencyType type)
        {
            return GetClaimedTransactions().Sum(e => e.GetCurrency(type) + e.Withdrawn.Get(type, 0));
        }

        public int GetInventory(string itemID)
        {
            return GetClaimedTransactions().Sum(e => e.Contents.GetInventory().Where(i => i.ItemID == itemID).Sum(i => i.Amount));
        }

        public int GetTapjoyMergedCurrency()
        {
            return TapjoyTotal;
        }

        internal void UpdateTapjoyTotal(int total)
        {
            TapjoyTotal = Math.Max(TapjoyTotal, total);
        }

        public List<TransactionData> GetTransactionsWithWithdrawableCurrency(DateTime now)
        {
            return GetClaimedTransactions().Where(e => EnumUtil.GetValues<CurrencyType>(true).Any(type => e.GetWithdrawableCurrency(now, type) > 0)).ToList();
        }

        public int CountTransactionsWithWithdrawableCurrency(DateTime now)
        {
            return GetTransactionsWithWithdrawableCurrency(now).Count;
        }

        /// <summary>
        /// Moves what the transaction's trust funds have paid out by now into the balance.
        /// </summary>
        public void WithdrawForTransaction(TransactionData transaction, DateTime now)
        {
            foreach (CurrencyType type in EnumUtil.GetValues<CurrencyType>(true))
            {
                transaction.Withdrawn[type] = transaction.Withdrawn.Get(type, 0) + Math.Max(0, transaction.GetWithdrawableCurrency(now, type));
            }
        }

        /// <summary>
        /// Takes in the other side's transactions: new ones are added, a claim or withdrawal on
        /// either side holds for both.
        /// </summary>
        public virtual void Merge(MergedTransactionDataBase other)
        {
            foreach (TransactionData theirs in other.Transactions)
            {
                TransactionData mine = Transactions.FirstOrDefault(e => e.ID == theirs.ID);
                if (mine == null)
                {
                    AddTransaction(theirs);
                    continue;
                }
                if (theirs.Claimed && (!mine.Claimed || theirs.ClaimDate < mine.ClaimDate))
                {
                    mine.ClaimDate = theirs.ClaimDate;
                }
                mine.Claimed |= theirs.Claimed;
                foreach (var withdrawn in theirs.Withdrawn)
                {
                    mine.Withdrawn[withdrawn.Key] = Math.Max(withdrawn.Value, mine.Withdrawn.Get(withdrawn.Key, 0));
                }
            }
            UpdateTapjoyTotal(other.TapjoyTotal);
        }
    }
}
