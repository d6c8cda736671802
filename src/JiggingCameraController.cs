using UnityEngine;
using Rebar.Util;

public class JiggingCameraController : FollowLureCameraController
{	
	
	public float AimAtBuoyantPositionFactor = 5; // higher values mean the camera will focus more on the proper depth when jigging
	private Vector3 FollowingTargetVelocity;
	
	// cached during LureCreated, since it shouldn't change while the normal casting camera is active
	private bool SurfaceLure;
	private float BuoyantYFactor;
	private float InverseAimAtBuoyantPositionAverageDivisor;
	
	public override void Start()
	{
		base.Start();
		NotificationCenter.DefaultCenter.AddObserver(FishBitLure, "FishBitLureNotification");
	}
	
	void FishBitLure(Notification note)
	{
		Shake();
		AldedexSaveManager.Instance.CurrentSaveGame.Prefs.Vibrate();
	}
	
	protected override void LureCreated(LureBehavior lure)
	{
		base.LureCreated(lure);
		// The depth is negated, so a lure counts as a surface lure when its negated depth is at or
		// above the configured surface depth.
		SurfaceLure = -Target.ReferenceLure.BuoyantDepth >= GameplayConfigurationConstants.Instance.CameraJiggingSurfaceDepth;

		// placing the lure at the buoyant position will put it in the center of the view
		// placing the boat at this negative coordinate makes the lure about 1/3 of the way down the view
		BuoyantYFactor = Mathf.Min( -2.2f, -lure.ReferenceLure.BuoyantDepth ) * AimAtBuoyantPositionFactor;
		// This caches the reciprocal for UpdateFollowingTarget. The factor must not be -1.
		InverseAimAtBuoyantPositionAverageDivisor = 1f / (AimAtBuoyantPositionFactor + 1f);
	}
	
	public override float GetHorizontalAngle()
	{
		// The angle runs from +z toward the boat, signed by x. The base SetPosition then puts the
		// camera on the boat's side of the lure.
		Vector3 FollowTargetToTarget = Target.AttachedLine.Boat.transform.position - FollowingTarget;
		FollowTargetToTarget.y = 0f;
		
		float angle = Vector3.Angle(Vector3.forward, FollowTargetToTarget);
		if( FollowTargetToTarget.x < 0f )
		{
			angle = -angle;
		}
		
		return angle;
	}
	
	public override float GetVerticalAngle()
	{
		if( SurfaceLure )
		{
			return GameplayConfigurationConstants.Instance.CameraJiggingSurfaceVerticalAngle;
		}
		else
		{
			return GameplayConfigurationConstants.Instance.CameraJiggingVerticalAngle;
		}
	}

	protected override Vector3 UpdateFollowingTarget(Vector3 target)
	{
		GameplayConfigurationConstants config = GameplayConfigurationConstants.Instance;
		// This overwrites Distance every frame, so the inspector value has no effect here.
		Distance = SurfaceLure ? config.CameraJiggingSurfaceDistance : config.CameraJiggingDistance;
		Vector3 targetPosition = Target.transform.position;
		// This is a weighted average of the lure's y (weight 1) and the clamped buoyant y (weight
		// factor). Example: factor 5, depth 1 and y -1 give (-1 + -11) / 6 = -2.
		targetPosition.y = (targetPosition.y + BuoyantYFactor) * InverseAimAtBuoyantPositionAverageDivisor;
		
		return Vector3.SmoothDamp( target, targetPosition, ref FollowingTargetVelocity, SurfaceLure ? config.CameraJiggingSurfaceFollowSmoothTime : config.CameraJiggingFollowSmoothTime );
	}
	
	protected override void LateUpdate()
	{
		base.LateUpdate ();
		
		// quickly change the FOV
		GameplayConfigurationConstants config = GameplayConfigurationConstants.Instance;
		float targetFOV = SurfaceLure ? config.CameraJiggingSurfaceZoomFOV : config.CameraJiggingZoomFOV;
		float speed = SurfaceLure ? config.CameraJiggingSurfaceZoomSpeed : config.CameraJiggingZoomSpeed;
		// The zoom uses scaled time, so unlike the follow it slows during slow motion.
		Camera.fieldOfView = Mathf.MoveTowards( Camera.fieldOfView, targetFOV, speed * Time.deltaTime );
	}
}
