using System;
using System.Collections.Generic;
using System.Linq;
using Rebar.Saving;
using Rebar.Util;

namespace Rebar.Config {

	/// <summary>
	/// Something the player owns a count of. It is sold by the store items listed in "storeItems"
	/// (by default every store item whose primary item it is, in SortOrder).
	/// </summary>
	public abstract class InventoryItem : Item {

		readonly string[] storeItems;

		protected InventoryItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
			List<object> list = dict.GetList("storeItems");
			storeItems = list == null ? null : list.Select(e => e.ToString()).ToArray();
		}

		public virtual bool UnlimitedUse {
			get { return false; }
		}

		public string[] PreferredStoreItems {
			get {
				return storeItems ?? ConfigurationFile.Instance.Store.Where(e => e.PrimaryInventoryItem == ID).Select(e => e.ID).ToArray();
			}
		}

		/// <summary>
		/// Null when there is no such store item.
		/// </summary>
		public StoreItem GetStoreItemAtIndex(int index) {
			string[] ids = PreferredStoreItems;
			return index < ids.Length ? ConfigurationFile.Instance.Store.Get(ids[index]) : null;
		}

		/// <summary>
		/// The first store item that the save is shown (not hidden), locked or not: callers check the unlock themselves and
		/// show a locked item with its level; null if none.
		/// </summary>
		public StoreItem GetStoreItem(ISaveGameBase saveGame = null) {
			return PreferredStoreItems.Select(e => ConfigurationFile.Instance.Store.Get(e))
				.FirstOrDefault(e => e != null && !e.GetHidden(saveGame));
		}

		/// <summary>
		/// As GetStoreItem, else the first store item even if locked or hidden.
		/// </summary>
		public StoreItem GetStoreItemIncludingUnavailable(ISaveGameBase saveGame) {
			return GetStoreItem(saveGame) ?? GetStoreItemAtIndex(0);
		}
	}

	public interface IUpgradableInventoryItem {
		string Level { get; }
	}

	/// <summary>
	/// Something bought for a time: owning it means its expiration date, kept by the save's
	/// ExpirablesManager, lies ahead.
	/// </summary>
	public abstract class ExpirableItem : InventoryItem {

		protected ExpirableItem(Dictionary<string, object> dict, int sortOrder) : base(dict, sortOrder) {
		}

		/// <summary>
		/// When an item bought at start expires.
		/// </summary>
		public abstract DateTime CalculateExpirationDate(DateTime start);

		public bool IsActive(ISaveGameBase saveGame) {
			return saveGame.Expirables.GetExpirationDate(this) > GameTime.Now;
		}
	}
}
