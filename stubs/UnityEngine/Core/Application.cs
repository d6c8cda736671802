// Stand-in for the Unity engine (UnityEngine.Application): paths under the data folder (GAME_DATA_DIR), version, platform, reachability, Quit.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string Folder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static string version { get; set; } = "1.0.0";

		public static string bundleIdentifier { get; set; } = "com.example.game";

		public static RuntimePlatform platform
		{
			// Always Android in this stub, unlike Unity, which reports the platform it runs on.
			get { return RuntimePlatform.Android; }
		}

		/// <summary>Settable by the host and the tests (on a device the network decides).</summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				return Folder(string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "game-data") : dir);
			}
		}

		public static string temporaryCachePath
		{
			get { return Folder(Path.Combine(persistentDataPath, "cache")); }
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
		}

		public static string streamingAssetsPath
		{
			get { return Path.Combine(StandInEngine.ResourcesPath, "StreamingAssets"); }
		}

		public static void OpenURL(string url)
		{
			// Only logs the URL here, whereas Unity opens it.
			Debug.Log("Application.OpenURL: " + url);
		}

		public static void Quit()
		{
			StandInEngine.Quit();
		}
	}
}
