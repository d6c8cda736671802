/*
 * Runs several IAction objects in parallel under one DurationAction: each update gives the same
 * step to every child that has not finished yet, and the composite reports done once all of them
 * have. Duration and Elapsed are the largest among the children.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// Runs its actions side by side and finishes when all of them have.
	/// </summary>
	public class CompositeAction : DurationAction
	{
		private readonly List<IAction> actions = new List<IAction>();
		/// <summary>
		/// Matches actions index for index; a true entry means that child is no longer updated or
		/// finished.
		/// </summary>
		private readonly List<bool> finished = new List<bool>();

		public CompositeAction() : base(0f)
		{
		}

		public CompositeAction(IAction a, IAction b) : this()
		{
			Add(a).Add(b);
		}

		public CompositeAction Add(IAction action)
		{
			actions.Add(action);
			finished.Add(false);
			return this;
		}

		public override float Duration
		{
			get
			{
				float max = 0f;
				foreach (var action in actions)
					max = Mathf.Max(max, action.Duration);
				return max;
			}
		}

		public override float Elapsed
		{
			get
			{
				float max = 0f;
				foreach (var action in actions)
					max = Mathf.Max(max, action.Elapsed);
				return max;
			}
		}

		public override bool Update(float dt)
		{
			// The step is adjusted once by EasedDelta, and that same value goes to every child.
			dt = EasedDelta(dt);
			bool all = true;
			for (int i = 0; i < actions.Count; i++)
			{
				if (!finished[i])
					finished[i] = actions[i].Update(dt);
				// With no children, all stays true and the first update already reports done.
				all &= finished[i];
			}
			return all;
		}

		public override void Finish()
		{
			for (int i = 0; i < actions.Count; i++)
			{
				if (!finished[i])
					actions[i].Finish();
				finished[i] = true;
			}
		}

		public override void Rewind()
		{
			base.Rewind();
			for (int i = 0; i < actions.Count; i++)
			{
				actions[i].Rewind();
				finished[i] = false;
			}
		}
	}
}
