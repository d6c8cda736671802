using UnityEngine;

/// <summary>
/// Sits on each pooled AudioSource and records the sound category it is playing for (SoundManager
/// sets it and routes the source to that category's mixer group).
/// </summary>
public class AudioController : MonoBehaviour
{
	public SoundCategory Category;
}
