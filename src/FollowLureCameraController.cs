/*
 * Moves a camera after a lure every frame and can roll it in a shake that fades out. LureCreated
 * sets Target and flags FollowingTarget to jump to the lure on the next OnEnable. LateUpdate then
 * refreshes FollowingTarget through the overridable UpdateFollowingTarget, moves the camera to a
 * point set by Distance and the two angle getters, and turns it toward FollowingTarget. A
 * "WaterTransition" notification whose "below" value is true, or a direct Shake call, starts the
 * shake timer that LateUpdate runs down.
 */
using UnityEngine;
using Rebar.Util;

public class FollowLureCameraController : CameraController
{
	public float Distance = 10;
	[RangeAttribute(0, 100)]
	public float FollowSpeed;
	
	public int ShakeRange;
	public int ShakeSpeed;
	public float TotalShakeTime;
	public bool StayUnderWater = true;
	
	[RangeAttribute(0.01f, 300)]
	public float rotateSpeed;
	
	public LureBehavior Target{ get; set; }
	protected Vector3 FollowingTarget;	
	public float ShakeTimeRemaining { get; private set; }
	
	private bool ShouldResetFollowingTarget = false;

	public virtual void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(StartWaterChange, "WaterTransition");
	}
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	protected virtual void LureCreated(LureBehavior lure)
	{
		Target = lure;
		ShouldResetFollowingTarget = true;
	}
	
	public override void OnEnable()
	{
		// Snapping happens once per new lure, so the camera does not glide over from where the
		// previous lure was.
		if( Target != null && ShouldResetFollowingTarget )
		{
			FollowingTarget = Target.transform.position;
			ShouldResetFollowingTarget = false;
		}
	}
	
	protected virtual Vector3 UpdateFollowingTarget(Vector3 target)
	{
		return Target.transform.position;
	}
	
	protected virtual void LateUpdate()
	{
		if( !Target || Time.timeScale <= 0 )
		{
			return;
		}
		
		FollowingTarget = UpdateFollowingTarget(FollowingTarget);
		SetPosition();
		RotateToTarget();
		if(ShakeTimeRemaining > 0)
		{
			ShakeCamera();
		}
	}
	
	public void StartWaterChange(Notification note)
	{
		bool below = note.UserInfo.Get<bool, string, object>("below", true);
		if(below)
		{
			Shake();
		}
	}
	
	public void Shake()
	{
		ShakeTimeRemaining = TotalShakeTime;
	}
	
	public void ShakeCamera()
	{
		// Unscaled time makes the shake end on schedule even in slow motion.
		ShakeTimeRemaining -= Time.unscaledDeltaTime;
		if(ShakeTimeRemaining < 0)
		{
			ShakeTimeRemaining = 0;
		}
		
		float TimeElapsed = TotalShakeTime - ShakeTimeRemaining;
		// At TimeElapsed 0, PingPong(0.5, 1) is 0.5, so with ShakeRange 5 the roll is 0.5*10-5 = 0
		// and starts level. It then swings between -ShakeRange and +ShakeRange degrees, scaled
		// down in a straight line to 0 as ShakeTimeRemaining reaches 0.
		float ShakeMult = ((Mathf.PingPong((ShakeSpeed * TimeElapsed) + .5f, 1) * ShakeRange * 2) - ShakeRange) * (ShakeTimeRemaining / TotalShakeTime);
		Vector3 euler = Camera.transform.eulerAngles;
		euler.z = ShakeMult;		
		Camera.transform.eulerAngles = euler;
	}
	
	
	public virtual float GetHorizontalAngle()
	{
		return GameplayConfigurationConstants.Instance.CameraJiggingHorizontalAngle;
	}
	public virtual float GetVerticalAngle()
	{
		return GameplayConfigurationConstants.Instance.CameraCaughtVerticalAngle;
	}
	
	public virtual void SetPosition()
	{
		if (Time.timeScale <= 0f)
			return;
		
		float horizontalAngle = GetHorizontalAngle();
		
		float x = FollowingTarget.x + Distance * Mathf.Sin(Mathf.Deg2Rad * horizontalAngle);
		float z = FollowingTarget.z + Distance * Mathf.Cos(Mathf.Deg2Rad * horizontalAngle);
		// The vertical angle is multiplied by Distance rather than passed through a trig function,
		// so it works as height per unit of distance: Distance 10 and 0.3 put the camera 3 units
		// above FollowingTarget.
		float defY = FollowingTarget.y + (Distance * GetVerticalAngle());
		
		if( StayUnderWater )
		{
			// This needs a WaterTransitionDetector on the camera object.
			defY = Mathf.Min(defY, Camera.GetComponent<WaterTransitionDetector>().TransitionBottomHeight);
		}
		
		Vector3 followPosition = new Vector3(x, 
												defY,
												z);
		// Dividing deltaTime by timeScale gives real elapsed time, so follow speed ignores slow
		// motion. The timeScale guard above prevents division by zero.
		Camera.transform.position = Vector3.MoveTowards(Camera.transform.position, followPosition, (Time.deltaTime / Time.timeScale) * FollowSpeed);
	}

	public virtual void RotateToTarget()
	{
		if (Time.timeScale <= 0) 
			return;
		
		Vector3 direction = (FollowingTarget - Camera.transform.position).normalized;
		Quaternion quaternion = Quaternion.LookRotation(direction);
		Camera.transform.rotation = Quaternion.RotateTowards(Camera.transform.rotation, quaternion, (Time.deltaTime / Time.timeScale) * rotateSpeed);
	}
}
