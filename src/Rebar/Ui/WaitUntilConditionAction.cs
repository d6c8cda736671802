/*
 * Action whose Update just reports the condition's current result; it keeps no timing or state, so
 * Finish and Rewind have nothing to do.
 */
using System;

namespace Rebar.Ui
{
	public class WaitUntilConditionAction : IAction
	{
		private Func<bool> Condition;
		public WaitUntilConditionAction(Func<bool> condition)
		{
			this.Condition = condition;
		}

		public float Duration
		{
			get { return 0; }
		}

		public float Elapsed
		{
			get { return 0f; }
		}

		public virtual void Finish()
		{

		}

		public virtual bool Update (float dt)
		{
			return this.Condition();
		}

		public virtual void Rewind ()
		{

		}
	}
}
