using UnityEngine;

/// <summary>
/// The aiming reticle on the water. Its ViewportPointer (on the 2D canvas) marks where a finger grabs
/// it: the reticle's screen point, touchOffset of the viewport height lower.
/// </summary>
public class TargetingReticle : MonoBehaviour
{
	public Transform ViewportPointer;

	private LakeController Lake;
	private float TouchOffset;

	public void Initialize(LakeController lake, float touchOffset)
	{
		Lake = lake;
		TouchOffset = touchOffset;
	}

	void LateUpdate()
	{
		if (!Lake || !ViewportPointer)
		{
			return;
		}

		Vector3 viewport = Lake.Camera3D.WorldToViewportPoint(transform.position);
		viewport.y -= TouchOffset;
		viewport.z = Lake.Camera2D.nearClipPlane;
		Vector3 pointer = Lake.Camera2D.ViewportToWorldPoint(viewport);
		pointer.z = 0f;
		ViewportPointer.position = pointer;
	}
}
