/*
 * Each frame, destroys its game object once the particle system cached in Start stops being alive;
 * without one, nothing happens.
 */
using UnityEngine;

public class AutoDestroyParticle : MonoBehaviour {

	private ParticleSystem ps;

	public void Start () {
		this.ps = this.GetComponent<ParticleSystem>();

	}
	
	// Update is called once per frame
	public void Update () {
		if (this.ps != null)
        {
            if (!this.ps.IsAlive())
            {
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }
	}
}
