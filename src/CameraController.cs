/*
 * Gives camera behaviours access to Camera.main and empty enable and disable hooks that subclasses
 * override.
 */
using UnityEngine;

public class CameraController : MonoBehaviour {

	public Camera Camera {
		get { return Camera.main; }
	}
	
	public virtual void OnEnable() {
		
	}
	
	public virtual void OnDisable() {

	}
}
