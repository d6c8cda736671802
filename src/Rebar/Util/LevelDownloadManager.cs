/*
 * Decides whether a level is already available and, if it is not, hands out a shared download
 * delegate per content name whose Status reports progress. EnsureLevelReady first calls
 * IsLevelReady, which checks the subclass's IsLocal hook and then a cache of scene or prefab names
 * read from PrefabLoader. Otherwise it reuses or creates a delegate, kept in Downloaders until
 * retrieval succeeds or fails. Local-deferred levels load from a bundle on a later frame. Remote
 * ones load only if the bundle is cached or the allowance and network permit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Rebar.Util
{
    public class LevelDownloadDelegate: GetContentSimpleDelegate
    {
        public bool Disallowed = false;

        public LevelDownloadDelegate()
        {
            
        }

        /// <summary>
        /// The checks run in a fixed order, so Disallowed outranks a bundle, and a bundle outranks
        /// an error. With no bundle, error or cancel, a positive TotalSizeInBytes means
        /// Downloading.
        /// </summary>
        public LevelDownloadStatus Status
        {
            get
            {
                if (Disallowed)
                    return LevelDownloadStatus.NotDownloading;

                if (DownloadedBundle != null)
                    return LevelDownloadStatus.Success;

                if (!string.IsNullOrEmpty(Error))
                    return LevelDownloadStatus.Failed;

                if (Canceled)
                    return LevelDownloadStatus.Canceled;

                if (TotalSizeInBytes > 0)
                    return LevelDownloadStatus.Downloading;

                else
                    return LevelDownloadStatus.NotStarted;

            }
        }
    }

    public abstract class LevelDownloadManager<TLevel>
    {
        /// <summary>
        /// Cleared by RecheckAllLevels, so the next IsLevelReady reads the names from PrefabLoader
        /// again.
        /// </summary>
        HashSet<string> LoadedLevels = new HashSet<string>();
        /// <summary>
        /// One delegate per content name, so repeated EnsureLevelReady calls share the same
        /// download. The handler in EnsureLevelReady removes the entry.
        /// </summary>
        Dictionary<string, LevelDownloadDelegate> Downloaders = new Dictionary<string, LevelDownloadDelegate>();

        const float GetContentTimeout = 30f;

        protected abstract bool IsLocal(TLevel level);
        protected abstract bool IsLocalDeferred(TLevel level);
        protected abstract string LevelIdentifyingAsset(TLevel level);
        protected abstract string BundleName(TLevel level);
        protected abstract string ContentName(TLevel level);
        protected abstract bool LevelsAreScenes();
        
        public bool IsLevelReady(TLevel level)
        {
            if (IsLocal(level))
                return true;

            var lowerLevelIdentifier = LevelIdentifyingAsset(level).ToLower();

            if (LoadedLevels.Contains(lowerLevelIdentifier))
                return true;

            // On a cache miss the whole scene or prefab list is merged in before checking again,
            // so every miss costs a full rescan.
            if (LevelsAreScenes())
                LoadedLevels.UnionWith(PrefabLoader.GetScenes().Select((e) => Path.GetFileNameWithoutExtension(e)));
            else
                LoadedLevels.UnionWith(PrefabLoader.GetPrefabs().Select((e) => Path.GetFileNameWithoutExtension(e)));

            return LoadedLevels.Contains(lowerLevelIdentifier);
        }

        public LevelDownloadDelegate EnsureLevelReady(TLevel level, LevelDownloadAllowance allowance)
        {
            // Null means nothing needs loading, so callers must allow for a null delegate.
            if (IsLevelReady(level))
                return null;

            var contentName = ContentName(level);

            if (Downloaders.ContainsKey(contentName))
                return Downloaders[contentName];

            var result = new LevelDownloadDelegate();

            // Removing the entry on either outcome lets a later call start a fresh attempt, for
            // example after a failure.
            EventHandler<GetContentSimpleDelegate.RetrievalEventArgs> handler = (sender, args) => {
                Downloaders.Remove(contentName);
            };

            result.OnContentRetrieved += handler;
            result.OnContentNotRetrieved += handler;


            // Registered before loading starts, so a disallowed request fires the handler at once
            // and leaves no entry behind.
            Downloaders[contentName] = result;

            if (IsLocalDeferred(level))
            {
                LoadLocalDeferredLevel(BundleName(level), result);
                return result;
            }

            var rci = new RemoteContentIdentifier(null, contentName, BundleName(level));

            // A cached bundle is loaded whatever the allowance. Otherwise Always permits any
            // network, and WifiOnly requires local-area reachability.
            var shouldDo = RemoteBundleManager.Instance.IsCached(rci);

            if (!shouldDo)
                shouldDo = allowance == LevelDownloadAllowance.Always;

            if (!shouldDo)
                shouldDo = allowance == LevelDownloadAllowance.WifiOnly && ApplicationUtils.InternetReachability == NetworkReachability.ReachableViaLocalAreaNetwork;

            if (!shouldDo)
            {
                // Set before ContentNotRetrieved, so Status reports NotDownloading for this
                // delegate.
                result.Disallowed = true;
                result.ContentNotRetrieved(string.Empty);
            }
            else
                LoadRemote(rci, result);

            return result;
        }

        void LoadRemote(RemoteContentIdentifier rci, LevelDownloadDelegate callback)
        {
            RemoteBundleManager.Instance.GetContentAsync(rci, callback, GetContentTimeout);
        }

        public void RecheckAllLevels()
        {
            LoadedLevels.Clear();
        }

        void LoadLocalDeferredLevel(string assetBundleName, LevelDownloadDelegate callback)
        {
            // this is run later because delegate methods shouldn't be called synchronously because they can cause 
            // problems
            ThreadingUtil.Instance.RunLater(
                AssetBundleLoader.LoadAssetBundle(assetBundleName, null, (bundle) => {
                    callback.ContentRetrieved(bundle, null);
                }), 0f);
        }
    }
}
