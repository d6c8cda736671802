// Stand-in for the Unity engine (UnityEngine.MonoBehaviour and the yield instructions): coroutines and Invoke on the stand-in's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		[NonSerialized] internal readonly List<StandInEngine.PendingInvoke> invokes = new List<StandInEngine.PendingInvoke>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (owner == null || !owner.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			StandInEngine.AdvanceCoroutine(c);
			return c;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
				routine.Stop();
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in coroutines.ToArray())
				if (c.root == routine)
					c.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray())
				c.Stop();
		}

		public void Invoke(string methodName, float time)
		{
			invokes.Add(new StandInEngine.PendingInvoke(methodName, Time.time + time, -1f));
		}

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invokes.Add(new StandInEngine.PendingInvoke(methodName, Time.time + time, repeatRate));
		}

		public void CancelInvoke()
		{
			invokes.Clear();
		}

		public void CancelInvoke(string methodName)
		{
			invokes.RemoveAll(i => i.methodName == methodName);
		}

		public bool IsInvoking()
		{
			return invokes.Count > 0;
		}

		public bool IsInvoking(string methodName)
		{
			return invokes.Exists(i => i.methodName == methodName);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingOn;
		internal float resumeAt;
		internal int resumeFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			root = routine;
			stack.Push(routine);
		}

		internal void Stop()
		{
			done = true;
			owner.coroutines.Remove(this);
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;

		public WaitForSecondsRealtime(float time)
		{
			// The end time is fixed when the instance is built, so one instance yielded a second
			// time does not wait again, while Unity starts timing at the first check and resets
			// when the wait ends, so an instance can be reused.
			until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < until; }
		}
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> completion;
		bool finished;

		public bool allowSceneActivation { get; set; } = true;

		public bool isDone
		{
			get
			{
				if (!finished && completion != null && completion())
					finished = true;
				return finished;
			}
			internal set { finished = value; }
		}

		public float progress
		{
			// Progress only takes the values 0, 0.9 and 1 here, while in Unity it rises as loading
			// goes on and stops at 0.9 while allowSceneActivation is false.
			get { return isDone ? 1f : (allowSceneActivation ? 0f : 0.9f); }
		}
	}
}
