using System.Collections.Generic;
using Rebar.Util;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Sits on the 3D camera. When the camera's centre crosses the water plane (y = 0) it shows the
/// above-water or the under-water content, switches the under-water image effects (as the gameplay
/// settings allow) and posts "WaterTransition" with "below". Phases disable it while the camera
/// must not switch.
/// </summary>
public class WaterTransitionDetector : MonoBehaviour
{
	public const string TransitionNotification = "WaterTransition";

	public List<GameObject> SupplementalAboveWater = new List<GameObject>();
	public List<GameObject> SupplementalBelowWater = new List<GameObject>();

	/// <summary>
	/// Cameras that must stay under water keep below this height.
	/// </summary>
	public float TransitionBottomHeight = -0.5f;

	private bool? WasAboveWater;

	public bool CenterAboveWater
	{
		get { return transform.position.y > 0f; }
	}

	public DepthOfField DepthOfField
	{
		get { return GetComponent<DepthOfField>(); }
	}

	/// <summary>
	/// Activates the under-water content once, so it is loaded before play; the first frame then shows the
	/// content for where the camera is.
	/// </summary>
	public void PreloadUnderWater()
	{
		foreach (GameObject item in SupplementalBelowWater)
		{
			item.SetActive(true);
		}
	}

	void LateUpdate()
	{
		bool above = CenterAboveWater;
		if (WasAboveWater == above)
		{
			return;
		}

		bool crossed = WasAboveWater.HasValue;
		Apply(above);
		if (crossed)
		{
			NotificationCenter.DefaultCenter.PostNotification(TransitionNotification, this, new Dictionary<string, object> { { "below", !above } });
		}
	}

	private void Apply(bool above)
	{
		WasAboveWater = above;

		foreach (GameObject item in SupplementalAboveWater)
		{
			item.SetActive(above);
		}
		foreach (GameObject item in SupplementalBelowWater)
		{
			item.SetActive(!above);
		}

		GameplayConfigurationConstants config = GameplayConfigurationConstants.Instance;
		SetEffect<VignetteAndChromaticAberration>(!above && config.ShowVignette);
		SetEffect<DepthOfField>(!above && config.ShowDOF);
		SetEffect<BlurOptimized>(!above && config.ShowBlur);
		SetEffect<Twirl>(!above && config.ShowTwirlAndVortex);
		SetEffect<Vortex>(!above && config.ShowTwirlAndVortex);
	}

	private void SetEffect<T>(bool enabled) where T : MonoBehaviour
	{
		T effect = GetComponent<T>();
		if (effect)
		{
			effect.enabled = enabled;
		}
	}
}
