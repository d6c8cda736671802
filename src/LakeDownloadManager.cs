/*
 * Manages lake downloads through a single instance created by Initialize or Instance. Creating it
 * subscribes to lake unlock notifications, so each unlocked lake is made ready over WiFi only. The
 * first lake by sort order and the tutorial lake count as built in, and each lake is a scene
 * identified by its first location's scene.
 */
using Rebar;
using Rebar.Config;
using Rebar.Util;
using UnityEngine;

public class LakeDownloadManager : LevelDownloadManager<Lake>
{
	private const string VersionSeparator = "v10/";

	private static LakeDownloadManager instance;

	private LakeDownloadManager()
	{
		// Set observer to start downloads
		NotificationCenter.DefaultCenter.AddObserver(LakeUnlocked, LakeStatusManager.LakeUnlockedNotification, null, false);
	}

	public static void Initialize()
	{
		if (instance == null)
			instance = new LakeDownloadManager();
	}

	public static LakeDownloadManager Instance
	{
		get
		{
			if (instance == null)
				instance = new LakeDownloadManager();

			return instance;
		}
	}

	protected override bool IsLocal(Lake level)
	{
		return level.SortOrder == 0 || level.ID == "lakeTutorial";
	}

	protected override bool IsLocalDeferred(Lake level)
	{
		return false;
	}

	protected override bool LevelsAreScenes()
	{
		return true;
	}

	protected override string LevelIdentifyingAsset(Lake level)
	{
		return level.GetLocations()[0].LocationScene;
	}

	protected override string BundleName(Lake lake)
	{
		return "lakes/" + lake.ID.ToLower();
	}

	protected override string ContentName(Lake lake)
	{
		// For ID LakeAlpha this gives lakes/v10/lakealpha, while BundleName gives lakes/lakealpha.
		return "lakes/" + VersionSeparator + lake.ID.ToLower();
	}

	// Notification handlers

	private void LakeUnlocked(Notification note)
	{
		Lake lake = note.UserInfo[LakeStatusManager.LakeKey] as Lake;
		this.EnsureLevelReady(lake, LevelDownloadAllowance.WifiOnly);
	}

}
