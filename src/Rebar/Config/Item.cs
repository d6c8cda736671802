using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Config {

	/// <summary>
	/// One entry of a configuration database, read from its dictionary (keys "id", "name",
	/// "description", "icon", "numericID"). Resources it loads are held by the item until unloaded.
	/// </summary>
	public abstract class Item {

		static readonly Color DarkenedColor = new Color(0.4f, 0.4f, 0.4f, 1f);

		readonly Dictionary<string, object> resources = new Dictionary<string, object>();

		protected Item(Dictionary<string, object> dict, int sortOrder) {
			SortOrder = sortOrder;
			ID = dict.Get("id", (string)null) ?? GetDefaultID(dict);
			NumericID = dict.GetValueType("numericID", sortOrder);
			Name = dict.Get("name", ID);
			Description = dict.Get("description", string.Empty);
			IconResource = dict.Get("icon", (string)null);
		}

		public string ID { get; private set; }
		public int NumericID { get; private set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public int SortOrder { get; private set; }
		public string IconResource { get; private set; }

		/// <summary>
		/// The icon sprite once LoadIcon has loaded it; null before.
		/// </summary>
		public Sprite Icon { get; private set; }

		/// <summary>
		/// The ID of an entry without "id"; runs inside the base constructor, so it may read only
		/// the dictionary.
		/// </summary>
		protected virtual string GetDefaultID(Dictionary<string, object> dict) {
			return null;
		}

		/// <summary>
		/// Shows the icon on the image; darken dims it.
		/// </summary>
		public void LoadIcon(Image image, bool darken = false) {
			LoadIcon(sprite => {
				if (image) {
					image.sprite = sprite;
					image.color = darken ? DarkenedColor : Color.white;
				}
			});
		}

		public void LoadIcon(RawImage image, bool darken = false) {
			LoadIcon(sprite => {
				if (image) {
					image.texture = sprite.texture;
					image.color = darken ? DarkenedColor : Color.white;
				}
			});
		}

		public void LoadOverrideIcon(Image image) {
			LoadIcon(sprite => {
				if (image) {
					image.overrideSprite = sprite;
				}
			});
		}

		/// <summary>
		/// The callback (may be null) gets the icon; an item without an icon never calls it.
		/// </summary>
		public void LoadIcon(Action<Sprite> callback) {
			if (Icon) {
				if (callback != null) {
					callback(Icon);
				}
				return;
			}
			if (string.IsNullOrEmpty(IconResource)) {
				return;
			}
			PrefabLoader.Load<Sprite>(IconResource, sprite => {
				Icon = sprite;
				if (callback != null) {
					callback(sprite);
				}
			});
		}

		/// <summary>
		/// Loads the named prefab, hands it (or what extract takes from it) to the callback and holds
		/// it for GetResource. With cacheable, a held resource is handed over without loading again.
		/// </summary>
		protected void LoadResource<T>(string resource, Func<GameObject, T> extract = null, Action<T> callback = null, bool asynchronous = true, bool cacheable = false) where T : class {
			object held;
			if (cacheable && resources.TryGetValue(resource, out held)) {
				if (callback != null) {
					callback((T)held);
				}
				return;
			}
			PrefabLoader.Load<GameObject>(resource, loaded => {
				T result = extract != null ? extract(loaded) : loaded as T;
				resources[resource] = result;
				if (callback != null) {
					callback(result);
				}
			}, asynchronous);
		}

		/// <summary>
		/// A resource loaded by LoadResource and not unloaded since; null otherwise.
		/// </summary>
		protected T GetResource<T>(string resource) where T : class {
			object held;
			return resources.TryGetValue(resource, out held) ? held as T : null;
		}

		protected void UnloadResource(string resource) {
			resources.Remove(resource);
		}

		public void UnloadResources() {
			resources.Clear();
			Icon = null;
		}
	}

	/// <summary>
	/// Put on a prefab to carry an item's graphics.
	/// </summary>
	public class ItemResources : MonoBehaviour {
		public Sprite Icon;
	}
}
