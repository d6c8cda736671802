using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;

namespace Rebar.Saving
{
    /// <summary>
    /// What one award gives: a list of entries, where an added entry with the Key of one already
    /// held is combined into it when the two can combine.
    /// </summary>
    public class AwardData : IEnumerable<AwardEntry>
    {
        private List<AwardEntry> Entries = new List<AwardEntry>();

        public int Count
        {
            get { return Entries.Count; }
        }

        public void Add(AwardEntry entry)
        {
            for (int i = 0; i < Entries.Count; i++)
            {
                AwardEntry combined = Entries[i].Key == entry.Key ? Entries[i].Combine(entry) : null;
                if (combined != null)
                {
                    Entries[i] = combined;
                    return;
                }
            }
            Entries.Add(entry);
        }

        public AwardData AddRange(AwardData other)
        {
            foreach (AwardEntry entry in other)
            {
                Add(entry);
            }
            return this;
        }

        public bool Remove(AwardEntry entry)
        {
            return Entries.Remove(entry);
        }

        public AwardData AddCurrency(CurrencyType type, int amount)
        {
            Add(new AwardEntryCurrency(type, amount));
            return this;
        }

        public AwardEntryCurrency GetCurrency(CurrencyType type)
        {
            return Entries.OfType<AwardEntryCurrency>().FirstOrDefault(e => e.Type == type);
        }

        public IEnumerable<AwardEntryInventory> GetInventory()
        {
            return Entries.OfType<AwardEntryInventory>().ToList();
        }

        public AwardEntryInventory GetInventory(string itemID)
        {
            return Entries.OfType<AwardEntryInventory>().FirstOrDefault(e => e.ItemID == itemID);
        }

        public AwardEntryExpirable GetExpirable(string expirableItemID)
        {
            return Entries.OfType<AwardEntryExpirable>().FirstOrDefault(e => e.ExpirableItemID == expirableItemID);
        }

        /// <summary>
        /// Valid when some entry is valid and none is only conditionally invalid (entries that can
        /// never be given are left out).
        /// </summary>
        public bool IsValid(ISaveGameBase saveGame)
        {
            var validities = Entries.Select(e => e.GetValidity(saveGame)).ToList();
            return validities.Contains(AwardEntry.Validity.Valid) && !validities.Contains(AwardEntry.Validity.ConditionallyInvalid);
        }

        /// <summary>
        /// Gives every valid entry to the save; nothing, and false, when the award is not valid.
        /// </summary>
        public bool ApplyAwards(ISaveGameBase saveGame, string source)
        {
            if (!IsValid(saveGame))
            {
                return false;
            }
            foreach (AwardEntry entry in Entries.Where(e => e.GetValidity(saveGame) == AwardEntry.Validity.Valid).ToList())
            {
                entry.Apply(saveGame, source);
            }
            return true;
        }

        public string GetDisplayString()
        {
            return GetList();
        }

        public string GetList(string separator = ", ", bool separateWithNewlines = false)
        {
            return string.Join(separateWithNewlines ? separator.TrimEnd() + "\n" : separator, Entries.Select(e => e.GetDisplayString()));
        }

        /// <summary>
        /// The award in the dictionary form AwardDataParser reads.
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>();
            foreach (AwardEntry entry in Entries)
            {
                entry.AddToDictionary(dict);
            }
            return dict;
        }

        /// <summary>
        /// Sets "Award.&lt;Currency&gt;" to each currency's amount and the context value "Award".
        /// </summary>
        public void AddToContext(EvaluatorVariables context)
        {
            context.SetContextValue("Award", this);
            foreach (CurrencyType type in EnumUtil.GetValues<CurrencyType>(true))
            {
                AwardEntryCurrency entry = GetCurrency(type);
                context["Award." + type] = entry == null ? 0 : entry.Amount;
            }
        }

        /// <summary>
        /// Runs over a copy, so entries may be added or removed while enumerating.
        /// </summary>
        public IEnumerator<AwardEntry> GetEnumerator()
        {
            return Entries.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
