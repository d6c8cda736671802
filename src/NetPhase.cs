/*
 * Lifts the caught fish from the lure's position to the fisherman's display point while turning it
 * toward a fixed pose. Once the water transition reports its centre above water, it hands the fish
 * to FishCaughtPhase. SetFish must run before the first Update, which reads Fish.
 */
using UnityEngine;

public class NetPhase : GenericPhase 
{
	public float RotateSpeed = 180f;
	public float RiseSpeed = 0.5f;

	Vector3 startPosition;
	GameObject Fish;
	float percentComplete;

	protected override void OnEnable()
	{
		base.OnEnable();

		Lake.Status.SetResetButtonToNothing();
		Lake.FishingLine.ReelInPercent = 1f;

		startPosition = Lure.transform.position;
		// Drives both lerps below; at a RiseSpeed of 0.5 the rise takes 2 s unless the water
		// transition finishes first.
		percentComplete = 0f;

		Lake.WaterTransition.enabled = true;
	}

	protected override void Update()
	{
		base.Update();

		// The target pose keeps the z roll from the wobble component.
		var targetRotation = Quaternion.Euler(270f, 270f, Fish.GetComponent<RotateFishOnLine>().AppliedRotation.eulerAngles.z);
		Fish.transform.rotation = Quaternion.RotateTowards(Fish.transform.rotation, targetRotation,
														   Time.deltaTime * RotateSpeed);
		percentComplete += Time.deltaTime * RiseSpeed;

		Vector3 boatTargetPos = Lake.Fisherman.DisplayFishPosition.position;

		// Above water the fish snaps to its final pose and full scale, stops using light probes
		// and gains a gentler wobble.
		if (Lake.WaterTransition.CenterAboveWater)
		{
			percentComplete = 1f;
			Fish.transform.rotation = targetRotation;
			Fish.transform.localScale = Vector3.one;
			Fish.GetComponentInChildren<Renderer>().lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;

			var rotate = Fish.AddComponent<RotateFishOnLine>();
			rotate.Frequency = 0.5f;
			rotate.Magnitude = 20f;
		}

		Lure.transform.position = Vector3.Lerp(startPosition, boatTargetPos, percentComplete);

		// This offset puts the fish's lure-attach point on the lure's path.
		Vector3 fishAttachOffset = Fish.GetComponent<FishSwimBehavior>().LureAttach.position - Fish.transform.position;

		Fish.transform.position = Vector3.Lerp(startPosition, boatTargetPos, percentComplete) - fishAttachOffset;

		if (Lake.WaterTransition.CenterAboveWater)
		{
			var phase = SwitchToPhase<FishCaughtPhase>();
			phase.SetFish(Fish);
		}
	}

	public void SetFish(GameObject fish)
	{
		Fish = fish;
		var rotate = Fish.AddComponent<RotateFishOnLine>();
		rotate.Frequency = 0.7f;
		rotate.Magnitude = 30f;
	}

	protected override bool Countdown { get { return false; } }
}
