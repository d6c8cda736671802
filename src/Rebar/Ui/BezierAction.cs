using System;
using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// Moves a set of values along Bézier curves: each row of ControlPoints is one value's curve,
	/// from its first point to its last, with the points between pulling it (2 points are a
	/// straight line).
	/// </summary>
	public abstract class BezierAction : DurationAction
	{
		protected float[][] ControlPoints;

		public BezierAction(float duration, float[][] controlPoints) : base(duration)
		{
			ControlPoints = controlPoints;
		}

		protected abstract void Update(float[] values);

		protected override void Apply(float progress)
		{
			var values = new float[ControlPoints.Length];
			for (int row = 0; row < values.Length; row++)
			{
				// De Casteljau: repeated interpolation between neighbouring points.
				var points = (float[])ControlPoints[row].Clone();
				for (int n = points.Length - 1; n > 0; n--)
					for (int i = 0; i < n; i++)
						points[i] += (points[i + 1] - points[i]) * progress;
				values[row] = points[0];
			}
			Update(values);
		}

		/// <summary>
		/// Rows x, y and z of the given points.
		/// </summary>
		protected static float[][] Rows(params Vector3[] points)
		{
			return new[] { Array.ConvertAll(points, p => p.x), Array.ConvertAll(points, p => p.y), Array.ConvertAll(points, p => p.z) };
		}

		/// <summary>
		/// Replaces the first point of rows x, y and z.
		/// </summary>
		protected void SetStart(Vector3 start)
		{
			ControlPoints[0][0] = start.x;
			ControlPoints[1][0] = start.y;
			ControlPoints[2][0] = start.z;
		}
	}
}
