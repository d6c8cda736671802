using UnityEngine;

/// <summary>
/// The aiming camera: it sits on the Orbit pivot (the fisherman's camera mount) and looks the way the
/// pivot does, turned Pan degrees about the vertical.
/// </summary>
public class StaticCameraController : CameraController
{
	public Transform Orbit;
	public float Pan;

	void LateUpdate()
	{
		if (!Orbit || !Camera)
		{
			return;
		}

		Camera.transform.position = Orbit.position;
		Camera.transform.rotation = Quaternion.AngleAxis(Pan, Vector3.up) * Orbit.rotation;
	}
}
