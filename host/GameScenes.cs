// The engine's part of the start: which root components each scene that the game names holds, and what the game's unwritten
// prefabs hold. Scenes and prefabs themselves are art and are not written; the engine stand-in gives their unassigned
// engine-type fields blank placeholders.
using System.Linq;
using UnityEngine;

public static partial class GameScenes
{
	static partial void RegisterFishing();
	static partial void RegisterScreens();
	static partial void RegisterOnline();

	public static void Register()
	{
		StandInEngine.RegisterScene("GameSplashScene", typeof(SplashSceneController));
		StandInEngine.RegisterScene("LoadingScene", typeof(SplashSceneController));
		// The screens' scenes and prefabs: GameScenes.Screens.cs.
		// "FishingUI" and the fishing spots' content scenes: GameScenes.Fishing.cs.
		// A lake's map scene and a fishing spot's content scene are named by the game's configuration.
		StandInEngine.SceneResolver = name => {
			if (TackleBox.Instance.Lakes.GetItems().Any(lake => lake.MapScene == name))
				return scene => AddLakeMap(TackleBox.Instance.Lakes.GetItems().First(lake => lake.MapScene == name).GetLocations().Count);
			if (TackleBox.Instance.LakeLocations.GetItems().Any(location => location.LocationScene == name))
				return scene => StandInEngine.AddSceneObject(name, typeof(LocationContentController));
			return null;
		};
		RegisterFishing();
		RegisterScreens();
		RegisterOnline();
	}
}
