/*
 * Queues IAction objects on a component and advances them each frame with scaled or unscaled time.
 * In sequence only the head advances, and the time it leaves unused passes to the next action; in
 * parallel all advance and finished ones are removed. FinishToNextBreakPoint finishes queued
 * actions up to a break point, and DisposeOnFinish destroys the component once the queue empties.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Rebar.Ui
{
	public class ActionRunner : MonoBehaviour
	{

		public bool RunInParallel = false;
		public bool DisposeOnFinish = false;
		public bool UnscaledTime = false;
		public bool Finishable = true;

		private List<IAction> actions;

		public ActionRunner()
		{
			this.actions = new List<IAction>();
		}

		/// <summary>
		/// With compositeWithLastAction the last queued action and the new one are replaced by one
		/// CompositeAction, unless the last is a break point, which stays separate so
		/// FinishToNextBreakPoint can stop at it.
		/// </summary>
		public virtual void AddAction(IAction action, bool compositeWithLastAction = false)
		{
			if (compositeWithLastAction && actions.Count > 0)
			{
				var composition = actions[actions.Count - 1];
				if (composition as BreakPointAction == null)
				{
					action = new CompositeAction(composition, action);
					actions.RemoveAt(actions.Count - 1);
				}
			}
			actions.Add(action);
		}

		public virtual void AddAction(RunnableAction.DoAction action)
		{
			AddAction(new RunnableAction(action, 0f));
		}

		public virtual void AddWait(float duration)
		{
			AddAction(new RunnableAction(null, duration));
		}

		public void AddBreakPoint()
		{
			// Nothing is added to an empty queue, or when the head is already a break point.
			if (actions.Count > 0 && actions[0] as BreakPointAction == null)
			{
				AddAction(new BreakPointAction());
			}
		}

		public void FinishToNextBreakPoint()
		{
			// Stops after finishing the first break point, or empties the queue if there is none;
			// when Finishable is false nothing happens.
			if (actions.Count > 0 && Finishable)
			{
				while (actions.Count > 0)
				{
					var action = actions[0];
					actions.RemoveAt(0);
					action.Finish();
					if (action as BreakPointAction != null)
						break;
				}
			}
		}

		public List<IAction> GetActions()
		{
			return new List<IAction>(this.actions);
		}

		public virtual bool RemoveAction(IAction action)
		{
			// When called from an action's Update during a parallel pass, this shifts both indices
			// so the loop neither removes twice nor skips an action. Removing index 1 while index
			// 3 updates moves both to 2, and the loop's increment then reaches the next unvisited
			// action.
			var idx = actions.IndexOf(action);
			if (idx >= 0)
			{
				actions.RemoveAt(idx);
				if (indexToRemove == idx)
				{
					indexToRemove = -1;
					currentUpdatingIndex--;
				}
				else if (indexToRemove > idx)
				{
					indexToRemove--;
					currentUpdatingIndex--;
				}
				return true;
			}
			return false;
		}

		public virtual void RemoveAllActions()
		{
			this.actions.Clear();
			currentUpdatingIndex = indexToRemove = -1;
		}

		public int Count
		{
			get { return this.actions.Count; }
		}

		private int currentUpdatingIndex = 0;
		private int indexToRemove;

		public virtual void Update()
		{
			if (this.actions.Count > 0)
			{
				float delta = !UnscaledTime ? Time.deltaTime : Time.unscaledDeltaTime;

				if (RunInParallel)
				{
					currentUpdatingIndex = 0;
					while (currentUpdatingIndex < actions.Count)
					{
						this.indexToRemove = currentUpdatingIndex;

						IAction action = actions[currentUpdatingIndex];
						bool done = action.Update(delta);

						if (done && indexToRemove >= 0)
						{
							actions.RemoveAt(indexToRemove);
							currentUpdatingIndex--;
						}

						currentUpdatingIndex++;
					}
				}
				else
				{
					int remaining = actions.Count;
					while (remaining > 0)
					{
						IAction action = actions[0];
						float duration = action.Duration;
						// With no time left, actions that need time wait for the next frame, while
						// zero-duration ones still run.
						if (delta <= 0 && duration > 0) break;
						var previousElapsed = action.Elapsed;
						var done = action.Update(delta);
						if (!done)
						{
							break;
						}

						// Carries unused time on: a delta of 0.5 and a head of duration 0.3 with
						// 0.1 elapsed leave 0.3 for the next action.
						delta -= Mathf.Max(duration - previousElapsed, 0f);
						this.actions.Remove(action);
						remaining = System.Math.Min(remaining - 1, actions.Count);
					}
				}
			}
			if (DisposeOnFinish && actions.Count == 0)
			{
				Destroyed = true;
				Destroy(this);
			}
		}

		public bool Destroyed { get; set; }

		private class BreakPointAction : IAction
		{

			public BreakPointAction()
			{
			}

			/*
			 * From IAction
			 */

			public float Duration
			{
				get { return 0; }
			}

			public float Elapsed
			{
				get { return 0; }
			}

			public void Finish()
			{
			}

			public bool Update(float dt)
			{
				return true;
			}

			public void Rewind()
			{
			}

		}

	}

}
