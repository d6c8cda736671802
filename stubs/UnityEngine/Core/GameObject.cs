// Stand-in for the Unity engine (UnityEngine.GameObject): components, active flags, hierarchy queries, messages, Find.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool isAsset;
		internal SceneData sceneData;
		bool active = true;

		/// <summary>
		/// Any string can be set as a tag here, with no check, while Unity throws a UnityException
		/// when the tag is not defined in the project's tag list.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, new Type[0])
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false, components)
		{
		}

		internal GameObject(string name, bool asset, params Type[] componentTypes)
		{
			this.name = name;
			isAsset = asset;
			Type transformType = componentTypes.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
			Transform t = (Transform)Activator.CreateInstance(transformType);
			t.owner = this;
			components.Add(t);
			if (!asset)
				StandInEngine.AddRoot(this, null);
			foreach (Type type in componentTypes)
				if (type != typeof(Transform) && type != typeof(RectTransform))
					AddComponent(type);
		}

		public Transform transform
		{
			get { return (Transform)components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!active || destroyed)
					return false;
				Transform p = transform.parent;
				return ReferenceEquals(p, null) || p.gameObject.activeInHierarchy;
			}
		}

		public Scene scene
		{
			get { return new Scene(transform.root.gameObject.sceneData); }
		}

		internal bool IsLive
		{
			get { return !isAsset && !destroyed; }
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			var before = StandInEngine.SubtreeActiveStates(this);
			active = value;
			StandInEngine.ApplyActivation(before);
		}

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
			{
				if (componentType == typeof(RectTransform) && !(transform is RectTransform))
					StandInEngine.ReplaceTransform(this, new RectTransform());
				return transform;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.owner = this;
			components.Add(c);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (t != null && GetComponent(t) == null)
						AddComponent(t);
			if (IsLive && activeInHierarchy)
				StandInEngine.Activate(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public Component GetComponent(string type)
		{
			return components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			return components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			// As Unity: the object called on is searched whatever its active state; only inactive children are skipped.
			List<T> found = new List<T>(GetComponents<T>());
			foreach (Transform child in transform.children.ToArray())
				CollectInChildren(child, includeInactive, found);
			return found.ToArray();
		}

		static void CollectInChildren<T>(Transform t, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !t.gameObject.activeInHierarchy)
				return;
			found.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform child in t.children.ToArray())
				CollectInChildren(child, includeInactive, found);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy)
					continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			List<T> found = new List<T>();
			for (Transform t = transform; !ReferenceEquals(t, null); t = t.parent)
				if (includeInactive || t.gameObject.activeInHierarchy)
					found.AddRange(t.gameObject.GetComponents<T>());
			return found.ToArray();
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!StandInEngine.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			BroadcastMessage(methodName, null, options);
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			bool received = false;
			foreach (GameObject go in StandInEngine.Subtree(this))
				if (go.activeInHierarchy)
					received |= StandInEngine.SendMessageTo(go, methodName, parameter);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject root in StandInEngine.LiveRoots())
			{
				if (!root.activeInHierarchy)
					continue;
				if (name.Contains("/"))
				{
					// A leading slash is only trimmed, so both "A/B" and "/A/B" must start at a
					// root object here; in Unity only a path with a leading slash is bound to a
					// root, and one without may start lower in the hierarchy.
					string path = name.TrimStart('/');
					int slash = path.IndexOf('/');
					if (slash < 0)
					{
						if (root.name == path)
							return root;
						continue;
					}
					if (root.name != path.Substring(0, slash))
						continue;
					Transform t = root.transform.Find(path.Substring(slash + 1));
					if (t != null && t.gameObject.activeInHierarchy)
						return t.gameObject;
					continue;
				}
				foreach (GameObject go in StandInEngine.Subtree(root))
					if (go.activeInHierarchy && go.name == name)
						return go;
			}
			return null;
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			// An undefined tag gives an empty array here, and FindWithTag gives null, while Unity
			// throws a UnityException for a tag that is not defined.
			return StandInEngine.LiveGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
		}
	}
}
