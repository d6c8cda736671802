using System.Collections.Generic;
using Rebar.Util;
using UnityEngine.SceneManagement;

/// <summary>
/// The "ConflictScene": shows the local and the cloud save side by side and settles the conflict
/// with the player's choice. It runs before any save is bound, so it has no SaveGame of its own.
/// </summary>
public class ConflictSceneController : SceneController
{
	const string LocalKey = "local";
	const string RemoteKey = "remote";
	const string ResolutionKey = "resolutionKey";

	public ConflictDataSetDisplayer Local;
	public ConflictDataSetDisplayer Remote;

	string resolutionKey;

	public static Dictionary<string, object> Settings(MainData local, MainData remote, string resolutionKey)
	{
		return new Dictionary<string, object> { { LocalKey, local }, { RemoteKey, remote }, { ResolutionKey, resolutionKey } };
	}

	protected override string NotificationName
	{
		get { return "conflictSceneLoaded"; }
	}

	public override MusicSituation MusicSituation
	{
		get { return MusicSituation.Previous; }
	}

	/// <summary>
	/// Only announces the scene: there is no save to bind or location to record yet.
	/// </summary>
	protected override void Awake()
	{
		NotificationCenter.DefaultCenter.PostNotification(NotificationName, this);
	}

	public override void LoadScene(SaveGame game, Dictionary<string, object> userInfo)
	{
		base.LoadScene(game, userInfo);
		Local.DisplaySaveGame((MainData)userInfo[LocalKey]);
		Remote.DisplaySaveGame((MainData)userInfo[RemoteKey]);
		resolutionKey = (string)userInfo[ResolutionKey];
	}

	public void UseLocal()
	{
		Resolve(true);
	}

	public void UseRemote()
	{
		Resolve(false);
	}

	/// <summary>
	/// Taking the cloud game reloads the save, which restarts from the splash scene; otherwise
	/// this scene restarts from there itself.
	/// </summary>
	void Resolve(bool useLocal)
	{
		SaveGame before = AldedexSaveManager.Instance.CurrentSaveGame;
		AldedexSaveManager.Instance.Resolve(useLocal, resolutionKey);
		if (AldedexSaveManager.Instance.CurrentSaveGame == before)
		{
			SceneManager.LoadScene("GameSplashScene");
		}
	}
}
