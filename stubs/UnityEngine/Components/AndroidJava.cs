// Stand-in for the Unity engine (UnityEngine): AndroidJavaObject and AndroidJavaClass. There is no Java VM: a Java class is answered by
// the stand-in class in stubs/ that carries [JavaClass("<simple class name>")] (its public static methods and properties, by name; an
// object it returns is wrapped for Call); any other call does nothing, returns default(T) and is logged once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	internal sealed class JavaClassAttribute : Attribute
	{
		internal readonly string Name;

		internal JavaClassAttribute(string name)
		{
			Name = name;
		}
	}

	public class AndroidJavaObject : IDisposable
	{
		static readonly HashSet<string> logged = new HashSet<string>();

		readonly string className;
		readonly Type standIn;
		readonly object target;

		public AndroidJavaObject(string className, params object[] args)
		{
			this.className = className;
			string simpleName = className.Substring(className.LastIndexOf('.') + 1);
			standIn = typeof(AndroidJavaObject).Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<JavaClassAttribute>()?.Name == simpleName);
		}

		AndroidJavaObject(object target)
		{
			this.target = target;
			standIn = target.GetType();
			className = standIn.Name;
		}

		T Answer<T>(string what, string member, object[] args, bool isStatic)
		{
			BindingFlags flags = BindingFlags.Public | (isStatic ? BindingFlags.Static : BindingFlags.Instance);
			MethodInfo method = standIn == null ? null : standIn.GetMethods(flags).FirstOrDefault(m => m.Name == member && m.GetParameters().Length == args.Length);
			PropertyInfo property = standIn == null || args.Length > 0 ? null : standIn.GetProperty(member, flags);
			if (method == null && property == null)
			{
				string call = className + "." + member;
				lock (logged)
					if (logged.Add(what + " " + call))
						Debug.Log("AndroidJava: no Java VM; " + what + " " + call + " returns " + (typeof(T) == typeof(object) ? "nothing" : "default(" + typeof(T).Name + ")"));
				return default(T);
			}
			object result = method != null ? method.Invoke(target, args) : property.GetValue(target);
			if (typeof(T) == typeof(AndroidJavaObject) && result != null && !(result is AndroidJavaObject))
				result = new AndroidJavaObject(result);
			return result == null ? default(T) : (T)result;
		}

		public T Call<T>(string methodName, params object[] args) { return Answer<T>("Call", methodName, args, false); }
		public void CallStatic(string methodName, params object[] args) { Answer<object>("CallStatic", methodName, args, true); }
		public T CallStatic<T>(string methodName, params object[] args) { return Answer<T>("CallStatic", methodName, args, true); }
		public T GetStatic<T>(string fieldName) { return Answer<T>("GetStatic", fieldName, new object[0], true); }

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
