// Stand-in for Unity's Standard Assets (UnityStandardAssets.Water, UnityStandardAssets.ImageEffects): the water and camera image-effect
// components. Nothing is rendered; they keep their settings.
namespace UnityStandardAssets.Water
{
	public class Water : UnityEngine.MonoBehaviour
	{
		public int textureSize = 256;
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class DepthOfField : UnityEngine.MonoBehaviour
	{
		public UnityEngine.Transform focalTransform;
	}

	public class BlurOptimized : UnityEngine.MonoBehaviour
	{
	}

	public class Twirl : UnityEngine.MonoBehaviour
	{
	}

	public class Vortex : UnityEngine.MonoBehaviour
	{
	}

	public class VignetteAndChromaticAberration : UnityEngine.MonoBehaviour
	{
	}
}
