using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Config;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// One thing an award gives. Entries with the same Key can be combined into one. Saved by
    /// reflection inside transactions; the framework's entries carry RebarType so that the default
    /// AwardEntry deserializer can tell them apart.
    /// </summary>
    public abstract class AwardEntry
    {
        public enum Validity
        {
            Valid,
            AlwaysInvalid,
            ConditionallyInvalid,
        }

        internal enum RebarAwardType
        {
            Currency,
            Inventory,
            Expirable,
            TrustFund,
        }

        protected string key;
        public int Amount;

        protected AwardEntry()
        {
        }

        protected AwardEntry(string key, int amount)
        {
            this.key = key;
            Amount = amount;
        }

        public virtual string Key
        {
            get { return key; }
        }

        public abstract void Apply(ISaveGameBase saveGame, string source);

        /// <summary>
        /// Writes the entry in the form AwardDataParser reads.
        /// </summary>
        public abstract void AddToDictionary(Dictionary<string, object> dict);

        /// <summary>
        /// Nothing to give (amount 0 or less) is always invalid.
        /// </summary>
        public virtual Validity GetValidity(ISaveGameBase saveGame)
        {
            return Amount > 0 ? Validity.Valid : Validity.AlwaysInvalid;
        }

        /// <summary>
        /// The entry to record in a transaction for this award (null: none).
        /// </summary>
        public virtual AwardEntry GetEntryForTransaction(ISaveGameBase saveGame)
        {
            return this;
        }

        /// <summary>
        /// The one entry that gives both this and other (same Key), or null when they can't merge.
        /// </summary>
        public virtual AwardEntry Combine(AwardEntry other)
        {
            return null;
        }

        public virtual string GetDisplayString()
        {
            return Amount > 1 ? Amount + " " + Key : Key;
        }

        public override string ToString()
        {
            return GetDisplayString();
        }

        /// <summary>
        /// Adds amount to a number kept under key in dict.
        /// </summary>
        protected static void AddAmount(Dictionary<string, object> dict, string key, int amount)
        {
            dict[key] = dict.Get(key, 0) + amount;
        }

        protected static List<object> GetOrAddList(Dictionary<string, object> dict, string key)
        {
            var list = dict.GetList<string>(key);
            if (list == null)
            {
                dict[key] = list = new List<object>();
            }
            return list;
        }

        internal static object Deserialize(object value)
        {
            var dict = (Dictionary<string, object>)value;
            object type;
            if (!dict.TryGetValue("RebarType", out type))
            {
                return null;
            }
            AwardEntry entry;
            switch ((RebarAwardType)Convert.ToInt32(type))
            {
                case RebarAwardType.Currency: entry = new AwardEntryCurrency(); break;
                case RebarAwardType.Inventory: entry = new AwardEntryInventory(); break;
                case RebarAwardType.Expirable: entry = new AwardEntryExpirable(); break;
                default: entry = new AwardEntryTrustFund(); break;
            }
            ReflectionSerialization.Deserialize(entry, new ReflectionDeserializer(dict));
            return entry;
        }
    }

    public class AwardEntryCurrency : AwardEntry
    {
        private RebarAwardType RebarType = RebarAwardType.Currency;
        public CurrencyType Type;

        internal AwardEntryCurrency()
        {
        }

        public AwardEntryCurrency(CurrencyType type, int amount)
            : base(null, amount)
        {
            Type = type;
        }

        public override string Key
        {
            get { return "Currency." + Type; }
        }

        public override void Apply(ISaveGameBase saveGame, string source)
        {
            saveGame.Currency.GetCurrency(Type).AwardInGame(Amount, source);
        }

        /// <summary>
        /// A full wallet can't take more until some is spent.
        /// </summary>
        public override Validity GetValidity(ISaveGameBase saveGame)
        {
            Validity validity = base.GetValidity(saveGame);
            if (validity == Validity.Valid && saveGame.Currency.GetCurrency(Type).MaxedOut)
            {
                return Validity.ConditionallyInvalid;
            }
            return validity;
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            return other.GetType() == GetType() ? new AwardEntryCurrency(Type, Amount + other.Amount) : null;
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            AddAmount(dict, Type.ToString().ToLowerInvariant(), Amount);
        }

        public override string GetDisplayString()
        {
            return Type.ToString(Amount);
        }
    }

    public class AwardEntryInventory : AwardEntry
    {
        private const string KeyPrefix = "Inventory.";
        private RebarAwardType RebarType = RebarAwardType.Inventory;

        protected internal AwardEntryInventory()
        {
        }

        public AwardEntryInventory(string itemID, int amount)
            : base(KeyPrefix + itemID, amount)
        {
        }

        public string ItemID
        {
            get { return key.Substring(KeyPrefix.Length); }
            set { key = KeyPrefix + value; }
        }

        public override void Apply(ISaveGameBase saveGame, string source)
        {
            saveGame.Inventory.AwardInGame(ItemID, Amount);
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            return other.GetType() == GetType() ? new AwardEntryInventory(ItemID, Amount + other.Amount) : null;
        }

        /// <summary>
        /// A single item is written as its bare id, more as an id/amt pair.
        /// </summary>
        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            GetOrAddList(dict, "inv").Add(Amount == 1 ? (object)ItemID : new Dictionary<string, object> { { "id", ItemID }, { "amt", Amount } });
        }

        public override string GetDisplayString()
        {
            InventoryItem item = ConfigurationFile.Instance == null ? null : ConfigurationFile.Instance.Inventory.Get(ItemID);
            string name = item == null ? ItemID : item.Name;
            return Amount > 1 ? Amount + " " + name : name;
        }
    }

    /// <summary>
    /// Each of Amount purchases of the expirable item extends it by one period.
    /// </summary>
    public class AwardEntryExpirable : AwardEntry
    {
        private const string KeyPrefix = "Expirable.";
        private RebarAwardType RebarType = RebarAwardType.Expirable;

        internal AwardEntryExpirable()
        {
        }

        public AwardEntryExpirable(string expirableItemID, int amount = 1)
            : base(KeyPrefix + expirableItemID, amount)
        {
        }

        public string ExpirableItemID
        {
            get { return key.Substring(KeyPrefix.Length); }
            set { key = KeyPrefix + value; }
        }

        private ExpirableItem Item
        {
            get { return ConfigurationFile.Instance == null ? null : ConfigurationFile.Instance.Expirables.Get(ExpirableItemID); }
        }

        public override void Apply(ISaveGameBase saveGame, string source)
        {
            for (int i = 0; i < Amount && Item != null; i++)
            {
                saveGame.Expirables.PurchaseInGame(Item);
            }
        }

        public override Validity GetValidity(ISaveGameBase saveGame)
        {
            return Item == null ? Validity.AlwaysInvalid : base.GetValidity(saveGame);
        }

        public override AwardEntry Combine(AwardEntry other)
        {
            return other.GetType() == GetType() ? new AwardEntryExpirable(ExpirableItemID, Amount + other.Amount) : null;
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            List<object> list = GetOrAddList(dict, "exp");
            for (int i = 0; i < Amount; i++)
            {
                list.Add(ExpirableItemID);
            }
        }

        public override string GetDisplayString()
        {
            return Item == null ? ExpirableItemID : Item.Name;
        }
    }

    /// <summary>
    /// Amount of Currency a day for Days days, counted from the day its transaction is claimed and
    /// collected with MergedTransactionDataBase.WithdrawForTransaction.
    /// </summary>
    public class AwardEntryTrustFund : AwardEntry
    {
        private RebarAwardType RebarType = RebarAwardType.TrustFund;
        public CurrencyType Currency;
        public int Days;

        internal AwardEntryTrustFund()
        {
        }

        public AwardEntryTrustFund(CurrencyType currency, int amountPerDay, int days)
            : base(null, amountPerDay)
        {
            Currency = currency;
            Days = days;
        }

        public override string Key
        {
            get { return "TrustFund." + Currency + "." + Days; }
        }

        /// <summary>
        /// Given in game, the fund becomes a claimed transaction of its own.
        /// </summary>
        public override void Apply(ISaveGameBase saveGame, string source)
        {
            var contents = new AwardData();
            contents.Add(this);
            saveGame.TransactionsBase.AddTransaction(new TransactionData(source + "." + Guid.NewGuid(), GameTime.Now, contents, true));
        }

        /// <summary>
        /// What the fund has paid out by now, a day's amount per started day since claimDate.
        /// </summary>
        internal int GetPaidOut(DateTime claimDate, DateTime now)
        {
            int days = Math.Min(Days, Math.Max(0, (now.Date - claimDate.Date).Days + 1));
            return Amount * days;
        }

        public override void AddToDictionary(Dictionary<string, object> dict)
        {
            GetOrAddList(dict, "tf").Add(new Dictionary<string, object> { { "cur", Currency.ToString().ToLowerInvariant() }, { "amt", Amount }, { "days", Days } });
        }

        public override string GetDisplayString()
        {
            return Currency.ToString(Amount) + " a day for " + Days + " days";
        }
    }
}
