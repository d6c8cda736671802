/*
 * Toggles a child FishThrashBehavior on and off every 4.61 seconds and drives blend shape 0 of a
 * child SkinnedMeshRenderer, which oscillates while the thrasher is off and is pushed to 100 while
 * it is on.
 */
using UnityEngine;
public class FakeAnimateSwim : MonoBehaviour
{
	private const float ThrashToggleTime = 4.61f;

	private float MouthWeight;

	private float ThrashTimer;

	private SkinnedMeshRenderer DisplayedFishBody;

	private FishThrashBehavior Thrasher;

	private void Start()
	{
		DisplayedFishBody = GetComponentInChildren<SkinnedMeshRenderer>();
		Thrasher = GetComponentInChildren<FishThrashBehavior>();
		ThrashTimer = ThrashToggleTime;
	}

	private void Update()
	{
		ThrashTimer -= Time.deltaTime;
		if (ThrashTimer < 0f)
		{
			Thrasher.enabled = !Thrasher.enabled;
			ThrashTimer = ThrashToggleTime;
			// Returning here skips the blend shape update on the frame the thrasher toggles.
			return;
		}
		if (!Thrasher.enabled)
		{
			// PingPong over 0.75 keeps the target between 25 and 100, approached at 100 units per
			// second.
			MouthWeight = Mathf.MoveTowards(MouthWeight, 100f * (0.25f + Mathf.PingPong(Time.time, 0.75f)), Time.deltaTime * 100f);
		}
		else
		{
			MouthWeight = Mathf.MoveTowards(MouthWeight, 100f, Time.deltaTime * 250f);
		}
		DisplayedFishBody.SetBlendShapeWeight(0, MouthWeight);
	}
}
