using System;
using UnityEngine;

namespace Rebar.Util.DesignConsole
{
	/// <summary>
	/// The console's root screen. The Add* methods add the framework's own sections; a game's main
	/// screen derives from this and picks them.
	/// </summary>
	public partial class DesignConsoleMainScreen : DesignConsoleScreen
	{
		public DesignConsoleMainScreen() : base("Design Console")
		{
		}

		/// <summary>Switch game objects on and off and edit their components.</summary>
		public void AddGraphics()
		{
			AddButton("Graphics", parameters =>
			{
				DesignConsoleScreen screen = new DesignConsoleScreen("Graphics");
				screen.AddText(() => "Screen: " + Screen.width + "x" + Screen.height + " @ " + Screen.dpi + " dpi");
				screen.AddButton("All Scene Objects", p => p.Displayer.PushScreen(new DesignConsoleBrowseGameObjectsScreen("All Scenes", null)));
				screen.AddButton("Root Objects", p => p.Displayer.PushScreen(new DesignConsoleBrowseRootGameObjects()));
				parameters.Displayer.PushScreen(screen);
			});
		}

		/// <summary>Writes one message of each kind to the log, to check where logs go.</summary>
		public void AddLogging()
		{
			AddButton("Logging", parameters =>
			{
				DesignConsoleScreen screen = new DesignConsoleScreen("Logging");
				screen.AddButton("Log Message", () => Debug.Log("Design console test message"));
				screen.AddButton("Log Warning", () => Debug.LogWarning("Design console test warning"));
				screen.AddButton("Log Error", () => Debug.LogError("Design console test error"));
				screen.AddButton("Log Exception", () => Debug.LogException(new Exception("Design console test exception")));
				parameters.Displayer.PushScreen(screen);
			});
		}

		/// <summary>Sample text from several scripts, to check that the fonts have the glyphs.</summary>
		public void AddFonts()
		{
			AddButton("Fonts", parameters =>
			{
				DesignConsoleScreen screen = new DesignConsoleScreen("Fonts");
				screen.AddText("<b>Bold</b> <i>Italic</i> <color=red>Red</color> <size=30>Large</size>");
				screen.AddText("ÀÁÂÃÄÅ àáâãäå Çç ÈÉÊË ÑÒÓÔÕÖ ÙÚÛÜ ß ¿¡ € £ ¥");
				screen.AddText("ĄĆĘŁŃŚŹŻ ąćęłńśźż АБВГДЕЖЗ абвгдежз ΑΒΓΔ αβγδ");
				screen.AddText("日本語 かなカナ 中文 한국어");
				parameters.Displayer.PushScreen(screen);
			});
		}

		/// <summary>Browse the app's persistent data files.</summary>
		public void AddFiles()
		{
			AddButton("Files", parameters => parameters.Displayer.PushScreen(new DesignConsoleFilesScreen()));
		}

		/// <summary>Size of the downloaded-content caches, and a button that empties them.</summary>
		public void AddRemoteContentCache()
		{
			AddButton("Remote Content Cache", parameters =>
			{
				DesignConsoleScreen screen = new DesignConsoleScreen("Remote Content Cache");
				screen.AddText(() => "Bundle cache: " + Caching.spaceOccupied + " bytes");
				screen.AddButton("Clear Caches", () =>
				{
					Caching.CleanCache();
					WWWCache.ClearCache();
				});
				parameters.Displayer.PushScreen(screen);
			});
		}

		/// <summary>Throws from the console, to check that crashes reach the crash reporter.</summary>
		public void AddHockeyApp()
		{
			AddButton("Crash Reporting", parameters =>
			{
				DesignConsoleScreen screen = new DesignConsoleScreen("Crash Reporting");
				screen.AddButton("Throw Exception", () => { throw new InvalidOperationException("Design console test crash"); });
				parameters.Displayer.PushScreen(screen);
			});
		}
	}
}
