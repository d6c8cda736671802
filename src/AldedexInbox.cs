using Rebar.Util;
using UnityEngine;

/// <summary>
/// Opens the inbox: the inbox displayer prefab, shown over the current scene in the dialog root.
/// The social inbox is the same displayer styled for the game's social channels.
/// </summary>
public static class AldedexInbox
{
	public static void ShowDefault()
	{
		Show("Inbox");
	}

	public static void ShowSocial()
	{
		Show("SocialInbox");
	}

	static void Show(string prefabName)
	{
		PrefabLoader.Load(prefabName, prefab => Object.Instantiate(prefab).transform.SetParent(MessageQueue.DialogRoot.transform, false));
	}
}
