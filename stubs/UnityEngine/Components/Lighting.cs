// Stand-in for the Unity engine (UnityEngine): Light and Terrain. Nothing is lit or drawn; they keep their settings.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Texture cookie { get; set; }
	}

	public class Terrain : Behaviour
	{
		public float heightmapPixelError { get; set; } = 5f;
		public float basemapDistance { get; set; } = 1000f;
	}
}
