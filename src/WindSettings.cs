using UnityEngine;

/// <summary>
/// The wind that sways the lake's grass and trees, handed to their shaders as the global "_Wind".
/// </summary>
public class WindSettings : MonoBehaviour
{
	public Vector4 Strength;

	void OnEnable()
	{
		ResetStrength();
	}

	public void ResetStrength()
	{
		Shader.SetGlobalVector("_Wind", Strength);
	}
}
