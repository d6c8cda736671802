/*
 * Animates a Transform's world position, local scale and rotation along curves held by
 * BezierAction. Every constructor builds ten rows of control points in a fixed order: position x,
 * y, z, then scale x, y, z, then rotation x, y, z, w, with two, three or four points per row
 * depending on the overload. Update receives one value per row, writes them back in that same
 * order and renormalizes the rotation. Overloads that start from the moving transform itself can
 * refresh the first point when the animation begins.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class TransformAction : BezierAction
	{		
		private Transform transform;
		/// <summary>
		/// When true, PrepareForFirstUpdate replaces each row's first point with the transform's
		/// current value, so any delay between construction and start does not snap the object back
		/// to where it was.
		/// </summary>
		private bool updateInitialValuesOnFirstUpdate;
		public TransformAction(Transform transformToChange, float duration, float[][] controlPoints, bool updateFirstPoint) : base(duration, controlPoints)
		{
			this.transform = transformToChange;
			this.updateInitialValuesOnFirstUpdate = updateFirstPoint;
		}
		/// <summary>
		/// The starting points are read here, but this overload always re-reads them on the first
		/// update.
		/// </summary>
		public TransformAction(Transform transformToChange, float duration, Vector3 position, Vector3 scale, Quaternion rotation) : base(duration, new float[][]{
				new float[]{transformToChange.position.x, position.x},
				new float[]{transformToChange.position.y, position.y},
				new float[]{transformToChange.position.z, position.z},
				new float[]{transformToChange.localScale.x, scale.x},
				new float[]{transformToChange.localScale.y, scale.y},
				new float[]{transformToChange.localScale.z, scale.z},
				new float[]{transformToChange.rotation.x, rotation.x},
				new float[]{transformToChange.rotation.y, rotation.y},
				new float[]{transformToChange.rotation.z, rotation.z},
				new float[]{transformToChange.rotation.w, rotation.w}
			})
		{
			this.transform = transformToChange;
			this.updateInitialValuesOnFirstUpdate = true;
		}
		/// <summary>
		/// Targets another Transform's current pose; its values are copied now, so later moves of
		/// the target are not followed.
		/// </summary>
		public TransformAction(Transform transformToChange, float duration, Transform to) : base(duration, new float[][]{
				new float[]{transformToChange.position.x, to.position.x},
				new float[]{transformToChange.position.y, to.position.y},
				new float[]{transformToChange.position.z, to.position.z},
				new float[]{transformToChange.localScale.x, to.localScale.x},
				new float[]{transformToChange.localScale.y, to.localScale.y},
				new float[]{transformToChange.localScale.z, to.localScale.z},
				new float[]{transformToChange.rotation.x, to.rotation.x},
				new float[]{transformToChange.rotation.y, to.rotation.y},
				new float[]{transformToChange.rotation.z, to.rotation.z},
				new float[]{transformToChange.rotation.w, to.rotation.w}
			})
		{
			this.transform = transformToChange;
			this.updateInitialValuesOnFirstUpdate = true;
		}

		/// <summary>
		/// Moves from t1 to t2 wherever transformToChange is now; the first point is not refreshed.
		/// </summary>
		public TransformAction(Transform transformToChange, float duration, Transform t1, Transform t2) : base(duration, new float[][]{
				new float[]{t1.position.x, t2.position.x},
				new float[]{t1.position.y, t2.position.y},
				new float[]{t1.position.z, t2.position.z},
				new float[]{t1.localScale.x, t2.localScale.x},
				new float[]{t1.localScale.y, t2.localScale.y},
				new float[]{t1.localScale.z, t2.localScale.z},
				new float[]{t1.rotation.x, t2.rotation.x},
				new float[]{t1.rotation.y, t2.rotation.y},
				new float[]{t1.rotation.z, t2.rotation.z},
				new float[]{t1.rotation.w, t2.rotation.w}
			})
		{
			this.transform = transformToChange;
		}

		/// <summary>
		/// c1 sits between t1 and t2 as a middle control point in all ten rows.
		/// </summary>
		public TransformAction(Transform transformToChange, float duration, Transform t1, Transform c1, Transform t2) : base(duration, new float[][]{
				new float[]{t1.position.x, c1.position.x, t2.position.x},
				new float[]{t1.position.y, c1.position.y, t2.position.y},
				new float[]{t1.position.z, c1.position.z, t2.position.z},
				new float[]{t1.localScale.x, c1.localScale.x, t2.localScale.x},
				new float[]{t1.localScale.y, c1.localScale.y, t2.localScale.y},
				new float[]{t1.localScale.z, c1.localScale.z, t2.localScale.z},
				new float[]{t1.rotation.x, c1.rotation.x, t2.rotation.x},
				new float[]{t1.rotation.y, c1.rotation.y, t2.rotation.y},
				new float[]{t1.rotation.z, c1.rotation.z, t2.rotation.z},
				new float[]{t1.rotation.w, c1.rotation.w, t2.rotation.w}
			})
		{
			this.transform = transformToChange;
		}

		public TransformAction(Transform transformToChange, float duration, Transform t1, Transform c1, Transform c2, Transform t2) : base(duration, new float[][]{
				new float[]{t1.position.x, c1.position.x, c2.position.x, t2.position.x},
				new float[]{t1.position.y, c1.position.y, c2.position.y, t2.position.y},
				new float[]{t1.position.z, c1.position.z, c2.position.z, t2.position.z},
				new float[]{t1.localScale.x, c1.localScale.x, c2.localScale.x, t2.localScale.x},
				new float[]{t1.localScale.y, c1.localScale.y, c2.localScale.y, t2.localScale.y},
				new float[]{t1.localScale.z, c1.localScale.z, c2.localScale.z, t2.localScale.z},
				new float[]{t1.rotation.x, c1.rotation.x, c2.rotation.x, t2.rotation.x},
				new float[]{t1.rotation.y, c1.rotation.y, c2.rotation.y, t2.rotation.y},
				new float[]{t1.rotation.z, c1.rotation.z, c2.rotation.z, t2.rotation.z},
				new float[]{t1.rotation.w, c1.rotation.w, c2.rotation.w, t2.rotation.w}
			})
		{
			this.transform = transformToChange;
		}

		/// <summary>
		/// Only the first point of each row is touched; middle and end points keep their
		/// constructor values.
		/// </summary>
		protected override void PrepareForFirstUpdate ()
		{
			if (updateInitialValuesOnFirstUpdate) {
				ControlPoints [0] [0] = transform.position.x;
				ControlPoints [1] [0] = transform.position.y;
				ControlPoints [2] [0] = transform.position.z;
				ControlPoints [3] [0] = transform.localScale.x;
				ControlPoints [4] [0] = transform.localScale.y;
				ControlPoints [5] [0] = transform.localScale.z;
				ControlPoints [6] [0] = transform.rotation.x;
				ControlPoints [7] [0] = transform.rotation.y;
				ControlPoints [8] [0] = transform.rotation.z;
				ControlPoints [9] [0] = transform.rotation.w;
			}
		}
		
		protected override void Update(float[] values)
		{
			transform.position = new Vector3(values[0], values[1], values[2]);
			// Scale goes to localScale while position and rotation are world values, matching how
			// the constructors read them.
			transform.localScale = new Vector3(values[3], values[4], values[5]);
			var quatX = values[6];
			var quatY = values[7];
			var quatZ = values[8];
			var quatW = values[9];
			// Mixing quaternion components one by one does not keep unit length, so they are
			// scaled back to length one. For example, values (0, 0.5, 0, 0.5) have length 0.7071
			// and become (0, 0.7071, 0, 0.7071), a 90 degree turn about y.
			var mag = 1f / Mathf.Sqrt(quatX * quatX + quatY * quatY + quatZ * quatZ + quatW * quatW);
			transform.rotation = new Quaternion(quatX * mag, quatY * mag, quatZ * mag, quatW * mag);
		}
	}
}
