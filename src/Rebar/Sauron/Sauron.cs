using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Sauron
{
	/// <summary>
	/// The hub of the backend client: holds the app variation and instance, the periodic session
	/// request and the app config the server sends with it. The config is kept in a file so that the
	/// last one is known from the start of the next run.
	/// </summary>
	public class Sauron
	{
		private const string configFile = "appConfig.json";
		private const byte protocolVersion = 1;

		/// <summary>
		/// Prefix and host of every server URL. There is no built-in host: the host program and the
		/// tests point these at the server they run.
		/// </summary>
		public static string Scheme = "https://";
		public static string HostName;

		private AppInstanceManager appInstanceManager;
		private SauronTimer timer;
		private byte[] configData;
		private JSONObject config;

		public static Sauron Instance { get; private set; }

		public string AppleID { get; set; }

		/// <summary>
		/// Builds the client and sends the first session request at once; later ones follow every
		/// five minutes while the app runs. A second call replaces the first one's objects.
		/// </summary>
		public static void Initialize(string appID, string build, AppStore store, short appVariationID)
		{
			if (Instance != null)
			{
				NotificationCenter.DefaultCenter.RemoveObserver(Instance);
				NotificationCenter.DefaultCenter.RemoveObserver(Instance.appInstanceManager);
			}
			var sauron = Instance = new Sauron();
			sauron.LoadConfig();
			var lifecycleHandler = new ClientLifecycleHandler();
			sauron.appInstanceManager = new AppInstanceManager(appID, build, store, appVariationID, lifecycleHandler);
			sauron.timer = new SauronTimer(new SauronClient());
			lifecycleHandler.Init(sauron.timer);
			NotificationCenter.DefaultCenter.AddObserver(sauron.ServerResponse, "SessionControlResponseNotification");
			PushManager.Initialize(null);
			RatingsPromptManager.Initialize();
			Object.DontDestroyOnLoad(new GameObject("SauronBehaviour", typeof(SauronBehaviour)));
			sauron.timer.Start();
		}

		public AppInstanceManager GetAppInstanceManager()
		{
			return appInstanceManager;
		}

		/// <summary>
		/// The app config as plain values; empty until a config has been received. reload reads
		/// the stored file again.
		/// </summary>
		public Dictionary<string, object> GetConfig(bool reload)
		{
			if (reload)
			{
				LoadConfig();
			}
			return config.ToDictionary();
		}

		/// <summary>
		/// The config's "app" section with every value as a string (true reads "true").
		/// </summary>
		public Dictionary<string, string> GetAppDictionary()
		{
			var result = new Dictionary<string, string>();
			JSONObject app = config.GetObject("app");
			if (app != null)
			{
				foreach (var pair in app)
				{
					result[pair.Key] = pair.Value.Type == JSONValueType.String ? pair.Value.Str : pair.Value.ToString();
				}
			}
			return result;
		}

		public static void WriteSauronHeader(Stream stream)
		{
			stream.WriteByte(protocolVersion);
		}

		public void LogError(string message)
		{
			Debug.LogError("Sauron: " + message);
		}

		public void LogWarning(string message)
		{
			Debug.LogWarning("Sauron: " + message);
		}

		public void LogVerbose(string message)
		{
			Debug.Log("Sauron: " + message);
		}

		private static string ConfigPath
		{
			get { return Path.Combine(SaveUtil.PersistentDataPath(), configFile); }
		}

		private void LoadConfig()
		{
			configData = File.Exists(ConfigPath) ? File.ReadAllBytes(ConfigPath) : null;
			config = (configData != null ? JSONObject.Parse(System.Text.Encoding.UTF8.GetString(configData)) : null) ?? new JSONObject();
		}

		/// <summary>
		/// A config that differs from the current one is stored and announced.
		/// </summary>
		private void ServerResponse(Notification note)
		{
			AppConfig appConfig = note.UserInfo.Get<AppConfig, string, object>("AppConfigKey", null);
			if (appConfig == null || (configData != null && configData.SequenceEqual(appConfig.configData)))
			{
				return;
			}
			SaveUtil.WriteAllBytes(ConfigPath, appConfig.configData);
			LoadConfig();
			NotificationCenter.DefaultCenter.PostNotification("ConfigurationLoadedNotification", this);
		}
	}
}
