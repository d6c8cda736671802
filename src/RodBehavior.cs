using UnityEngine;

/// <summary>
/// A rod prefab. The line runs from its tip, the nub.
/// </summary>
public class RodBehavior : MonoBehaviour
{
	public Transform Nub;
}
