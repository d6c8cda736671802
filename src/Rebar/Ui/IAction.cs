namespace Rebar.Ui
{
	/// <summary>
	/// A step of an animation driven by an ActionRunner, a composite action or a coroutine.
	/// </summary>
	public interface IAction
	{
		float Duration { get; }

		float Elapsed { get; }

		/// <summary>
		/// Advances the action by dt seconds and returns true once it has finished.
		/// </summary>
		bool Update(float dt);

		/// <summary>
		/// Jumps to the end state at once.
		/// </summary>
		void Finish();

		/// <summary>
		/// Goes back to the start, so the action can run again.
		/// </summary>
		void Rewind();
	}
}
