/*
 * Applies Aspect to the attached camera at start and again whenever it is validated.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraAspectSetter : MonoBehaviour
{
	public float Aspect = 1;
	
	private void Start()
	{
		GetComponent<Camera>().aspect = Aspect;
	}
	
	private void OnValidate()
	{
		GetComponent<Camera>().aspect = Aspect;
	}
}
