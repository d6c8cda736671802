using System.Collections;
using UnityEngine;

namespace Rebar.Ui
{
	public static class IActionExtensions
	{
		public static SequenceAction ThenRun(this IAction action, RunnableAction.DoAction run)
		{
			return new SequenceAction().Add(action).Add(new RunnableAction(run));
		}

		/// <summary>
		/// The action starts at once (an update of 0) and then advances by the frame's delta time
		/// every frame until it finishes.
		/// </summary>
		public static IEnumerator AsCoroutine(this IAction action, bool unscaledTime = false)
		{
			float dt = 0f;
			while (!action.Update(dt))
			{
				yield return null;
				dt = unscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			}
		}
	}
}
