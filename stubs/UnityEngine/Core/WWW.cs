// Stand-in for the Unity engine (UnityEngine.WWW, UnityEngine.Caching): web requests go through HttpClient for real (file:// reads the file);
// downloaded bundles are cached in Application.temporaryCachePath/RemoteBundles, the folder Caching measures and clears.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly Task task;
		byte[] data = new byte[0];
		string failure;
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();

		public string url { get; private set; }

		public WWW(string url) : this(url, (byte[])null)
		{
		}

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			task = Fetch(url, postData, null);
		}

		WWW(string url, string cacheFile)
		{
			this.url = url;
			task = Fetch(url, null, cacheFile);
		}

		async Task Fetch(string address, byte[] postData, string cacheFile)
		{
			try
			{
				if (cacheFile != null && File.Exists(cacheFile))
				{
					data = File.ReadAllBytes(cacheFile);
					return;
				}
				if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = new Uri(address).LocalPath;
					if (!File.Exists(path))
					{
						failure = "Couldn't open file " + path;
						return;
					}
					data = File.ReadAllBytes(path);
				}
				else
				{
					HttpResponseMessage response = postData == null
						? await client.GetAsync(address).ConfigureAwait(false)
						: await client.PostAsync(address, new ByteArrayContent(postData)).ConfigureAwait(false);
					data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers))
						headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!response.IsSuccessStatusCode)
						failure = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
				if (cacheFile != null && failure == null)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
					File.WriteAllBytes(cacheFile, data);
				}
			}
			catch (Exception e)
			{
				failure = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
		}

		public bool isDone
		{
			get { return task.IsCompleted; }
		}

		public override bool keepWaiting
		{
			get { return !isDone; }
		}

		public float progress
		{
			// Only 0 or 1 here, whereas Unity reports fractional download progress.
			get { return isDone ? 1f : 0f; }
		}

		public string error
		{
			get { task.Wait(); return failure; }
		}

		public byte[] bytes
		{
			get { task.Wait(); return data; }
		}

		public string text
		{
			get { return Encoding.UTF8.GetString(bytes); }
		}

		public int bytesDownloaded
		{
			get { return isDone ? data.Length : 0; }
		}

		public Dictionary<string, string> responseHeaders
		{
			get { task.Wait(); return headers; }
		}

		public AssetBundle assetBundle
		{
			get
			{
				if (error != null)
					return null;
				// The bundle holds only a name taken from the URL's last path segment, and the
				// downloaded bytes are not loaded as assets the way Unity does.
				return new AssetBundle { name = Path.GetFileName(new Uri(url).AbsolutePath) };
			}
		}

		/// <summary>
		/// Does nothing here, whereas Unity's Dispose aborts a pending request and frees its data.
		/// </summary>
		public void Dispose()
		{
		}

		internal static string CacheFolder
		{
			get { return Path.Combine(Application.temporaryCachePath, "RemoteBundles"); }
		}

		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash)
		{
			string key = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(url)));
			return new WWW(url, Path.Combine(CacheFolder, key + "_" + hash));
		}
	}

	public static class Caching
	{
		public static long spaceOccupied
		{
			get
			{
				string dir = WWW.CacheFolder;
				return Directory.Exists(dir) ? Directory.GetFiles(dir).Sum(f => new FileInfo(f).Length) : 0L;
			}
		}

		/// <summary>
		/// Always reports success here, whereas Unity returns false when cached bundles are still
		/// in use.
		/// </summary>
		public static bool CleanCache()
		{
			if (Directory.Exists(WWW.CacheFolder))
				Directory.Delete(WWW.CacheFolder, true);
			return true;
		}
	}
}
