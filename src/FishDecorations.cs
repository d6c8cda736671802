/*
 * Spawns visual effect prefabs for fish and parents each one to the fish that triggered it. The
 * two sonar effects are skipped when the 3D fishing UI is hidden, and the angry sonar is tinted
 * and enlarged by a flee percentage. The dart, snapped line, glow and sad face effects are always
 * spawned.
 */
using System;
using UnityEngine;
public class FishDecorations : MonoBehaviour
{
	public GameObject FishAttractionSonar;

	public GameObject FishAngrySonar;

	public Gradient FishAngrySonarGradient;

	public GameObject DartTrail;

	public GameObject SnappedLineTrail;

	public GameObject Glow;

	public GameObject SadFaces;

	public void DoEchoTheDolphinSonar(FishSwimBehavior owner)
	{
		if (!GameplayConfigurationConstants.Instance.HideFishing3DUI)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(FishAttractionSonar);
			gameObject.transform.parent = owner.transform;
			gameObject.transform.position = owner.Body.transform.position;
		}
	}

	public void DoAngrySonar(FishSwimBehavior owner, float fleePercent)
	{
		if (!GameplayConfigurationConstants.Instance.HideFishing3DUI)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(FishAngrySonar);
			// The gradient reads a clamped percentage, but the scale does not clamp it, so a
			// fleePercent of 0.5 gives a 1.5 times larger prefab and values above 1 keep growing
			// it.
			gameObject.GetComponentsInChildren<SpriteRenderer>()[0].color = FishAngrySonarGradient.Evaluate(Mathf.Clamp01(fleePercent));
			gameObject.transform.localScale *= 1f + fleePercent;
			gameObject.transform.parent = owner.transform;
			gameObject.transform.position = owner.Body.transform.position;
		}
	}

	public void DoDartEffect(FishSwimBehavior owner)
	{
		// Half the body's bounds depth, placed on the owner's negative local z axis so the trail
		// starts at the back of the fish.
		float z = (0f - owner.Body.bounds.size.z) / 2f;
		GameObject gameObject = UnityEngine.Object.Instantiate(DartTrail);
		gameObject.transform.parent = owner.transform;
		gameObject.transform.localPosition = new Vector3(0f, 0f, z);
	}

	public void DoSnappedLineTrail(FishFightBehavior owner)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(SnappedLineTrail);
		// Passing false keeps the prefab's own local position, rotation and scale relative to the
		// lure attach point.
		gameObject.transform.SetParent(owner.LureAttatch, false);
	}

	public void DoGlow(FishSwimBehavior owner)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(Glow);
		gameObject.transform.SetParent(owner.transform, false);
	}

	public void DoSadFaces(FishFightBehavior owner)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(SadFaces);
		// The instance is destroyed once its particle system's duration has elapsed.
		UnityEngine.Object.Destroy(gameObject, gameObject.GetComponent<ParticleSystem>().duration);
		gameObject.transform.SetParent(owner.transform, false);
	}
}
