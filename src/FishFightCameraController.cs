using UnityEngine;

/// <summary>
/// The fight camera: it stays Distance from the hooked fish on the side it is already on, under water,
/// and looks at the fish.
/// </summary>
public class FishFightCameraController : CameraController
{
	public float Distance = 4f;
	public float Height = 0.5f;

	public FishFightBehavior Target { get; set; }

	void LateUpdate()
	{
		if (!Target || !Camera)
		{
			return;
		}

		Vector3 fish = Target.transform.position;
		Vector3 away = Camera.transform.position - fish;
		away.y = 0f;
		if (away == Vector3.zero)
		{
			away = Vector3.back;
		}

		Vector3 position = fish + away.normalized * Distance;
		position.y = fish.y + Height;
		WaterTransitionDetector water = Camera.GetComponent<WaterTransitionDetector>();
		if (water)
		{
			position.y = Mathf.Min(position.y, water.TransitionBottomHeight);
		}

		Camera.transform.position = position;
		Camera.transform.LookAt(fish);
	}
}
