namespace Rebar.Sauron
{
	/// <summary>
	/// Ties the session requests to the app's life cycle: a pause or shutdown sends a last request,
	/// a resume starts them again. Subclasses hook the platform's events in InitInternal.
	/// </summary>
	public abstract class LifecycleHandler
	{
		private SauronTimer timer;

		public void Init(SauronTimer timer)
		{
			this.timer = timer;
			InitInternal();
		}

		protected abstract void InitInternal();

		public abstract AppInstance GetCurrentAppInstance();

		protected void AppPaused()
		{
			timer.Stop();
		}

		protected void AppResumed()
		{
			timer.Start();
		}

		protected void AppDestroyed()
		{
			timer.Stop();
		}
	}
}
