// The start: the engine's part for the game, headless. It points the engine stand-in at the game's resources and a data folder,
// starts the plain server stand-ins on 127.0.0.1 and points the game's server settings at them, registers the scenes, loads
// "GameSplashScene" and runs frames until the game quits or the frame count (first argument, default 600) runs out.
using System;
using System.IO;
using System.Threading;
using Rebar.Config;
using Rebar.Saving;
using Rebar.Sauron;
using Rebar.Sauron.TeamPlay;
using Rebar.Util;
using Servers;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	static int Main(string[] args)
	{
		int frames = args.Length > 0 ? int.Parse(args[0]) : 600;
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DATA_DIR")))
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-data"));
		Console.WriteLine("Data folder: " + Application.persistentDataPath);

		string serverData = Path.Combine(AppContext.BaseDirectory, "Servers");
		using (var sauron = new SauronServer(Path.Combine(serverData, "appconfig.json")))
		using (var teamPlay = new TeamPlayServer(Path.Combine(serverData, "tournaments.json")))
		using (var cloud = new CloudSaveServer(Path.Combine(Application.persistentDataPath, "cloud")))
		using (var promoCodes = new PromoCodeServer(Path.Combine(serverData, "promocodes.json")))
		using (var configs = new ConfigServer(Path.Combine(Application.persistentDataPath, "config-server")))
		{
			Sauron.Scheme = "http://";
			Sauron.HostName = sauron.HostName;
			ReachabilityChecker.TestInternetConnectivityURL = "http://" + sauron.HostName + "/ConnectionTest.txt";
			TeamPlaySession.HostName = TeamPlaySession.TestHostName = teamPlay.HostName;
			CognitoUnitySaveBacking.ServerURL = cloud.BaseURL;
			PromoCodeRedeemer.ServerURL = promoCodes.BaseURL;
			ConfigurationFileLoader.ServerBaseUrl = configs.BaseURL;

			GameScenes.Register();
			SceneManager.LoadScene("GameSplashScene");
			for (int i = 0; i < frames && !StandInEngine.QuitRequested; i++)
			{
				StandInEngine.Step();
				Thread.Sleep(2);
			}
			StandInEngine.SendApplicationPause(true);
			Console.WriteLine("Stopped after " + Time.frameCount + " frames in scene '" + SceneManager.GetActiveScene().name + "'");
		}
		return 0;
	}
}
