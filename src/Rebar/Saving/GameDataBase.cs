using System;
using System.Collections.Generic;

namespace Rebar.Saving
{
    /// <summary>
    /// The game's own save data (the part a conflict decides between, not merges): the framework
    /// keeps currency, inventory and expirables here; SaveID names the save it started as.
    /// </summary>
    [Serializable]
    public abstract class GameDataBase : ReflectionSerializable
    {
        [Optional]
        public string SaveID = Guid.NewGuid().ToString();
        public CurrencyData Currency = new CurrencyData();
        public InventoryData Inventory = new InventoryData();
        public Dictionary<string, DateTime> ExpirationDates = new Dictionary<string, DateTime>();

        /// <summary>
        /// The save's ID alone is no data.
        /// </summary>
        public override bool HasNontrivialData()
        {
            string saveID = SaveID;
            SaveID = null;
            try
            {
                return base.HasNontrivialData();
            }
            finally
            {
                SaveID = saveID;
            }
        }
    }
}
