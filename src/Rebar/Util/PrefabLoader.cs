using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Rebar.Util
{
    /// <summary>
    /// Loads prefabs and assets by name: first from the registered asset bundles, the latest added
    /// first (downloaded content overrides what ships), then from Resources. A name found nowhere
    /// is logged and its callback is not called.
    /// </summary>
    public static class PrefabLoader
    {
        public delegate void LoadCallback<T>(T loaded);

        private static readonly List<AssetBundle> bundles = new List<AssetBundle>();

        public static void AddAssetBundle(AssetBundle bundle)
        {
            if (!bundles.Contains(bundle))
                bundles.Add(bundle);
        }

        public static void RemoveAssetBundle(AssetBundle bundle)
        {
            bundles.Remove(bundle);
        }

        /// <summary>
        /// The asset paths in the registered bundles.
        /// </summary>
        public static IEnumerable<string> GetPrefabs()
        {
            return bundles.SelectMany(e => e.GetAllAssetNames()).ToList();
        }

        /// <summary>
        /// The scene paths in the registered bundles.
        /// </summary>
        public static IEnumerable<string> GetScenes()
        {
            return bundles.SelectMany(e => e.GetAllScenePaths()).ToList();
        }

        public static T LoadObject<T>(string name) where T : Object
        {
            for (int i = bundles.Count - 1; i >= 0; i--)
            {
                T asset = bundles[i].LoadAsset<T>(name);
                if (asset)
                    return asset;
            }
            T resource = Resources.Load<T>(name);
            if (!resource)
                Debug.LogError("PrefabLoader: no " + typeof(T).Name + " named " + name);
            return resource;
        }

        /// <summary>
        /// Without async the callback runs before this returns; with it, on the next frame.
        /// </summary>
        public static void Load(string name, LoadCallback<GameObject> callback, bool async = false)
        {
            Load<GameObject>(name, callback, async);
        }

        public static void Load<T>(string name, LoadCallback<T> callback, bool async = false) where T : Object
        {
            if (async)
            {
                ThreadingUtil.Instance.RunLater(() => Load(name, callback, false));
                return;
            }
            T loaded = LoadObject<T>(name);
            if (loaded)
                callback(loaded);
        }

        /// <summary>
        /// For coroutines; with async the load waits one frame.
        /// </summary>
        public static IEnumerator LoadCoroutine<T>(string name, Action<T> callback, bool async) where T : Object
        {
            if (async)
                yield return null;
            T loaded = LoadObject<T>(name);
            if (loaded)
                callback(loaded);
        }
    }
}
