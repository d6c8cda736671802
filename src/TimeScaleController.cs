using UnityEngine;

/// <summary>
/// Eases Time.timeScale to a new value over some real (unscaled) seconds. It stands still while the game
/// is paused (time scale 0).
/// </summary>
public class TimeScaleController : MonoBehaviour
{
	private float StartScale = 1f;
	private float TargetScale = 1f;
	private float Duration;
	private float Elapsed;

	public void SetSlowMotion(float timeScale, float transitionSeconds)
	{
		StartScale = Time.timeScale;
		TargetScale = timeScale;
		Duration = transitionSeconds;
		Elapsed = 0f;
		if (transitionSeconds <= 0f && Time.timeScale > 0f)
		{
			Time.timeScale = timeScale;
		}
	}

	void Update()
	{
		if (Time.timeScale <= 0f || Time.timeScale == TargetScale)
		{
			return;
		}

		Elapsed += Time.unscaledDeltaTime;
		Time.timeScale = Duration > 0f ? Mathf.Lerp(StartScale, TargetScale, Elapsed / Duration) : TargetScale;
	}
}
