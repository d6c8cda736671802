using UnityEngine;

/// <summary>
/// Sways a fish hanging on the line about its z axis: Magnitude degrees at Frequency swings per second.
/// Each instance undoes only its own last sway, so several can be layered on one fish.
/// </summary>
public class RotateFishOnLine : MonoBehaviour
{
	public float Frequency = 0.5f;
	public float Magnitude = 20f;

	private float Elapsed;

	public Quaternion AppliedRotation { get; private set; } = Quaternion.identity;

	void Update()
	{
		Elapsed += Time.deltaTime;
		Quaternion sway = Quaternion.Euler(0f, 0f, Mathf.Sin(Elapsed * Frequency * 2f * Mathf.PI) * Magnitude);
		transform.rotation = transform.rotation * Quaternion.Inverse(AppliedRotation) * sway;
		AppliedRotation = sway;
	}
}
