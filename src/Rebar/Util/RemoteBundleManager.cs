using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Rebar.Util
{
    /// <summary>
    /// Names a downloadable asset bundle: it is fetched from baseURL + "/" + contentName, where a
    /// null baseURL means the game server's content path.
    /// </summary>
    public class RemoteContentIdentifier
    {
        public RemoteContentIdentifier(string baseURL, string contentName, string bundleName)
        {
            BaseURL = baseURL;
            ContentName = contentName;
            BundleName = bundleName;
        }

        public string BaseURL { get; private set; }
        public string ContentName { get; private set; }
        public string BundleName { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as RemoteContentIdentifier;
            return other != null && BaseURL == other.BaseURL && ContentName == other.ContentName && BundleName == other.BundleName;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(BaseURL, ContentName, BundleName);
        }
    }

    /// <summary>
    /// Stands for one bundle in the remote cache. An expired token's bundle counts as not cached, so
    /// the next request downloads it again.
    /// </summary>
    public class RemoteContentToken
    {
        internal RemoteContentToken(string path)
        {
            Path = path;
        }

        internal string Path { get; private set; }
        internal bool Expired { get; private set; }

        public void ExpireToken()
        {
            Expired = true;
        }
    }

    /// <summary>
    /// Downloads remote asset bundles into a cache folder and loads them from there, registering
    /// each loaded bundle with PrefabLoader.
    /// </summary>
    public class RemoteBundleManager
    {
        private readonly Dictionary<string, RemoteContentToken> tokens = new Dictionary<string, RemoteContentToken>();
        private readonly Dictionary<string, AssetBundle> loaded = new Dictionary<string, AssetBundle>();

        public static RemoteBundleManager Instance { get; } = new RemoteBundleManager();

        private static string CachePath(RemoteContentIdentifier rci)
        {
            return Path.Combine(ApplicationUtils.TemporaryCachePath, "RemoteBundles", rci.ContentName.Replace('/', '_'));
        }

        private static string URL(RemoteContentIdentifier rci)
        {
            return (rci.BaseURL ?? Sauron.Sauron.Scheme + Sauron.Sauron.HostName + "/content") + "/" + rci.ContentName;
        }

        private RemoteContentToken Token(string path)
        {
            RemoteContentToken token;
            if (!tokens.TryGetValue(path, out token))
                tokens[path] = token = new RemoteContentToken(path);
            return token;
        }

        public bool IsCached(RemoteContentIdentifier rci)
        {
            string path = CachePath(rci);
            return File.Exists(path) && !Token(path).Expired;
        }

        /// <summary>
        /// The token of the cached bundle, or null when it is not in the cache.
        /// </summary>
        public RemoteContentToken GetTokenForContent(RemoteContentIdentifier rci)
        {
            string path = CachePath(rci);
            return File.Exists(path) ? Token(path) : null;
        }

        /// <summary>
        /// Records that the cached bundle is still wanted (its access time).
        /// </summary>
        public void Use(RemoteContentIdentifier rci)
        {
            string path = CachePath(rci);
            if (File.Exists(path))
                File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
        }

        /// <summary>
        /// Unloads the bundle and removes it from the cache.
        /// </summary>
        public void Delete(RemoteContentToken token)
        {
            Unload(token.Path, true);
            File.Delete(token.Path);
            tokens.Remove(token.Path);
            token.ExpireToken();
        }

        public void UnloadAll(bool unloadAllLoadedObjects)
        {
            foreach (string path in new List<string>(loaded.Keys))
                Unload(path, unloadAllLoadedObjects);
        }

        /// <summary>
        /// A bundle already loaded or cached is handed over before this returns; otherwise it is
        /// downloaded on the frame loop, reporting progress, and fails after timeout seconds.
        /// </summary>
        public void GetContentAsync(RemoteContentIdentifier rci, GetContentSimpleDelegate callback, float timeout)
        {
            if (IsCached(rci))
                Deliver(rci, callback);
            else
                ThreadingUtil.Instance.RunLater(Download(rci, callback, timeout));
        }

        private void Unload(string path, bool unloadAllLoadedObjects)
        {
            AssetBundle bundle;
            if (!loaded.TryGetValue(path, out bundle))
                return;
            loaded.Remove(path);
            PrefabLoader.RemoveAssetBundle(bundle);
            bundle.Unload(unloadAllLoadedObjects);
        }

        private void Deliver(RemoteContentIdentifier rci, GetContentSimpleDelegate callback)
        {
            string path = CachePath(rci);
            AssetBundle bundle;
            if (!loaded.TryGetValue(path, out bundle) || !bundle)
            {
                bundle = AssetBundle.LoadFromFileAsync(path).assetBundle;
                if (!bundle)
                {
                    callback.ContentNotRetrieved("Not an asset bundle: " + rci.ContentName);
                    return;
                }
                loaded[path] = bundle;
                PrefabLoader.AddAssetBundle(bundle);
            }
            callback.ContentRetrieved(bundle, Token(path));
        }

        private IEnumerator Download(RemoteContentIdentifier rci, GetContentSimpleDelegate callback, float timeout)
        {
            float start = Time.realtimeSinceStartup;
            using (var www = new WWW(URL(rci)))
            {
                while (!www.isDone)
                {
                    if (callback.Canceled)
                        yield break;
                    if (Time.realtimeSinceStartup - start > timeout)
                    {
                        callback.ContentNotRetrieved("Timed out downloading " + rci.ContentName);
                        yield break;
                    }
                    string length;
                    long total;
                    if (www.responseHeaders != null && www.responseHeaders.TryGetValue("CONTENT-LENGTH", out length) && long.TryParse(length, out total))
                        callback.ReportProgress(total, www.bytesDownloaded);
                    yield return null;
                }
                if (!string.IsNullOrEmpty(www.error))
                {
                    callback.ContentNotRetrieved(www.error);
                    yield break;
                }
                string path = CachePath(rci);
                Unload(path, true);
                SaveUtil.WriteAllBytes(path, www.bytes);
                tokens[path] = new RemoteContentToken(path);
            }
            Deliver(rci, callback);
        }
    }
}
