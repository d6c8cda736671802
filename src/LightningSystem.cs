/*
 * Hides every child at start. Then, at random intervals between MinDelay and MaxDelay, it clones a
 * random child under this object and activates the clone.
 */
using System;
using UnityEngine;

public class LightningSystem : MonoBehaviour {
    public float MinDelay = 5f;
    public float MaxDelay = 15f;

	// Use this for initialization
	void Start () {
	    foreach (Transform lightning in transform)
	    {
	        lightning.gameObject.SetActive(false);
	    }
        Invoke("Strike", UnityEngine.Random.Range(MinDelay, MaxDelay));
	}

    private void Strike()
    {
        // Integer Range excludes childCount; earlier clones are children too and can be picked.
        var clone = (Transform)Instantiate(transform.GetChild(UnityEngine.Random.Range(0, transform.childCount)));
        clone.SetParent(transform, false);
        clone.gameObject.SetActive(true);
        Invoke("Strike", UnityEngine.Random.Range(MinDelay, MaxDelay));
    }
}
