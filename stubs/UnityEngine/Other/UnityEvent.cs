// Stand-in for the Unity engine (UnityEngine.Events): UnityEvent and UnityEvent<T0>, holding runtime listeners (kept as delegates, so an
// Instantiate'd copy starts with none, as Unity's runtime listeners are not copied) and the persistent calls a scene or prefab file joins
// (copied by Instantiate with their target and argument mapped into the copy, as Unity's are).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
	/// <summary>A call a scene or prefab file joins to an event: a public method of the target by name, with a fixed argument, or with the
	/// event's own argument when none is given and the method takes one, or with none.</summary>
	public class PersistentCall
	{
		public Object target;
		public string methodName;
		public object argument;

		internal void Invoke(object[] eventArgs)
		{
			if (target == null)
				return;
			object[] args = argument != null ? new[] { argument } : eventArgs;
			var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == args.Length)
				?? target.GetType().GetMethods().First(m => m.Name == methodName && m.GetParameters().Length == 0);
			method.Invoke(target, method.GetParameters().Length == 0 ? null : args);
		}
	}

	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();
		readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

		/// <summary>The host's part (a scene or prefab file's): joins target's public method to the event.</summary>
		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
		}

		public void AddListener(UnityAction call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public void Invoke()
		{
			foreach (PersistentCall call in persistentCalls.ToArray())
				call.Invoke(new object[0]);
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
		readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

		/// <summary>The host's part (a scene or prefab file's): joins target's public method to the event.</summary>
		public void AddPersistentListener(Object target, string methodName, object argument = null)
		{
			persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
		}

		public void AddListener(UnityAction<T0> call)
		{
			listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			listeners.Remove(call);
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		public void Invoke(T0 arg0)
		{
			foreach (PersistentCall call in persistentCalls.ToArray())
				call.Invoke(new object[] { arg0 });
			foreach (UnityAction<T0> call in listeners.ToArray())
				call(arg0);
		}
	}
}
