using UnityEngine;

/// <summary>
/// The catch screen's camera: it keeps the caught fish in view while its animation (on this object) plays.
/// The animation pauses while the controller is disabled.
/// </summary>
public class FishCaughtCameraController : CameraController
{
	public Renderer Target;

	public override void OnDisable()
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.speed = 0f;
		}
	}

	public void ResumeAnimation()
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
		{
			animator.speed = 1f;
		}
	}

	void LateUpdate()
	{
		if (Target && Camera)
		{
			Camera.transform.LookAt(Target.bounds.center);
		}
	}
}
