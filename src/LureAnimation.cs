/*
 * Wobbles Target by stacking sine rotations from the Animations entries. Update turns the Target's
 * movement since the previous frame into Velocity. FixedUpdate turns that speed into DecayingSpeed
 * and clamps it to 0–1. The result scales each entry's frequency, magnitude and extra angle. The
 * composed rotation replaces Target.localRotation on every step. With IgnorePosition set,
 * DecayingSpeed is left as it is, so the wobble keeps its last intensity.
 */
using System;
using UnityEngine;
public class LureAnimation : MonoBehaviour
{
	[Serializable]
	public class AnimationEntry
	{
		public float PeriodOffset;

		public Vector3 Axis = Vector3.up;

		public float Frequency = 1f;

		public float Magnitude = 15f;

		public float FrequencyVelocityMultiplier;

		public float MagnitudeVelocityMultiplier = 1f;

		public float AdditionalAngleVelocityMultiplier;
	}

	public Transform Target;

	public float VelocityMultiplier = 50f;

	public float MaxSpeedDecay = 0.5f;

	public AnimationEntry[] Animations;

	private Vector3 LastPos;

	private Vector3 Velocity;

	[Range(0f, 1f)]
	public float DecayingSpeed;

	public bool IgnorePosition { get; set; }

	private void Start()
	{
		AnimationEntry[] animations = Animations;
		for (int i = 0; i < animations.Length; i++)
		{
			AnimationEntry animationEntry = animations[i];
			// Axes are normalized once, so changing an Axis after Start takes effect without
			// normalization.
			animationEntry.Axis = animationEntry.Axis.normalized;
		}
		LastPos = Target.position;
	}

	private void Update()
	{
		// Velocity is the per-frame displacement scaled by VelocityMultiplier, not a per-second
		// rate.
		Velocity = (Target.position - LastPos) * VelocityMultiplier;
		LastPos = Target.position;
	}

	public void FixedUpdate()
	{
		Quaternion rotation = Quaternion.identity;
		if (!IgnorePosition)
		{
			float speed = Velocity.magnitude;
			// A faster speed is adopted at once, and a drop below 1 pulls the value down to 1. For
			// example, with DecayingSpeed 3, speed 0.2 and MaxSpeedDecay 0.5, it snaps to 1 and
			// then eases toward 0.2 at 0.5 per second.
			if (speed > DecayingSpeed)
			{
				DecayingSpeed = speed;
			}
			else if (speed < 1f && DecayingSpeed > 1f)
			{
				DecayingSpeed = 1f;
			}
			else
			{
				DecayingSpeed = Mathf.MoveTowards(DecayingSpeed, speed, MaxSpeedDecay * Time.deltaTime);
			}
		}
		float t = Mathf.Clamp01(DecayingSpeed);
		AnimationEntry[] animations = Animations;
		foreach (AnimationEntry animationEntry in animations)
		{
			float frequency = animationEntry.Frequency;
			float magnitude = animationEntry.Magnitude;
			// A multiplier of 0 or below leaves the base value unscaled. For example, Frequency 2,
			// multiplier 1 and t 0.5 give frequency 1.
			if (animationEntry.FrequencyVelocityMultiplier > 0f)
			{
				frequency *= t * animationEntry.FrequencyVelocityMultiplier;
			}
			if (animationEntry.MagnitudeVelocityMultiplier > 0f)
			{
				magnitude *= t * animationEntry.MagnitudeVelocityMultiplier;
			}
			animationEntry.PeriodOffset += Time.deltaTime * (float)Math.PI * 2f * frequency;
			// PeriodOffset accumulates phase, so the sine swings between plus and minus half of
			// Magnitude.
			float angle = Mathf.Sin(animationEntry.PeriodOffset) * (magnitude / 2f);
			angle += animationEntry.AdditionalAngleVelocityMultiplier * t;
			// Entries are multiplied in array order, so reordering them changes the final
			// orientation.
			rotation *= Quaternion.AngleAxis(angle, animationEntry.Axis);
		}
		Target.localRotation = rotation;
	}
}
