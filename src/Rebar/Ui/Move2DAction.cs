using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// Moves a RectTransform's anchoredPosition; without a from value it starts where the
	/// transform is when the move begins.
	/// </summary>
	public class Move2DAction : BezierAction
	{
		private readonly RectTransform transform;
		private readonly bool fromCurrent;

		public Move2DAction(RectTransform transform, float duration, Vector2 to) : this(transform, duration, Vector2.zero, to)
		{
			fromCurrent = true;
		}

		public Move2DAction(RectTransform transform, float duration, Vector2 from, Vector2 to) : base(duration, Rows(from, to))
		{
			this.transform = transform;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (fromCurrent)
				SetStart(transform.anchoredPosition);
		}

		protected override void Update(float[] values)
		{
			transform.anchoredPosition = new Vector2(values[0], values[1]);
		}
	}
}
