// Stand-in for the Unity engine (UnityEngine): the art assets Texture, Texture2D, Sprite, Material, Mesh, Font, with Shader globals and MaterialPropertyBlock. They hold their data;
// no pixels are decoded or uploaded. Each has a public parameterless constructor for the engine's blank placeholders.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;

		/// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
		public Vector2 pivot { get; private set; }

		/// <summary>The sprite's box in its own units: centered on the pivot's offset, rect size divided by pixelsPerUnit.</summary>
		public Bounds bounds
		{
			get
			{
				Vector2 size = rect.size / pixelsPerUnit;
				Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite {
				texture = texture,
				rect = rect,
				pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				name = texture != null ? texture.name : ""
			};
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}
	}

	/// <summary>Global shader values; kept, not drawn.</summary>
	public static class Shader
	{
		static readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

		public static void SetGlobalVector(string name, Vector4 value)
		{
			vectors[name] = value;
		}
	}

	/// <summary>Per-renderer material values; kept, not drawn.</summary>
	public class MaterialPropertyBlock
	{
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}

		public void Clear()
		{
			textures.Clear();
		}
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
	}

	public class Font : Object
	{
		/// <summary>Glyphs are not rasterised here, so there is nothing to request.</summary>
		public void RequestCharactersInTexture(string characters, int size)
		{
		}
	}
}
