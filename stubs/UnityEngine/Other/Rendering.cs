// Stand-in for the Unity engine (UnityEngine.Rendering): LightProbeUsage.
namespace UnityEngine.Rendering
{
	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1,
		UseProxyVolume = 2
	}
}
