// Stand-in for the Unity engine (UnityEngine): AndroidJavaObject and AndroidJavaClass. There is no Java VM: calls do nothing and return
// default(T) (null for objects), and each distinct call is logged once.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		static readonly HashSet<string> logged = new HashSet<string>();

		readonly string className;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
		}

		T NoJava<T>(string what, string methodName)
		{
			string call = className + "." + methodName;
			lock (logged)
				if (logged.Add(what + " " + call))
					Debug.Log("AndroidJava: no Java VM; " + what + " " + call + " returns " + (typeof(T) == typeof(object) ? "nothing" : "default(" + typeof(T).Name + ")"));
			return default(T);
		}

		public T Call<T>(string methodName, params object[] args) { return NoJava<T>("Call", methodName); }
		public void CallStatic(string methodName, params object[] args) { NoJava<object>("CallStatic", methodName); }
		public T CallStatic<T>(string methodName, params object[] args) { return NoJava<T>("CallStatic", methodName); }
		public T GetStatic<T>(string fieldName) { return NoJava<T>("GetStatic", fieldName); }

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
