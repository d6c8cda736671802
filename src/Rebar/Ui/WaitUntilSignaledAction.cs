/*
 * Action that waits for an outside signal: calling Finish or setting Signaled raises a flag that
 * the next Update reports once and then clears.
 */
using UnityEngine;

namespace Rebar.Ui
{
	public class WaitUntilSignaledAction : IAction
	{
		public delegate void OnSkipSignal ();

		private Animator myAnimator;
		private OnSkipSignal signal;
		private string triggerName;
		public bool Signaled;
		public WaitUntilSignaledAction (Animator animator = null, OnSkipSignal skipSignal = null, string skipTrigger = "Skip")
		{
			myAnimator = animator;
			signal = skipSignal;
			triggerName = skipTrigger;
		}

		public float Duration {
			get { return 0; }
		}

		public float Elapsed {
			get { return 0f; }
		}

		/// <summary>
		/// Also fires the animator trigger, named Skip by default, and the optional callback.
		/// </summary>
		public virtual void Finish ()
		{
			if (myAnimator != null) {
				myAnimator.SetTrigger (triggerName);
			}
			Signaled = true;
			if (signal != null) {
				signal ();
			}
		}

		public virtual bool Update (float dt)
		{
			// Clearing the flag on read lets one signal satisfy a single Update.
			var v = Signaled;
			Signaled = false;
			return v;
		}

		public virtual void Rewind ()
		{
			Signaled = false;
		}
	}
}
