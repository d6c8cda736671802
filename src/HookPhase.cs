/*
 * Waits for a fish that has reached the lure. An upward flick hooks it and starts the fight, while
 * losing the fish or its bite returns the game to jigging.
 */
using UnityEngine;

/////////////////////////////////////////////////////////////////////////////////////////
// HookPhase
/////////////////////////////////////////////////////////////////////////////////////////
public class HookPhase : InputPhase
{
	public float FlickDistance = 0.5f;

	float HookDelay;

	FishSwimBehavior attackingFish;
	public FishSwimBehavior AttackingFish
	{
		get
		{
			return attackingFish;
		}
		set
		{
			attackingFish = value;
			Lake.Status.CurrentFish = value;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		HookDelay = 0f;
	}

	protected override void Update()
	{
		base.Update();

		// Unscaled time lets this delay run out even while the time scale is 0.
		if (HookDelay > 0.0f)
			HookDelay -= Time.unscaledDeltaTime;

		float percent;

		if (AttackingFish != null && HookDelay <= 0.0f)
		{
			if (CheckFlicked(FlickDistance, Mathf.Infinity, out percent))
			{
				var currentAngle = GetCurrentAngle();
				// A flick counts as upward within 45 degrees of straight up. An angle of 30 hooks,
				// while -60 does not.
				var isNorth = (Mathf.Abs(Mathf.DeltaAngle(currentAngle, 0)) < 45f);
				if (isNorth)
				{
					Lure.AttachedLine.Hooked();
					Lake.Findicator.SetShowFishNotLure(true);
					SwitchToPhase<FightingPhase>().StartFight(AttackingFish, true);
				}
			}
		}

		// This also runs in the frame that switched to FightingPhase. HookFailed checks enabled,
		// so it does not switch phases again after this one was disabled.
		if (AttackingFish == null || !AttackingFish.IsBiting)
			HookFailed();
	}

	public override void StopTime()
	{
		base.StopTime();
		// Flicks are ignored for half a second after time stops.
		HookDelay = 0.5f;
	}

	void HookFailed()
	{
		if(enabled)
			SwitchToPhase<JiggingPhase>();
	}
}
