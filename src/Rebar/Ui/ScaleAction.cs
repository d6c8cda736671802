using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// Scales a transform's localScale; the to-only form starts from the scale the transform has
	/// when the action begins.
	/// </summary>
	public class ScaleAction : BezierAction
	{
		private readonly Transform transform;
		private readonly bool fromCurrent;

		public ScaleAction(Transform transform, float duration, Vector3 to) : this(transform, duration, Rows(Vector3.zero, to))
		{
			fromCurrent = true;
		}

		public ScaleAction(Transform transform, float duration, Vector3 from, Vector3 control, Vector3 to) : this(transform, duration, Rows(from, control, to))
		{
		}

		private ScaleAction(Transform transform, float duration, float[][] controlPoints) : base(duration, controlPoints)
		{
			this.transform = transform;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (fromCurrent)
				SetStart(transform.localScale);
		}

		protected override void Update(float[] values)
		{
			transform.localScale = new Vector3(values[0], values[1], values[2]);
		}
	}
}
