using UnityEngine;
using UnityEngine.UI;

namespace Rebar.Ui
{
	/// <summary>
	/// Fades the alpha of a CanvasGroup, a Graphic (Image, RawImage, Text) or a SpriteRenderer.
	/// Without a from value the fade starts at the alpha the target has when the fade begins.
	/// </summary>
	public class FadeAction : BezierAction
	{
		private readonly Component target;
		private readonly bool fromCurrent;

		public FadeAction(Component target, float duration, float to) : this(target, duration, 0f, to)
		{
			fromCurrent = true;
		}

		public FadeAction(Component target, float duration, float from, float to) : base(duration, new[] { new[] { from, to } })
		{
			this.target = target;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (fromCurrent)
				ControlPoints[0][0] = Alpha;
		}

		protected override void Update(float[] values)
		{
			Alpha = values[0];
		}

		private static Color WithAlpha(Color color, float alpha)
		{
			color.a = alpha;
			return color;
		}

		// The target is told apart by its type, not by Unity's null check: a UI graphic keeps its
		// colour after its object is destroyed, so a fade still running then does no harm.
		private float Alpha
		{
			get
			{
				if (target is CanvasGroup group)
					return group.alpha;
				return target is Graphic graphic ? graphic.color.a : ((SpriteRenderer)target).color.a;
			}
			set
			{
				if (target is CanvasGroup group)
				{
					group.alpha = value;
					return;
				}
				if (target is Graphic graphic)
				{
					graphic.color = WithAlpha(graphic.color, value);
					return;
				}
				var sprite = (SpriteRenderer)target;
				sprite.color = WithAlpha(sprite.color, value);
			}
		}
	}
}
