/*
 * Shorthand that animates a transform from its pose at start to the target's pose.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public static class TransformActionExtensions
	{
		public static TransformAction AnimateTo(this Transform transform, float duration, Transform target)
		{
			return new TransformAction(transform, duration, target);
		}
	}
}
