using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// What the save itself earned and spent of each item, and items owned outright.
    /// </summary>
    public class InventoryData
    {
        private Dictionary<string, int> Earned = new Dictionary<string, int>();
        private Dictionary<string, int> Spent = new Dictionary<string, int>();
        private List<string> Owned = new List<string>();

        public int GetEarned(string id) { return Earned.Get(id, 0); }
        public int GetSpent(string id) { return Spent.Get(id, 0); }
        public void SetEarned(string id, int amount) { Earned[id] = amount; }
        public void SetSpent(string id, int amount) { Spent[id] = amount; }
        public bool GetOwned(string id) { return Owned.Contains(id); }

        public void SetOwned(string id, bool owned)
        {
            Owned.Remove(id);
            if (owned)
            {
                Owned.Add(id);
            }
        }
    }

    /// <summary>
    /// Item counts of a save: earned in game plus claimed from transactions, minus spent.
    /// </summary>
    public class InventoryManager
    {
        private readonly ISaveGameBase SaveGame;

        internal InventoryManager(ISaveGameBase saveGame)
        {
            SaveGame = saveGame;
        }

        private InventoryData Data
        {
            get { return SaveGame.GameDataBase.Inventory; }
        }

        public int this[string id]
        {
            get { return Data.GetEarned(id) + SaveGame.TransactionsBase.GetInventory(id) - Data.GetSpent(id); }
        }

        public bool OwnAny(string id)
        {
            return Data.GetOwned(id) || this[id] > 0;
        }

        public int GetEarned(string id)
        {
            return Data.GetEarned(id);
        }

        public void SetOwned(string id, bool owned)
        {
            Data.SetOwned(id, owned);
        }

        public void AwardInGame(string id, int amount)
        {
            Data.SetEarned(id, Data.GetEarned(id) + amount);
        }

        /// <summary>
        /// False, and nothing spent, when fewer than amount are held.
        /// </summary>
        public bool Spend(string id, int amount)
        {
            if (this[id] < amount)
            {
                return false;
            }
            Data.SetSpent(id, Data.GetSpent(id) + amount);
            return true;
        }

        /// <summary>
        /// Takes away up to amount, never below zero.
        /// </summary>
        public void Subtract(string id, int amount)
        {
            Spend(id, Math.Max(0, Math.Min(amount, this[id])));
        }
    }

    /// <summary>
    /// When each expirable item runs out: the later of what in-game purchases reached and what
    /// claimed transactions give (each period counted from the claim).
    /// </summary>
    public class ExpirablesManager
    {
        private readonly ISaveGameBase SaveGame;

        internal ExpirablesManager(ISaveGameBase saveGame)
        {
            SaveGame = saveGame;
        }

        /// <summary>
        /// DateTime.MinValue for an item never had.
        /// </summary>
        public DateTime GetExpirationDate(ExpirableItem item)
        {
            DateTime result = SaveGame.GameDataBase.ExpirationDates.Get(item.ID, DateTime.MinValue);
            foreach (TransactionData transaction in SaveGame.TransactionsBase.GetClaimedTransactions())
            {
                DateTime start = transaction.ClaimDate;
                foreach (AwardEntryExpirable entry in transaction.Contents.OfType<AwardEntryExpirable>().Where(e => e.ExpirableItemID == item.ID))
                {
                    for (int i = 0; i < entry.Amount; i++)
                    {
                        start = item.CalculateExpirationDate(start);
                    }
                }
                if (start > result && start != transaction.ClaimDate)
                {
                    result = start;
                }
            }
            return result;
        }

        public void PurchaseInGame(ExpirableItem item)
        {
            PurchaseInGame(item, GameTime.Now);
        }

        /// <summary>
        /// One more period, from start or, while the item is still running, from its expiration.
        /// </summary>
        public void PurchaseInGame(ExpirableItem item, DateTime start)
        {
            DateTime current = GetExpirationDate(item);
            SaveGame.GameDataBase.ExpirationDates[item.ID] = item.CalculateExpirationDate(current > start ? current : start);
        }
    }
}
