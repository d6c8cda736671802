/*
 * Drives the camera during a cast. OnEnable starts the Enabled coroutine, which steps
 * targetDistance, targetRise and currentDistanceDeltaSpeed through start, mid and end phases and
 * asks TimeController for slow motion and back; LateUpdate applies these values each frame. For
 * casts whose Hotspot is Normal or Secret, UpdatePerfectCastAnimation orbits the camera according
 * to the lure's direction of travel. Otherwise WaitForLure turns toward the lure and parks the
 * camera behind it once the lure is at or below y 0. Enabled reads target when it waits for the
 * splash, so LureCreated must have run by then.
 */
using System.Collections;
using UnityEngine;

public class FollowLureOnCastCameraController : CameraController 
{
	public float TimeToStartEvent = .2f;
	public float TimeToZoomIn = .85f;
	public float TimeToStayZoomedIn = .5f;
	public float TimeToZoomOut = .5f;
	public TimeScaleController TimeController;
	
	public float FinalRise = -90.0f;	
	public float RiseSpeed = 25.0f;
	private float curDistance;
	private float curRise;
	
	private float currentDistanceDeltaSpeed = 8;
	private float targetDistance;
	private float targetRise;
	
	
	private bool canShowSplashParticle = false;
	public GameObject WaterSplashParticlesPrefab;
	
	private Vector3 prevPosition; 
	private LureBehavior target;
	
	public override void OnEnable()
	{
        StartCoroutine(Enabled());
	}

	public override void OnDisable() 
	{
        StopAllCoroutines();
		if(TimeController)
		{
			TimeController.SetSlowMotion(1, 0);
		}
		
		if(target && Camera)
		{
			// Putting prevPosition one unit behind the lure makes the travel direction +z, so this
			// last LateUpdate still places the camera instead of returning early. Vector3.Angle
			// gives 180, times 0.97 is 174.6, and the camera ends up almost straight behind the
			// lure.
			prevPosition = target.transform.position + Vector3.back;
			LateUpdate();
		}
    }
	
	IEnumerator Enabled()
	{
		targetDistance = GameplayConfigurationConstants.Instance.CameraOnCastStartDistance;
		targetRise = FinalRise;
		currentDistanceDeltaSpeed = GameplayConfigurationConstants.Instance.CameraOnCastStartToMidSpeed;
		canShowSplashParticle = false;
		
		yield return new WaitForSeconds(TimeToStartEvent);
		
		canShowSplashParticle = true;
		TimeController.SetSlowMotion(GameplayConfigurationConstants.Instance.CameraOnCastTimeScaleWhenSlowed, TimeToZoomIn);
		
		//Zoom to mid
		targetDistance = GameplayConfigurationConstants.Instance.CameraOnCastMidDistance;
		currentDistanceDeltaSpeed = GameplayConfigurationConstants.Instance.CameraOnCastStartToMidSpeed;
		
		float zoomTime = TimeToZoomIn;
		while(zoomTime > 0)
		{
			if (Time.timeScale > 0f)
			{
				// Subtracting deltaTime/timeScale counts real seconds, so the zoom-in lasts
				// TimeToZoomIn of wall time under slow motion.
				zoomTime -= (Time.deltaTime / Time.timeScale);
			}

			yield return null;
		}
		// WaitForSeconds counts scaled time, so scaling by timeScale makes this wait about
		// TimeToStayZoomedIn real seconds, as long as timeScale keeps the value read here.
		yield return new WaitForSeconds(TimeToStayZoomedIn * Time.timeScale);
		TimeController.SetSlowMotion(1, TimeToZoomOut);
		
		//Zoom to Near
		targetDistance = GameplayConfigurationConstants.Instance.CameraOnCastEndDistance;
		currentDistanceDeltaSpeed = GameplayConfigurationConstants.Instance.CameraOnCastMidToEndSpeed;
		
		//Wait till splash
		while(target.transform.position.y > 0)
		{
			yield return null;
		}

		
		//Start rotation to face the cast spot
		targetRise = 0;
		// Once the lure reaches y 0, rise and distance both move toward 0, pulling the camera down
		// onto the lure.
		targetDistance = 0;
		
	}
	
	void LureCreated(LureBehavior lure)
	{
		target = lure;
		curDistance = Vector3.Distance(target.transform.position, Camera.transform.position);
		curRise = 0;
		prevPosition = lure.transform.position;
	}
	
	void LateUpdate()
	{
		if( !target || !Camera )
		{
			return;	
		}
		
		if(target.CastResult.Hotspot == HotspotType.Normal || target.CastResult.Hotspot == HotspotType.Secret)
		{
			UpdatePerfectCastAnimation();
		}
		else
		{
			WaitForLure();
		}
	}
	
	void UpdatePerfectCastAnimation()
	{	
		if (Time.timeScale <= 0f)
			return;

		//Update distance and rise
		curDistance = Mathf.MoveTowards(curDistance, targetDistance, (Time.deltaTime / Time.timeScale) * currentDistanceDeltaSpeed);
		curRise = Mathf.MoveTowards(curRise, targetRise, (Time.deltaTime / Time.timeScale) * RiseSpeed);
		
		float angle = 180;
		if( target.transform.position != prevPosition)
		{
			Vector3 face = target.transform.position - prevPosition;
			// The angle is measured in the xz plane from -z and flipped for positive x. A lure
			// moving along +z gives 174.6, and one moving along -z gives 0. Quaternion.Euler then
			// turns Vector3.forward by this yaw to place the camera.
			angle = Vector3.Angle(-Vector2.up, new Vector2(face.x, face.z)) * .97f;
			if(face.x > 0)
			{
				angle = -angle;
			}
		}
		else
		{
			// A lure that has not moved since the last frame leaves the camera, the splash check
			// and prevPosition untouched.
			return;	
		}

		Vector3 newPosition = Quaternion.Euler(curRise, angle, 0) * Vector3.forward * curDistance + target.transform.position;

		Camera.transform.position = newPosition;

		Quaternion lookRot = Quaternion.LookRotation(target.transform.position - Camera.transform.position);
		Camera.transform.rotation = lookRot;
		
		if(target.transform.position.y <= .2f && canShowSplashParticle)
		{
			ShowWaterSplashParticle();
		}
		
		prevPosition = target.transform.position;
	}
	
	void WaitForLure()
	{
		if (Time.timeScale <= 0)
			return;

		Vector3 targetPos = target.transform.position;
		
		if(targetPos.y <= .2f && canShowSplashParticle)
		{
			ShowWaterSplashParticle();
		}
		
		if(target.transform.position.y <= 0)
		{
			// Yaw 180 places the camera CameraOnCastEndDistance along -z from the lure.
			Camera.transform.position = Quaternion.Euler(0, 180, 0) * Vector3.forward * GameplayConfigurationConstants.Instance.CameraOnCastEndDistance + target.transform.position;
		}
		
		// The camera turns at most 45 degrees per real second.
		Camera.transform.rotation = Quaternion.RotateTowards(Camera.transform.rotation, Quaternion.LookRotation(target.transform.position - Camera.transform.position), (Time.deltaTime / Time.timeScale) * 45);
	}
	
	void ShowWaterSplashParticle()
	{
		// The flag is cleared even without a prefab, so at most one splash appears per enable.
		canShowSplashParticle = false;
		if(WaterSplashParticlesPrefab != null)
		{
			GameObject go = GameObject.Instantiate(WaterSplashParticlesPrefab) as GameObject;
			go.transform.parent = target.transform.parent;

			// The splash sits at water level y 0 under the lure. It is parented to the lure's
			// parent, so it does not move with the lure.
			go.transform.position = new Vector3(target.transform.position.x, 0,target.transform.position.z);
		}
	}
}
