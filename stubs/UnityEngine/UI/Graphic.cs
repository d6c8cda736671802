// Stand-in for the Unity engine (UnityEngine.UI): Graphic, MaskableGraphic, Text, Image, RawImage, VertexHelper,
// IMeshModifier. Nothing is drawn: graphics keep their state; a mesh is built only if OnPopulateMesh is called.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface IMeshModifier
	{
		[System.Obsolete("use ModifyMesh(VertexHelper verts) instead")]
		void ModifyMesh(Mesh mesh);

		void ModifyMesh(VertexHelper verts);
	}

	public class VertexHelper
	{
		readonly List<UIVertex> vertices = new List<UIVertex>();
		readonly List<int> indices = new List<int>();

		public int currentVertCount
		{
			get { return vertices.Count; }
		}

		public void Clear()
		{
			vertices.Clear();
			indices.Clear();
		}

		public void AddVert(Vector3 position, Color color, Vector2 uv0)
		{
			vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			indices.Add(idx0);
			indices.Add(idx1);
			indices.Add(idx2);
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = vertices[i];
		}

		public void SetUIVertex(UIVertex vertex, int i)
		{
			vertices[i] = vertex;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public abstract class Graphic : UIBehaviour
	{
		/// <summary>
		/// A plain property here, so setting it marks nothing dirty, whereas Unity's setter calls
		/// SetVerticesDirty on a change.
		/// </summary>
		public virtual Color color { get; set; } = Color.white;

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public CanvasRenderer canvasRenderer
		{
			get { return GetComponent<CanvasRenderer>(); }
		}

		/// <summary>
		/// Empty here, as is SetVerticesDirty, so the Text setters that call them schedule no
		/// layout or mesh rebuild, as Unity's would through the canvas update registry.
		/// </summary>
		public virtual void SetLayoutDirty()
		{
		}

		public virtual void SetVerticesDirty()
		{
		}

		/// <summary>Sets the rendered alpha at once (no tween runs).</summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
		{
			CanvasRenderer r = canvasRenderer;
			if (r != null)
				r.SetAlpha(alpha);
		}

		public Rect GetPixelAdjustedRect()
		{
			// Returns the rect unrounded, whereas Unity snaps it to whole pixels when the canvas
			// is pixel perfect.
			return rectTransform != null ? rectTransform.rect : new Rect();
		}

		/// <summary>One quad covering the rect, as Unity's base Graphic builds.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = GetPixelAdjustedRect();
			vh.Clear();
			vh.AddVert(new Vector3(r.x, r.y, 0f), color, new Vector2(0f, 0f));
			vh.AddVert(new Vector3(r.x, r.yMax, 0f), color, new Vector2(0f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.yMax, 0f), color, new Vector2(1f, 1f));
			vh.AddVert(new Vector3(r.xMax, r.y, 0f), color, new Vector2(1f, 0f));
			vh.AddTriangle(0, 1, 2);
			vh.AddTriangle(2, 3, 0);
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";
		int m_FontSize = 14;
		Font m_Font;
		[System.NonSerialized] TextGenerator generator;

		public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					if (string.IsNullOrEmpty(m_Text))
						return;
					m_Text = "";
					SetVerticesDirty();
				}
				else if (m_Text != value)
				{
					m_Text = value;
					SetVerticesDirty();
					SetLayoutDirty();
				}
			}
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set
			{
				if (m_FontSize == value)
					return;
				m_FontSize = value;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		public Font font
		{
			get { return m_Font; }
			set
			{
				if (m_Font == value)
					return;
				m_Font = value;
				SetVerticesDirty();
				SetLayoutDirty();
			}
		}

		/// <summary>The generator for the current text (its lines only: no glyphs are laid out).</summary>
		public TextGenerator cachedTextGenerator
		{
			get
			{
				if (generator == null)
					generator = new TextGenerator();
				generator.Populate(m_Text, m_FontSize);
				return generator;
			}
		}
	}

	public class Image : MaskableGraphic
	{
		[System.NonSerialized] Sprite m_OverrideSprite;
		float m_FillAmount = 1f;

		public Sprite sprite { get; set; }

		/// <summary>The sprite shown: the override if set, else sprite.</summary>
		public Sprite overrideSprite
		{
			get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
			set { m_OverrideSprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			// Only clamps here, whereas Unity's setter also marks the vertices dirty when the
			// value changes.
			set { m_FillAmount = Mathf.Clamp01(value); }
		}

		// The sprite's size in canvas units (a canvas has 100 reference pixels per unit).
		public float preferredWidth
		{
			get { return overrideSprite == null ? 0f : overrideSprite.rect.width * 100f / overrideSprite.pixelsPerUnit; }
		}

		public float preferredHeight
		{
			get { return overrideSprite == null ? 0f : overrideSprite.rect.height * 100f / overrideSprite.pixelsPerUnit; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
	}
}
