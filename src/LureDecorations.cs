using UnityEngine;

/// <summary>
/// The effect prefabs a lure instantiates: its wake on the water and its glow. (Unlike
/// FishDecorations, it has no behaviour of its own.)
/// </summary>
public class LureDecorations : MonoBehaviour
{
	public GameObject WakeParticle;
	public Animator LureGlow;
}
