using UnityEngine;

namespace Rebar.Ui
{
	/// <summary>
	/// An action that runs for a fixed time. Subclasses set their state in Apply from the eased
	/// progress; composites override Duration, Elapsed and Update.
	/// </summary>
	public abstract class DurationAction : IAction
	{
		private readonly float duration;
		// For composites this is their own clock, used only to ease the time given to their parts.
		private float elapsed;
		private bool prepared;
		private int easing;

		public DurationAction(float duration)
		{
			this.duration = duration;
		}

		public virtual float Duration
		{
			get { return duration; }
		}

		public virtual float Elapsed
		{
			get { return elapsed; }
		}

		public virtual bool Update(float dt)
		{
			Prepare();
			elapsed = Mathf.Min(elapsed + dt, duration);
			Apply(Ease(duration > 0f ? elapsed / duration : 1f));
			return elapsed >= duration;
		}

		public virtual void Finish()
		{
			Prepare();
			elapsed = duration;
			Apply(1f);
		}

		public virtual void Rewind()
		{
			elapsed = 0f;
			prepared = false;
		}

		/// <summary>
		/// Runs just before the first update (or a Finish without one), e.g. to read start values.
		/// </summary>
		protected virtual void PrepareForFirstUpdate()
		{
		}

		protected virtual void Apply(float progress)
		{
		}

		private void Prepare()
		{
			if (!prepared)
			{
				prepared = true;
				PrepareForFirstUpdate();
			}
		}

		public DurationAction EaseIn()
		{
			easing = 1;
			return this;
		}

		public DurationAction EaseOut()
		{
			easing = 2;
			return this;
		}

		protected float Ease(float t)
		{
			return easing == 1 ? t * t : easing == 2 ? t * (2f - t) : t;
		}

		/// <summary>
		/// The time a composite passes to its parts for dt of its own: unchanged without easing,
		/// else how far the eased clock moves (past Duration it runs on unchanged).
		/// </summary>
		protected float EasedDelta(float dt)
		{
			if (easing == 0)
				return dt;
			float before = elapsed;
			elapsed += dt;
			return EasedClock(elapsed) - EasedClock(before);
		}

		private float EasedClock(float clock)
		{
			float d = Duration;
			return d > 0f && clock < d ? Ease(clock / d) * d : clock;
		}

		public static SequenceAction operator +(DurationAction a, IAction b)
		{
			// Appending to an existing sequence keeps the sequence that callers already hold.
			var sequence = a as SequenceAction;
			return (sequence ?? new SequenceAction().Add(a)).Add(b);
		}

		public static SequenceAction operator +(DurationAction a, RunnableAction.DoAction b)
		{
			return a + new RunnableAction(b);
		}

		public static SequenceAction operator +(DurationAction a, float wait)
		{
			return a + new RunnableAction(null, wait);
		}

		public static SequenceAction operator +(float delay, DurationAction a)
		{
			return new RunnableAction(null, delay) + a;
		}

		public static CompositeAction operator &(DurationAction a, IAction b)
		{
			var composite = a as CompositeAction;
			return (composite ?? new CompositeAction().Add(a)).Add(b);
		}
	}
}
