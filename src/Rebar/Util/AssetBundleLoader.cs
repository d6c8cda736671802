/*
 * Loads Unity asset bundles from the streaming-assets Bundles folder as coroutines and caches them
 * by name, with an optional variant suffix such as a resolution scale. The first load fetches the
 * manifest bundle, whose hashes key the download cache for LZMA bundles, while other bundles on a
 * local path are read straight from disk. A bundle in flight sits in LoadingBundles, so a second
 * request for the same name waits on that operation instead of starting another. Loaded bundles
 * are also handed to PrefabLoader, and Reset unloads them and forces the manifest to be fetched
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Rebar.Util {
	public static class AssetBundleLoader {
		/// <summary>
		/// Base URL for WWW requests; the static constructor makes sure it carries a scheme.
		/// </summary>
		private static readonly string AssetBundleRootURL;

        private static readonly Dictionary<string, AssetBundle> LoadedBundles;
		/// <summary>
		/// Maps a full bundle name to the WWW or AssetBundleCreateRequest loading it; the entry
		/// exists only while that load runs, and other coroutines yield on it.
		/// </summary>
		private static readonly Dictionary<string, object> LoadingBundles;

        /// <summary>
        /// Non-null only while the manifest is being fetched, so concurrent callers of
        /// LoadAssetBundleManifest wait instead of starting a second download.
        /// </summary>
        private static WWW ManifestLoader;
        private static AssetBundleManifest[] Manifests;
        private static bool ManifestLoaded;

		static AssetBundleLoader() {
			string root = Path.Combine(Application.streamingAssetsPath, "Bundles");
			// On some platforms streamingAssetsPath is already a URL; a plain path needs the file
			// scheme before WWW can use it.
			if (!root.Contains("://")) {
				root = "file://" + root;
			}
			AssetBundleRootURL = root;

			LoadedBundles = new Dictionary<string, AssetBundle>();
			LoadingBundles = new Dictionary<string, object>();

            DefaultAssetBundleScale = 1.0f;
		}

		public static float DefaultAssetBundleScale { get; private set; }

		public static void SetDesignResolution(int designResolution) {
			// Picks the smallest built scale at or above the ratio of screen height to design
			// height. With a 1080 design on a 1440 screen the ratio is about 1.33, so from scales
			// 1, 1.5 and 2 it takes 1.5. If no scale is large enough, 10 is kept.
			float resolutionScale = (float)Screen.height / designResolution;
            float bestScale = 10.0f;

            foreach (float scale in AssetBundleBuildInfo.BundleScales) {
                if (scale >= resolutionScale && scale < bestScale) {
                    bestScale = scale;
                }
            }

            DefaultAssetBundleScale = bestScale;
		}

		public static void Reset() {
            // Acts only after a manifest load has finished. Loaded bundles are unloaded together
            // with their assets and dropped from the cache, while entries in LoadingBundles are
            // left as they are.
            if (ManifestLoaded) {
                ManifestLoaded = false;
                Manifests = null;

                foreach (AssetBundle bundle in LoadedBundles.Values) {
                    PrefabLoader.RemoveAssetBundle(bundle);
                    bundle.Unload(true);
                }

                LoadedBundles.Clear();
            }
		}

        /// <summary>
        /// Turns the default scale into the variant suffix used in bundle names. A scale of 1.5
        /// becomes 150, and 0.125 gives 12.5, which keeps its fraction with the dot replaced by an
        /// underscore.
        /// </summary>
        static string GetScaleVariant() {
            float value = DefaultAssetBundleScale;

            value *= 100.0f;

            if (value == Mathf.Floor(value)) {
                return value.ToString();
            }
            else {
                return value.ToString().TrimEnd(new char[] { '.', '0' }).Replace('.', '_');
            }
        }

        /// <summary>
        /// Name and variant are joined with a dot, giving the same keys LoadAssetBundle uses.
        /// </summary>
        public static string GetAssetBundleURL(string name, string variant = null) {
            string fullName = name;

            if (!(string.IsNullOrEmpty(variant))) {
                fullName = name + '.' + variant;
            }

            return Path.Combine(AssetBundleRootURL, fullName);
        }

        /// <summary>
        /// Runs LoadAssetBundle inline with the current scale variant, so the caller drives a
        /// single coroutine.
        /// </summary>
        public static IEnumerator LoadScaledAssetBundle(string name, Action<AssetBundle> callback = null) {
            IEnumerator subRoutine = LoadAssetBundle(name, GetScaleVariant(), callback);
            
            while (subRoutine.MoveNext()) {
                yield return subRoutine.Current;
            }
        }

		public static IEnumerator LoadAssetBundle(string name, string variant = null, Action<AssetBundle> callback = null) {
            string fullName = name;
            if (!(string.IsNullOrEmpty(variant))) {
                fullName = name + '.' + variant;
            }

			// A cached bundle returns at once without touching the manifest.
			if (LoadedBundles.ContainsKey(fullName)) {
                if (callback != null) {
                    callback(LoadedBundles[fullName]);
                }
                yield break;
			}

            // The manifest supplies the cache hash, so it is loaded first; if another coroutine is
            // already loading it, this one waits rather than loading it again.
            if (!ManifestLoaded) {
                IEnumerator loadManifest = LoadAssetBundleManifest();

                while (loadManifest.MoveNext()) {
                    yield return loadManifest.Current;
                }
            }

            Debug.AssertFormat(((Manifests != null) && (Manifests.Length > 0)),
                "Trying to load asset bundle \"{0}\" but no manifest was found.", name);

            // Any missing manifest slot aborts the load and passes null to the callback.
            if ((Manifests == null) || (Manifests.Length == 0) || (Array.IndexOf(Manifests, null) >= 0)) {
                if (callback != null) {
                    callback(null);
                }
                yield break;
            }

			// Another coroutine already started this bundle. Yield its operation until that
			// coroutine removes the entry, then read the result from the cache, which falls back
			// to null if that load failed.
			if (LoadingBundles.ContainsKey(fullName)) {
				while (LoadingBundles.ContainsKey(fullName)) {
					yield return LoadingBundles[fullName];
				}

                if (callback != null) {
                    callback(LoadedBundles.Get(fullName, null));
                }
			} else {
                // The manifest hash keys the cached copy used by LoadFromCacheOrDownload.
                Hash128 hash = GetAssetBundleHash(fullName);
                string path = fullName;
                WWW www = null;
                AssetBundleCreateRequest request = null;

                object yieldable;

                // Non-LZMA files are downloaded from streaming assets on desktop and loaded directly.
                if (	!(path.Contains("://")) &&
                        !(Application.streamingAssetsPath.Contains("://")) &&
                        (AssetBundleBuildInfo.AssetBundleCompressionSettings.Get(name, AssetBundleCompression.LZMA) != AssetBundleCompression.LZMA)) {
                    // A direct file load is used only when the name and the streaming assets
                    // folder are both local paths and the bundle's compression setting is not
                    // LZMA. A bundle with no setting counts as LZMA.
                    path = Path.Combine(Path.Combine(Application.streamingAssetsPath, "Bundles"), path);
                    request = AssetBundle.LoadFromFileAsync(path);
                    yieldable = request;
                }
                // LZMA files are downloaded from the Bundles directory to the cache and loaded from the cached copy.
                else {
                    // A name that is already a URL is used as it is.
                    if (!(path.Contains("://"))) {
                        path = Path.Combine(AssetBundleRootURL, path);
                    }

                    www = WWW.LoadFromCacheOrDownload(path, hash);
                    yieldable = www;
                }

				// Registered before yielding, so requests that arrive during the load wait on this
				// operation.
				LoadingBundles[fullName] = yieldable;
                
                yield return yieldable;

                if (www != null) {
                    Debug.AssertFormat(string.IsNullOrEmpty(www.error),
                        "Failed to load asset bundle \"{0}\" with error {1}", fullName, www.error);
                }

                // A bundle that tests false (null or destroyed) is not cached. Only the
                // direct-file path logs a failure here, with the streaming assets prefix shortened
                // to three dots.
                AssetBundle loadedBundle = (www != null) ? (www.assetBundle) : (request.assetBundle);

                if (loadedBundle) {
                    PrefabLoader.AddAssetBundle(loadedBundle);
                    LoadedBundles[fullName] = loadedBundle;
                }
                else if (www == null) {
                    string logPath = path;
                    if (logPath != null) {
                        int prefixPos = logPath.IndexOf(Application.streamingAssetsPath);
                        if (prefixPos >= 0) {
                            logPath = "..." + logPath.Substring(Application.streamingAssetsPath.Length);
                        }
                    }
                    Debug.AssertFormat(false, "Failed to load asset bundle \"{0}\" from {1}.",
                        fullName, logPath);
                }

                // The callback runs before the entry is removed, so waiting coroutines resume only
                // after it. The WWW is disposed last, once its bundle has been taken.
                if (callback != null) {
					callback(loadedBundle);
				}

				LoadingBundles.Remove(fullName);

                if (www != null) {
                    www.Dispose();
                }
			}
		}

        /// <summary>
        /// Fetches a manifest bundle named Bundles plus the index for each slot, takes its
        /// AssetBundleManifest and unloads the bundle while keeping the manifest object. A failed
        /// slot stays null but ManifestLoaded is still set, so it is not retried until Reset.
        /// </summary>
        public static IEnumerator LoadAssetBundleManifest() {
            if (ManifestLoaded) {
                yield break;
            }

            if (ManifestLoader != null) {
                while (ManifestLoader != null) {
                    yield return ManifestLoader;
                }

                yield break;
            }
            
            Manifests = new AssetBundleManifest[1];

            for (int i = 0; i < Manifests.Length; ++i) {
                using (ManifestLoader = new WWW(Path.Combine(AssetBundleRootURL, "Bundles" + i))) {
                    yield return ManifestLoader;

                    AssetBundle loadedBundle = ManifestLoader.assetBundle;

                    Debug.AssertFormat(loadedBundle != null,
                        "Unable to load manifest asset bundle from Bundles{0}", i);

                    if (loadedBundle == null) {
                        continue;
                    }

                    Manifests[i] = loadedBundle.LoadAsset<AssetBundleManifest>("AssetBundleManifest");

                    Debug.AssertFormat(Manifests[i] != null,
                        "Unable to load manifest from Bundles{0}", i);

                    loadedBundle.Unload(false);
                }
            }

            ManifestLoaded = true;
            ManifestLoader = null;
        }

		/// <summary>
		/// Returns the in-flight operation for the exact name, then for the name with the scale
		/// variant, else null.
		/// </summary>
		public static object GetLoadingAssetBundle(string name) {
			if (LoadingBundles.ContainsKey(name)) {
				return LoadingBundles[name];
			}
			else if (LoadingBundles.ContainsKey(name + '.' + GetScaleVariant())) {
				return LoadingBundles[name + '.' + GetScaleVariant()];
			}

			return null;
		}

		public static AssetBundle GetScaledAssetBundle(string name) {
			return GetAssetBundle(name, GetScaleVariant());
		}

		public static AssetBundle GetAssetBundle(string name, string variant = null) {
            string scaledName = name;
            if (!(string.IsNullOrEmpty(variant))) {
                scaledName = name + '.' + variant;
            }

            return LoadedBundles.Get(scaledName, null);
        }

        public static AssetBundleManifest[] GetAssetBundleManifests() {
            return Manifests;
        }

        /// <summary>
        /// Searches the manifests in order and takes the hash from the first one that lists the
        /// name.
        /// </summary>
        public static Hash128 GetAssetBundleHash(string assetBundleName) {
            // Get the hash of the given asset bundle
            if (Manifests != null) {
                foreach (AssetBundleManifest manifest in Manifests) {
                    if (Array.IndexOf(manifest.GetAllAssetBundles(), assetBundleName) >= 0) {
                        return manifest.GetAssetBundleHash(assetBundleName);
                    }
                }
            }

            return new Hash128(0, 0, 0, 0);
        }
    }
}
