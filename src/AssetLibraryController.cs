using UnityEngine;

/// <summary>
/// The FishingUI scene's asset library: the scene's assets load with the scene, so once it has started
/// it reports them ready to the lake, one of the three loads LakeController waits for before play begins.
/// </summary>
public class AssetLibraryController : MonoBehaviour
{
	public LakeController Lake;

	void Start()
	{
		Lake.FinishedLoadingAssets();
	}
}
