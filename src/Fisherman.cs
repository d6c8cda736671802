using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The player's character in the boat (prefabs "FishingGuy" and "FishingGal"). It holds the rod and
/// drives the casting animation; the line leaves the rod CastReleaseDelay seconds into the cast.
/// </summary>
public class Fisherman : MonoBehaviour
{
	public Transform CameraPivot;
	public Transform DisplayFishPosition;
	public Transform Hand;
	public Renderer Character;

	public float CastReleaseDelay = 0.4f;

	private RodBehavior rod;

	/// <summary>
	/// A new rod goes into the hand and replaces (destroys) the one held before.
	/// </summary>
	public RodBehavior Rod
	{
		get { return rod; }
		set
		{
			if (rod && rod != value)
			{
				Destroy(rod.gameObject);
			}
			rod = value;
			if (rod && Hand)
			{
				rod.transform.SetParent(Hand, false);
			}
		}
	}

	private Animator Animator
	{
		get { return GetComponentInChildren<Animator>(); }
	}

	public void SwingBackToCast()
	{
		if (Animator)
		{
			Animator.SetBool("Aiming", true);
		}
	}

	public void ChangeMind()
	{
		if (Animator)
		{
			Animator.SetBool("Aiming", false);
		}
	}

	/// <summary>
	/// anglePercent runs from 0 (cast to the left edge of the lake) to 1 (right edge).
	/// </summary>
	public void Cast(float anglePercent, Action onRelease)
	{
		if (Animator)
		{
			Animator.SetFloat("CastAngle", anglePercent);
			Animator.SetBool("Aiming", false);
			Animator.SetTrigger("Cast");
		}
		StartCoroutine(ReleaseAfterDelay(onRelease));
	}

	private IEnumerator ReleaseAfterDelay(Action onRelease)
	{
		yield return new WaitForSeconds(CastReleaseDelay);
		onRelease();
	}
}
