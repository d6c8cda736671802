/*
 * A timed action that calls the subclass's Run when its base duration completes in Update, or
 * straight away from Finish. The done flag keeps Update from calling Run again until Rewind clears
 * it.
 */
namespace Rebar.Ui
{

	public abstract class AbstractRunnableAction : DurationAction
	{

		protected abstract void Run();

		private bool done;

		public AbstractRunnableAction(float duration = 0) : base(duration)
		{
		}

		/*
		 * From IAction
		 */

		public override void Finish()
		{
			base.Finish();

			Run();
		}

		public override bool Update(float dt)
		{
			if (base.Update(dt))
			{
				if (!done)
				{
					done = true;
					Run();
				}

				return true;
			}
			return false;
		}

		public override void Rewind()
		{
			base.Rewind();

			done = false;
		}

	}

}
