using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Config {

	/// <summary>
	/// Where configuration servers are reached.
	/// </summary>
	public static class ConfigurationFileLoader {

		/// <summary>
		/// Base URL of the configuration server (e.g. "http://127.0.0.1:8080"), set by the host or a
		/// test. A loader's URLs keep their path and get this scheme and host instead of their own;
		/// null or empty asks no server.
		/// </summary>
		public static string ServerBaseUrl;

		internal static string ServerUrl(string format) {
			if (string.IsNullOrEmpty(ServerBaseUrl) || string.IsNullOrEmpty(format)) {
				return null;
			}
			return ServerBaseUrl.TrimEnd('/') + new Uri(string.Format(format, Application.version)).AbsolutePath;
		}
	}

	/// <summary>
	/// Loads a configuration file: the copy shipped with the game (Resources/&lt;name&gt;), or a
	/// newer copy that an earlier run fetched from the configuration server into the data folder.
	/// A copy is newer when its root "revision" is higher.
	/// </summary>
	public class ConfigurationFileLoader<T> where T : ConfigurationFile {

		readonly string name;
		readonly IConfigurationFileReader reader;
		readonly string primaryUrlFormat;
		readonly string fallbackUrlFormat;
		readonly Func<Dictionary<string, object>, T> factory;
		readonly Action<string, string, string, string, Action<bool>> askUser;

		public ConfigurationFileLoader(string name, IConfigurationFileReader reader, string primaryUrlFormat, string fallbackUrlFormat,
			Func<Dictionary<string, object>, T> factory, Action<string, string, string, string, Action<bool>> askUser) {
			this.name = name;
			this.reader = reader;
			this.primaryUrlFormat = primaryUrlFormat;
			this.fallbackUrlFormat = fallbackUrlFormat;
			this.factory = factory;
			this.askUser = askUser;
		}

		public T Instance { get; private set; }

		/// <summary>
		/// The revision of Instance, and the newest revision known (loaded or downloaded).
		/// </summary>
		public int LoadedRevision { get; private set; }
		public int CurrentRevision { get; private set; }

		public string CachePath {
			get { return Path.Combine(Application.persistentDataPath, name + ".config"); }
		}

		/// <summary>
		/// Loads the best local copy at once; then, when a server is set, fetches the server's copy
		/// for this app version (primary URL, else fallback) in the background.
		/// </summary>
		public void InitializeConfigurationFile() {
			Load();
			if (!string.IsNullOrEmpty(ConfigurationFileLoader.ServerBaseUrl)) {
				ThreadingUtil.Instance.RunLater(Download());
			}
		}

		/// <summary>
		/// The data folder's copy is used when it is newer than the shipped one and reads and builds;
		/// otherwise the shipped copy (an empty configuration if that is missing or unreadable).
		/// </summary>
		void Load() {
			TextAsset shipped = Resources.Load<TextAsset>(name);
			Dictionary<string, object> shippedRoot = shipped != null ? Read(shipped.bytes, "Resources/" + name) : null;
			Dictionary<string, object> cachedRoot = File.Exists(CachePath) ? Read(File.ReadAllBytes(CachePath), CachePath) : null;

			T loaded = null;
			int loadedRevision = Revision(shippedRoot);
			if (cachedRoot != null && Revision(cachedRoot) > loadedRevision) {
				try {
					loaded = factory(cachedRoot);
					loadedRevision = Revision(cachedRoot);
				} catch (Exception e) {
					Log.TagE("Config", "Ignoring " + CachePath, e);
				}
			}
			if (loaded == null) {
				loaded = factory(shippedRoot ?? new Dictionary<string, object>());
			}

			if (Instance != null) {
				Instance.Unload();
			}
			Instance = loaded;
			LoadedRevision = loadedRevision;
			CurrentRevision = Math.Max(CurrentRevision, loadedRevision);
		}

		Dictionary<string, object> Read(byte[] data, string source) {
			try {
				return reader.Read(data);
			} catch (Exception e) {
				Log.TagE("Config", "Cannot read " + source, e);
				return null;
			}
		}

		static int Revision(Dictionary<string, object> root) {
			return root == null ? -1 : root.GetValueType("revision", 0);
		}

		/// <summary>
		/// A newer copy is kept in the data folder, and the user is asked whether to load it now
		/// (otherwise it is used from the next start).
		/// </summary>
		IEnumerator Download() {
			foreach (string format in new[] { primaryUrlFormat, fallbackUrlFormat }) {
				string url = ConfigurationFileLoader.ServerUrl(format);
				if (url == null) {
					continue;
				}
				WWW request = new WWW(url);
				yield return request;
				Dictionary<string, object> root = string.IsNullOrEmpty(request.error) ? Read(request.bytes, url) : null;
				if (root == null) {
					continue;
				}
				if (Revision(root) > CurrentRevision) {
					CurrentRevision = Revision(root);
					SaveUtil.WriteAllBytes(CachePath, request.bytes);
					askUser("New game data is available. Load it now?", "Update", "Load", "Later", load => {
						if (load) {
							T old = Instance;
							Load();
							if (ConfigurationFile.Instance == old) {
								ConfigurationFile.Instance = Instance;
							}
						}
					});
				}
				yield break;
			}
		}
	}
}
