/*
 * Registers this GameObject as a HighlightsPostEffect occluder while enabled and removes it when
 * disabled.
 */
using UnityEngine;

public class HighlightOccluder : MonoBehaviour
{

	void Start()
	{

	}

	public void OnEnable()
	{
		HighlightsPostEffect.AddOccluder( gameObject );
	}

	public void OnDisable()
	{
		HighlightsPostEffect.RemoveOccluder( gameObject );
	}
}
