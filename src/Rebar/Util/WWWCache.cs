/*
 * Caches WWW responses as files in the temporary cache folder, each named by a prefix plus a hash
 * of its URL. A load reads the cached file when it exists and otherwise fetches the URL. The
 * coroutine overload waits for the request, stores successful responses, then passes the WWW to
 * the callback. ClearCache deletes files carrying the prefix and ignores any errors.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Rebar.Util
{
    public static class WWWCache
    {
        private const string WWWCachePrefix = "cswww";

        public static WWW LoadFromCacheOrDownload(string url)
        {
            string cachePath = UrlToCachePath(url);
            if (!string.IsNullOrEmpty(url) && File.Exists(cachePath))
            {
                return new WWW("file:///" + cachePath);
            }
            else
            {
                return new WWW(url);
            }
        }

        public static IEnumerator LoadFromCacheOrDownload(string url, Action<WWW> callback)
        {
            if (string.IsNullOrEmpty(url))
            {
                yield break;
            }
            WWW file = LoadFromCacheOrDownload(url);
            // Yielding the WWW suspends the coroutine until the request finishes, so error and
            // bytes are ready below.
            yield return file;
            if (string.IsNullOrEmpty(file.error))
            {
                AddToCache(file);
            }
            callback(file);
        }

        public static void AddToCache(WWW file) {
            try
            {
                if (!file.isDone)
                {
                    Debug.LogWarning("Can't cache a download before it's finished");
                }
                else if (!string.IsNullOrEmpty(file.error))
                {
                    Debug.LogWarning("Can't cache a download that failed: " + file.error);
                }
                else if (!file.url.StartsWith("file://"))
                {
                    File.WriteAllBytes(UrlToCachePath(file.url), file.bytes);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to write file to cache. " + e);
            }
        }

        private static string MD5Hash(string str)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(str);
            MD5 md5 = MD5.Create();
            var hash = md5.ComputeHash(buffer);
            // Hashes should never include slashes as they could cause illegal subdirs
            return Convert.ToBase64String(hash).Replace('/', '_');
        }

        private static string UrlToCachePath(string url)
        {
            return Path.Combine(ApplicationUtils.TemporaryCachePath, WWWCachePrefix + MD5Hash(url));
        }

        public static void ClearCache()
        {
            try
            {
                if (Directory.Exists(ApplicationUtils.TemporaryCachePath))
                {
                    // The prefix pattern limits deletion to files named like cache entries in the
                    // shared folder.
                    string[] filePaths = Directory.GetFiles(ApplicationUtils.TemporaryCachePath, WWWCachePrefix + "*");
                    foreach (string filePath in filePaths)
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
