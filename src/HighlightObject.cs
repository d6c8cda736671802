/*
 * Registers this GameObject with HighlightsPostEffect while enabled and unregisters it when
 * disabled.
 */
using UnityEngine;

public class HighlightObject : MonoBehaviour
{
	void Start()
	{
	}

	public void OnEnable()
	{
		HighlightsPostEffect.AddHighlightObject( gameObject );
	}

	public void OnDisable()
	{
		HighlightsPostEffect.RemoveHighlightObject( gameObject );
	}
}
