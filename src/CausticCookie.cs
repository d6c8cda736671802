/*
 * Animates a light's cookie by moving to the next texture every delay seconds and wrapping around
 * the array.
 */
using UnityEngine;

public class CausticCookie : MonoBehaviour {
	public float delay = 0.05f;
	public Texture2D[] textures;
	
	private int textureCounter = 0;
	private Light target;

	// Use this for initialization
	void Start () {
		target = GetComponent<Light>();
		InvokeRepeating("CycleTextures", delay, delay);
	}
	
	void CycleTextures() {
		// The index is incremented before the modulo, so with 4 textures it runs 1, 2, 3, 0, and
		// index 0 is not the first texture shown.
		textureCounter = ++textureCounter % textures.Length;
		target.cookie = textures[textureCounter];
	}
}
