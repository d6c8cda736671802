// Stand-in for the rippleSharp water-ripple component (global rippleSharp): it moves to the splash; there is no water mesh to deform headless.
using UnityEngine;

public class rippleSharp : MonoBehaviour {
	/// <summary>Moves the ripple to the splash point, keeping the water's height; the splash's strength only shapes the ripple's rendering.</summary>
	public void MoveAndSplash(Vector3 position, int strength) {
		transform.position = new Vector3(position.x, transform.position.y, position.z);
	}
}
