/*
 * Moves current past each child whose Update reports done. Duration and Elapsed are the sums over
 * the children, Finish finishes only the children not yet reached, and Rewind resets every child
 * and the index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// Runs its actions one after another. Time left over when one finishes carries into the next
	/// within the same update.
	/// </summary>
	public class SequenceAction : DurationAction
	{
		private readonly List<IAction> actions = new List<IAction>();
		private int current;

		public SequenceAction() : base(0f)
		{
		}

		public SequenceAction Add(IAction action)
		{
			actions.Add(action);
			return this;
		}

		public override float Duration
		{
			get
			{
				float sum = 0f;
				foreach (var action in actions)
					sum += action.Duration;
				return sum;
			}
		}

		public override float Elapsed
		{
			get
			{
				float sum = 0f;
				foreach (var action in actions)
					sum += action.Elapsed;
				return sum;
			}
		}

		public override bool Update(float dt)
		{
			dt = EasedDelta(dt);
			// An empty sequence, or one already past its last child, reports done at once.
			while (current < actions.Count)
			{
				var action = actions[current];
				float before = action.Elapsed;
				if (!action.Update(dt))
					return false;
				// The leftover is the step minus what the finished child still needed. For
				// example, with dt 0.5, Duration 1 and 0.8 elapsed before, 0.3 carries into the
				// next child; the leftover is never negative.
				dt = Mathf.Max(dt - Mathf.Max(action.Duration - before, 0f), 0f);
				current++;
			}
			return true;
		}

		public override void Finish()
		{
			for (; current < actions.Count; current++)
				actions[current].Finish();
		}

		public override void Rewind()
		{
			base.Rewind();
			current = 0;
			foreach (var action in actions)
				action.Rewind();
		}
	}
}
