// Stand-in for the Unity engine (UnityEngine): Renderer, SpriteRenderer, TrailRenderer, SkinnedMeshRenderer, MeshRenderer, MeshFilter.
// Nothing is drawn: renderers keep their settings; bounds sit on the transform (an empty box, as no mesh is built) and isVisible
// says whether an enabled camera sees that point.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[System.NonSerialized] Material instanceMaterial;

		public bool enabled { get; set; } = true;
		public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
		public Material sharedMaterial { get; set; }

		/// <summary>This renderer's own copy of its material, made on first use as Unity does.</summary>
		public Material material
		{
			get
			{
				if (instanceMaterial == null || sharedMaterial != instanceMaterial)
				{
					instanceMaterial = sharedMaterial != null ? Instantiate(sharedMaterial) : new Material();
					instanceMaterial.name = (sharedMaterial != null ? sharedMaterial.name : "Default-Material") + " (Instance)";
					sharedMaterial = instanceMaterial;
				}
				return instanceMaterial;
			}
		}

		public Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}

		[System.NonSerialized] MaterialPropertyBlock propertyBlock;

		public void SetPropertyBlock(MaterialPropertyBlock properties)
		{
			propertyBlock = properties;
		}

		public bool isVisible
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy)
					return false;
				Vector3 center = bounds.center;
				return FindObjectsOfType<Camera>().Any(c => {
					if (!c.enabled)
						return false;
					Vector3 v = c.WorldToViewportPoint(center);
					return v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f && v.z >= c.nearClipPlane && v.z <= c.farClipPlane;
				});
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public bool autodestruct { get; set; }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		readonly Dictionary<int, float> blendShapeWeights = new Dictionary<int, float>();

		public float GetBlendShapeWeight(int index)
		{
			float weight;
			return blendShapeWeights.TryGetValue(index, out weight) ? weight : 0f;
		}

		public void SetBlendShapeWeight(int index, float value)
		{
			blendShapeWeights[index] = value;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}
}
