using System;
using System.Collections.Generic;
using Rebar.Util;
using UnityEngine.SceneManagement;

/// <summary>
/// Hands settings to a scene before it starts: each SceneController posts its "...Loaded"
/// notification in Awake, and a handler registered here hears it once.
/// </summary>
public static class SceneLoadHelper
{
	/// <summary>
	/// The next scene controller to post notificationName gets LoadScene(saveGame, userInfo).
	/// </summary>
	public static void RunOnLoad(string notificationName, SaveGame saveGame, Dictionary<string, object> userInfo)
	{
		RunOnLoad(notificationName, note => ((SceneController)note.Sender).LoadScene(saveGame, userInfo));
	}

	/// <summary>
	/// onLoaded runs for the next post of notificationName only.
	/// </summary>
	public static void RunOnLoad(string notificationName, Action<Notification> onLoaded)
	{
		NotificationCenter.DefaultCenter.AddObserver(note => onLoaded(note), notificationName, null, true);
	}

	/// <summary>
	/// Shows a wait dialog until the scene has loaded and taken its settings.
	/// </summary>
	public static void LoadWithBusyIndicator(string sceneName, string notificationName, SaveGame saveGame, Dictionary<string, object> userInfo)
	{
		var busy = new PrefabDialogMessage("WaitDialog", loaded => loaded.GetComponent<WaitDialog>().CancelButtonVisible = false);
		MessageQueue.SystemMessages.QueueMessage(busy);
		RunOnLoad(notificationName, note =>
		{
			MessageQueue.SystemMessages.Remove(busy);
			((SceneController)note.Sender).LoadScene(saveGame, userInfo);
		});
		SceneManager.LoadScene(sceneName);
	}
}
