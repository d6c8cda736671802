using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Config {

	/// <summary>
	/// The items of one configuration list, by ID and in SortOrder. Each entry's "type" picks its
	/// class through the factories registered for T (the first non-null answer wins); an entry no
	/// factory makes is logged and left out.
	/// </summary>
	public class ItemDatabase<T> : IEnumerable<T> where T : Item {

		static readonly List<Func<int, string, Dictionary<string, object>, ConfigurationFile, T>> factories = new List<Func<int, string, Dictionary<string, object>, ConfigurationFile, T>>();

		readonly List<T> items = new List<T>();
		readonly Dictionary<string, T> byID = new Dictionary<string, T>();

		public static void AddItemFactory(Func<int, string, Dictionary<string, object>, ConfigurationFile, T> factory) {
			factories.Add(factory);
		}

		/// <summary>
		/// definitions may be null (no items); entries that are not dictionaries are skipped.
		/// </summary>
		public ItemDatabase(IEnumerable<object> definitions, ConfigurationFile config) {
			int index = 0;
			foreach (Dictionary<string, object> dict in (definitions ?? Enumerable.Empty<object>()).OfType<Dictionary<string, object>>()) {
				T item = MakeItem(index, dict.Get("type", (string)null), dict, config);
				if (item == null) {
					Debug.LogWarning(typeof(T).Name + " entry " + index + " of type " + dict.Get("type", "(none)") + " has no factory");
				} else {
					Add(item);
				}
				index++;
			}
		}

		protected ItemDatabase(IEnumerable<T> items) {
			foreach (T item in items) {
				Add(item);
			}
		}

		void Add(T item) {
			items.Add(item);
			if (item.ID != null) {
				byID[item.ID] = item;
			}
		}

		protected virtual T MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
			foreach (var factory in factories) {
				T item = factory(index, type, dict, config);
				if (item != null) {
					return item;
				}
			}
			return null;
		}

		/// <summary>
		/// Null for an unknown or null ID.
		/// </summary>
		public T Get(string id) {
			T item;
			return id != null && byID.TryGetValue(id, out item) ? item : null;
		}

		/// <summary>
		/// Null also when the item is not a TSub.
		/// </summary>
		public TSub Get<TSub>(string id) where TSub : T {
			return Get(id) as TSub;
		}

		public IEnumerable<T> GetItems() {
			return items.OrderBy(e => e.SortOrder);
		}

		public IEnumerable<TSub> GetItems<TSub>() where TSub : T {
			return GetItems().OfType<TSub>();
		}

		/// <summary>
		/// In the order of the configuration.
		/// </summary>
		public IEnumerable<TSub> GetUnorderedItems<TSub>() where TSub : T {
			return items.OfType<TSub>();
		}

		/// <summary>
		/// Releases the resources the items hold.
		/// </summary>
		public virtual void Unload() {
			foreach (T item in items) {
				item.UnloadResources();
			}
		}

		public IEnumerator<T> GetEnumerator() {
			return GetItems().GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}

	public class InventoryItemDatabase : ItemDatabase<InventoryItem> {
		public InventoryItemDatabase(IEnumerable<object> definitions, ConfigurationFile config) : base(definitions, config) {
		}
	}

	/// <summary>
	/// Entries without a factory-made type are plain StoreItems.
	/// </summary>
	public class StoreItemDatabase : ItemDatabase<StoreItem> {
		public StoreItemDatabase(IEnumerable<object> definitions, ConfigurationFile config) : base(definitions, config) {
		}

		protected override StoreItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
			return base.MakeItem(index, type, dict, config) ?? new StoreItem(config, dict, index);
		}

		/// <summary>
		/// The items carrying the tag, in SortOrder.
		/// </summary>
		public StoreItem[] GetItems(string tag) {
			return GetItems().Where(e => e.HasTag(tag)).ToArray();
		}
	}
}
