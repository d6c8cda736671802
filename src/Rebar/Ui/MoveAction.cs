using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// Moves a transform's local (default) or world position along a line or a three-point curve.
	/// </summary>
	public class MoveAction : BezierAction
	{
		private readonly Transform transform;
		private readonly bool local;
		private readonly bool fromCurrent;

		/// <summary>
		/// Starts from the position at construction, or, with fromCurrentPosition, from the position
		/// when the move begins.
		/// </summary>
		public MoveAction(Transform transform, float duration, Vector3 to, bool local = true, bool fromCurrentPosition = false)
			: this(transform, duration, local, local ? transform.localPosition : transform.position, to)
		{
			fromCurrent = fromCurrentPosition;
		}

		public MoveAction(Transform transform, float duration, Vector3 from, Vector3 to, bool local = true)
			: this(transform, duration, local, from, to)
		{
		}

		public MoveAction(Transform transform, float duration, Vector3 from, Vector3 control, Vector3 to, bool local = true)
			: this(transform, duration, local, from, control, to)
		{
		}

		private MoveAction(Transform transform, float duration, bool local, params Vector3[] points) : base(duration, Rows(points))
		{
			this.transform = transform;
			this.local = local;
		}

		protected override void PrepareForFirstUpdate()
		{
			if (fromCurrent)
				SetStart(local ? transform.localPosition : transform.position);
		}

		protected override void Update(float[] values)
		{
			var position = new Vector3(values[0], values[1], values[2]);
			if (local)
				transform.localPosition = position;
			else
				transform.position = position;
		}
	}
}
