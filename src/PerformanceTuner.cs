using System.Collections;
using UnityEngine;

/// <summary>
/// Every ten seconds while the app is focused and unpaused, halves the water texture and coarsens
/// the terrain if the frame rate is low.
/// </summary>
public class PerformanceTuner: MonoBehaviour
{
	bool paused;
	bool focused = true; // We are focused by default, otherwise we wouldn't be here (or does Unity call Start before OnApplicationFocus?)
	
	private void Start ()
	{
		StartOrStopMonitoringPerformance();
	}
	
	void OnApplicationPause(bool pauseStatus)
	{
		if(paused != pauseStatus)
		{
			paused = pauseStatus;
			StartOrStopMonitoringPerformance();
		}
	}
	
	void OnApplicationFocus(bool focusStatus)
	{
		if(focused != focusStatus)
		{
			focused = focusStatus;
			StartOrStopMonitoringPerformance();
		}
	}
	
	void StartOrStopMonitoringPerformance()
	{
		// Stopping first keeps at most one monitor running; a restart takes the current water and
		// terrain settings as its new baseline.
		StopAllCoroutines();
		if(! paused && focused)
		{
			StartCoroutine(MonitorPerformance());
		}
	}

	private IEnumerator MonitorPerformance ()
	{
		yield return null; // Wait for other stuff to get set up first
		
		int waterTextureSize = 0;
		var lake = GetComponent<LakeController>();
		var water = lake.AboveWaterContainer.GetComponentInChildren<UnityStandardAssets.Water.Water>();
		if(water == true)
		{
			waterTextureSize = water.textureSize;
		}
		
		float pixelError = 0;
		var pixelErrorCorrections = 0;
		var terrain = lake.UnderwaterContainer.GetComponentInChildren<Terrain>(true);
		if(terrain)
		{
			// At least 1, so the multiples below still grow from a zero setting.
			pixelError = Mathf.Max(1, terrain.heightmapPixelError);
		}

		while (this) {
			var startTime = Time.unscaledTime;
			var startFrames = Time.frameCount;
			
			yield return new WaitForSeconds (10);

			var endTime = Time.unscaledTime;
			var endFrames = Time.frameCount;
			// Frames per unscaled second, so the time scale doesn't skew it.
			var frameRate = (endFrames - startFrames) / (endTime - startTime);
			
			if(frameRate < 0)
			{
				// This has happened on a secret device that otherwise works, where Time stops
				// Cannot determine effect of actions, so stop acting to avoid harm
				continue;
			}
			
			// The water may appear later, so look it up again on each pass until found.
			if(water == false)
			{
				lake = GetComponent<LakeController>();
				if(lake != null)
				{
					water = lake.AboveWaterContainer.GetComponentInChildren<UnityStandardAssets.Water.Water>();
					if(water == true)
					{
						waterTextureSize = water.textureSize;
					}
				}
			}

			// Halving stops at 128, e.g. 512, 256, 128, then no further.
			if(water == true && water.gameObject.activeInHierarchy && frameRate < 25 && waterTextureSize >= 256 && water && water.isActiveAndEnabled)
			{
				waterTextureSize /= 2;
				water.textureSize = waterTextureSize;
				// Count on roughly a 20% gain so the terrain step is less likely in the same pass.
				frameRate *= 1.2f;
			}
			
			// PRIOR ATTEMPT: Lowering the resolution of the terrain made ridges in the ground. Instead using two tactics:
			// The terrain gets less precise as distance to the camera grows
			// The terrain uses less polygons at once (and to compensate for the dropped depth buffer pixels, it gets more precise as well)
			if(terrain && terrain.gameObject.activeInHierarchy && frameRate < 30 && pixelError * pixelErrorCorrections < 200)
			{
				// Error rises in multiples of the baseline, capped at 200: with baseline 5 that
				// gives 10, 15, 20.
				terrain.heightmapPixelError = Mathf.Min(200, pixelError * (++pixelErrorCorrections + 1));
				if(frameRate < 25 && pixelErrorCorrections > 2)
				{
					// After more than two corrections while under 25 fps, the basemap is used at
					// every distance.
					terrain.basemapDistance = 0;
				}
				frameRate *= 1.2f;
			}
		}
	}
}
