namespace Rebar.Ui
{
	/// <summary>
	/// Waits for its duration, then calls its delegate once; a null delegate makes a plain wait.
	/// </summary>
	public class RunnableAction : AbstractRunnableAction
	{
		public delegate void DoAction();

		private readonly DoAction action;

		public RunnableAction(DoAction action, float duration = 0) : base(duration)
		{
			this.action = action;
		}

		protected override void Run()
		{
			if (action != null)
				action();
		}
	}
}
