// Stand-in for the Unity engine: the part of the engine that runs a game headless. It keeps the scenes and their objects,
// drives the MonoBehaviour life cycle, coroutines and Invoke frame by frame, destroys objects, copies them for Instantiate,
// makes blank placeholders for unwritten art and scene objects, and lets the host register scenes and step frames.
// Not a Unity API: the host (host/) and the tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class StandInEngine
	{
		internal sealed class PendingInvoke
		{
			internal readonly string methodName;
			internal float dueTime;
			internal readonly float repeatRate;

			internal PendingInvoke(string methodName, float dueTime, float repeatRate)
			{
				this.methodName = methodName;
				this.dueTime = dueTime;
				this.repeatRate = repeatRate;
			}
		}

		sealed class PendingLoad
		{
			internal string name;
			internal LoadSceneMode mode;
			internal AsyncOperation operation;
		}

		static readonly Dictionary<string, Action<Scene>> sceneTable = new Dictionary<string, Action<Scene>>();
		static readonly Dictionary<string, Action<GameObject>> prefabTable = new Dictionary<string, Action<GameObject>>();
		static readonly List<SceneData> loadedScenes = new List<SceneData>();
		static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<string> openedURLs = new List<string>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messageCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static SceneData dontDestroyScene;
		static SceneData activeScene;
		static SceneData sceneBeingBuilt;
		static int nextSceneHandle;
		static int mainThreadId;
		static bool inEndOfFrame;

		/// <summary>Folder that Resources.Load reads (src/Resources copied beside the build output).</summary>
		public static string ResourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Seconds of game time that one frame lasts (before Time.timeScale).</summary>
		public static float FrameLength = 1f / 30f;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>Raised for every Debug message.</summary>
		public static event Action<LogType, string> LogReceived;

		static StandInEngine()
		{
			Reset();
		}

		public static bool IsMainThread
		{
			get { return System.Threading.Thread.CurrentThread.ManagedThreadId == mainThreadId; }
		}

		/// <summary>Destroys every object and scene and starts again from an empty scene, time zero and cleared input, prefs and resources.</summary>
		public static void Reset()
		{
			mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			// Until none is left: OnDestroy may create objects (e.g. a singleton reached from it).
			for (List<GameObject> roots = LiveRoots().ToList(); roots.Count > 0; roots = LiveRoots().ToList())
				foreach (GameObject root in roots)
					DestroyNow(root);
			loadedScenes.Clear();
			pendingLoads.Clear();
			pendingDestroys.Clear();
			coroutines.Clear();
			openedURLs.Clear();
			dontDestroyScene = new SceneData("DontDestroyOnLoad", ++nextSceneHandle);
			activeScene = new SceneData("Untitled", ++nextSceneHandle);
			loadedScenes.Add(activeScene);
			sceneBeingBuilt = null;
			Time.ResetClock();
			Input.ResetState();
			PlayerPrefs.Unload();
			Resources.ClearCache();
			QuitRequested = false;
		}

		/// <summary>Asked for a scene that is not registered by name (e.g. scenes the game's data names); null: not known.</summary>
		public static Func<string, Action<Scene>> SceneResolver;

		public static void RegisterScene(string name, Action<Scene> build)
		{
			sceneTable[name] = build;
		}

		/// <summary>Registers a scene whose roots are one GameObject per component type, named after the type.</summary>
		public static void RegisterScene(string name, params Type[] rootComponents)
		{
			RegisterScene(name, scene => {
				foreach (Type t in rootComponents)
					AddSceneObject(t.Name, t);
			});
		}

		/// <summary>Registers the components that an unwritten prefab holds: a blank placeholder loaded under that name carries them.</summary>
		public static void RegisterPrefab(string name, params Type[] components)
		{
			RegisterPrefab(name, go => {
				foreach (Type t in components)
					go.AddComponent(t);
			});
		}

		/// <summary>Registers how to build an unwritten prefab on its blank GameObject (components and their settings), as the prefab asset would hold them.</summary>
		public static void RegisterPrefab(string name, Action<GameObject> build)
		{
			prefabTable[name] = build;
		}

		/// <summary>Creates a scene object as a scene load would: its unassigned serialized engine-type fields get blank placeholders before Awake.</summary>
		public static GameObject AddSceneObject(string name, params Type[] components)
		{
			GameObject go = new GameObject(name);
			go.SetActive(false);
			foreach (Type t in components)
				FillPlaceholders(go.AddComponent(t));
			go.SetActive(true);
			return go;
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames && !QuitRequested; i++)
				Step();
		}

		/// <summary>Runs one frame: scene loads, Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, OnGUI, end of frame, destruction.</summary>
		public static void Step()
		{
			mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
			Time.Advance(FrameLength);
			Input.BeginFrame();
			foreach (string url in openedURLs.ToList())
				GameObject.Find("Aragog")?.SendMessage("HandleURL", url);
			openedURLs.Clear();
			ProcessSceneLoads();

			foreach (MonoBehaviour b in LiveBehaviours())
				if (!b.started && b.isActiveAndEnabled && !b.destroyed)
				{
					b.started = true;
					CallMessage(b, "Start");
				}
			// FixedUpdate runs exactly once per frame in this stub, whereas Unity runs it zero or
			// more times per frame to keep a fixed timestep.
			foreach (MonoBehaviour b in LiveBehaviours())
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
					CallMessage(b, "FixedUpdate");
			foreach (MonoBehaviour b in LiveBehaviours())
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
					CallMessage(b, "Update");
			ProcessInvokes();
			Animator.RaiseDueEvents();
			ResumeCoroutines(false);
			foreach (MonoBehaviour b in LiveBehaviours())
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
					CallMessage(b, "LateUpdate");
			// OnGUI runs once per frame here, while Unity calls it once per GUI event, which is
			// usually several times per frame.
			foreach (MonoBehaviour b in LiveBehaviours())
				if (b.started && b.isActiveAndEnabled && !b.destroyed)
					CallMessage(b, "OnGUI");
			inEndOfFrame = true;
			ResumeCoroutines(true);
			inEndOfFrame = false;
			ProcessDestroys();
		}

		/// <summary>
		/// The device opens the app with url (set like Input): at the next frame the app-lifecycle plugin hands it to its "Aragog"
		/// object's HandleURL, by UnitySendMessage as on a device.
		/// </summary>
		public static void OpenURL(string url)
		{
			openedURLs.Add(url);
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour b in LiveBehaviours())
				CallMessage(b, "OnApplicationPause", paused);
		}

		public static void SendApplicationFocus(bool focused)
		{
			foreach (MonoBehaviour b in LiveBehaviours())
				CallMessage(b, "OnApplicationFocus", focused);
		}

		internal static void Quit()
		{
			if (QuitRequested)
				return;
			foreach (MonoBehaviour b in LiveBehaviours())
				CallMessage(b, "OnApplicationQuit");
			QuitRequested = true;
		}

		internal static void Log(LogType type, string message)
		{
			Action<LogType, string> handler = LogReceived;
			if (handler != null)
				handler(type, message);
		}

		// ---- objects and scenes ----

		internal static IEnumerable<GameObject> LiveRoots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (SceneData s in loadedScenes)
				roots.AddRange(s.roots);
			if (dontDestroyScene != null)
				roots.AddRange(dontDestroyScene.roots);
			return roots.Where(go => !go.destroyed).ToList();
		}

		internal static List<GameObject> Subtree(GameObject go)
		{
			List<GameObject> list = new List<GameObject>();
			CollectSubtree(go.transform, list);
			return list;
		}

		static void CollectSubtree(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform child in t.children.ToArray())
				CollectSubtree(child, list);
		}

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			return LiveRoots().SelectMany(Subtree).ToList();
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			return LiveGameObjects().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
		}

		internal static void AddRoot(GameObject go, SceneData scene)
		{
			scene = scene ?? sceneBeingBuilt ?? activeScene;
			go.sceneData = scene;
			scene.roots.Add(go);
		}

		static void RemoveRoot(GameObject go)
		{
			if (go.sceneData != null)
				go.sceneData.roots.Remove(go);
		}

		internal static int RootIndex(GameObject go)
		{
			return go.sceneData == null ? 0 : go.sceneData.roots.IndexOf(go);
		}

		internal static void SetRootIndex(GameObject go, int index)
		{
			if (go.sceneData == null)
				return;
			List<GameObject> roots = go.sceneData.roots;
			roots.Remove(go);
			roots.Insert(Math.Max(0, Math.Min(index, roots.Count)), go);
		}

		internal static void MoveToDontDestroyOnLoad(GameObject root)
		{
			if (root.isAsset || root.sceneData == dontDestroyScene)
				return;
			RemoveRoot(root);
			AddRoot(root, dontDestroyScene);
		}

		internal static void Reparent(Transform t, Transform newParent)
		{
			GameObject go = t.gameObject;
			SceneData scene = t.root.gameObject.sceneData;
			if (t.parentTransform != null)
				t.parentTransform.children.Remove(t);
			else
				RemoveRoot(go);
			t.parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(t);
				go.sceneData = null;
			}
			else if (!go.isAsset)
				AddRoot(go, scene);
		}

		internal static void ReplaceTransform(GameObject go, Transform replacement)
		{
			Transform old = go.transform;
			replacement.owner = go;
			replacement.parentTransform = old.parentTransform;
			replacement.children.AddRange(old.children);
			foreach (Transform child in old.children)
				child.parentTransform = replacement;
			if (old.parentTransform != null)
				old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = replacement;
			replacement.localPosition = old.localPosition;
			replacement.localRotation = old.localRotation;
			replacement.localScale = old.localScale;
			go.components[0] = replacement;
		}

		// ---- life cycle ----

		internal sealed class ActivationSnapshot
		{
			internal readonly List<KeyValuePair<GameObject, bool>> states = new List<KeyValuePair<GameObject, bool>>();
		}

		internal static ActivationSnapshot SubtreeActiveStates(GameObject go)
		{
			ActivationSnapshot snapshot = new ActivationSnapshot();
			foreach (GameObject g in Subtree(go))
				snapshot.states.Add(new KeyValuePair<GameObject, bool>(g, g.IsLive && g.activeInHierarchy));
			return snapshot;
		}

		internal static void ApplyActivation(ActivationSnapshot before)
		{
			foreach (KeyValuePair<GameObject, bool> entry in before.states)
			{
				GameObject go = entry.Key;
				bool now = go.IsLive && go.activeInHierarchy;
				if (now == entry.Value)
					continue;
				foreach (Component c in go.components.ToArray())
				{
					if (now && go.activeInHierarchy)
						Activate(c);
					else if (!now)
					{
						Deactivate(c);
						MonoBehaviour mb = c as MonoBehaviour;
						if (mb != null)
							mb.StopAllCoroutines();
					}
				}
			}
		}

		internal static void Activate(Component c)
		{
			if (c.destroyed || !c.gameObject.IsLive)
				return;
			if (!c.awoken)
			{
				c.awoken = true;
				CallMessage(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !c.enableCalled && !c.destroyed && c.gameObject.activeInHierarchy)
			{
				c.enableCalled = true;
				CallMessage(c, "OnEnable");
			}
		}

		internal static void Deactivate(Component c)
		{
			if (!c.enableCalled)
				return;
			c.enableCalled = false;
			CallMessage(c, "OnDisable");
		}

		static MethodInfo FindMessage(Type type, string name, int parameterCount)
		{
			Dictionary<string, MethodInfo> methods;
			if (!messageCache.TryGetValue(type, out methods))
				messageCache[type] = methods = new Dictionary<string, MethodInfo>();
			string key = name + "/" + parameterCount;
			MethodInfo found;
			if (methods.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsAbstract);
			methods[key] = found;
			return found;
		}

		static void CallMessage(Component c, string name, params object[] args)
		{
			MethodInfo m = FindMessage(c.GetType(), name, args.Length);
			if (m == null)
				return;
			Invoke(c, m, args);
		}

		static bool Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				object result = m.Invoke(target, args);
				IEnumerator routine = result as IEnumerator;
				MonoBehaviour mb = target as MonoBehaviour;
				if (routine != null && mb != null)
					mb.StartCoroutine(routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			return true;
		}

		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
			{
				MethodInfo m = FindMessage(mb.GetType(), methodName, 1) ?? FindMessage(mb.GetType(), methodName, 0);
				if (m == null)
					continue;
				received = true;
				Invoke(mb, m, m.GetParameters().Length == 1 ? new[] { value } : new object[0]);
			}
			return received;
		}

		// ---- Invoke and coroutines ----

		static void ProcessInvokes()
		{
			foreach (MonoBehaviour mb in LiveBehaviours())
			{
				foreach (PendingInvoke invoke in mb.invokes.ToArray())
				{
					if (invoke.dueTime > Time.time || mb.destroyed || !mb.invokes.Contains(invoke))
						continue;
					if (invoke.repeatRate > 0f)
						invoke.dueTime += invoke.repeatRate;
					else
						mb.invokes.Remove(invoke);
					MethodInfo m = FindMessage(mb.GetType(), invoke.methodName, 0);
					if (m == null)
						Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + invoke.methodName + " couldn't be called.");
					else
						Invoke(mb, m, new object[0]);
				}
			}
		}

		internal static void AdvanceCoroutine(Coroutine c)
		{
			if (!coroutines.Contains(c))
				coroutines.Add(c);
			while (!c.done)
			{
				if (c.owner.destroyed)
				{
					c.Stop();
					return;
				}
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					c.Stop();
					return;
				}
				if (c.done)
					return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						c.Stop();
						return;
					}
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				c.waitingOn = current;
				WaitForSeconds wait = current as WaitForSeconds;
				c.resumeAt = wait != null ? Time.time + wait.seconds : 0f;
				// Any other yielded value, such as null, resumes one frame later after Update; in
				// Unity a WaitForFixedUpdate would resume after FixedUpdate, before Update,
				// instead.
				c.resumeFrame = Time.frameCount + (current is WaitForEndOfFrame && !inEndOfFrame ? 0 : 1);
				return;
			}
		}

		static void ResumeCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done)
				{
					coroutines.Remove(c);
					continue;
				}
				if ((c.waitingOn is WaitForEndOfFrame) != endOfFrame || c.resumeFrame > Time.frameCount)
					continue;
				object w = c.waitingOn;
				if (w is WaitForSeconds && Time.time < c.resumeAt)
					continue;
				if (w is Coroutine && !((Coroutine)w).done)
					continue;
				if (w is AsyncOperation && !((AsyncOperation)w).isDone)
					continue;
				AdvanceCoroutine(c);
			}
		}

		// ---- destruction ----

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		static void ProcessDestroys()
		{
			foreach (KeyValuePair<Object, float> entry in pendingDestroys.ToArray())
			{
				if (entry.Value > Time.time)
					continue;
				pendingDestroys.Remove(entry);
				DestroyNow(entry.Key);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (Object.IsNull(obj))
				return;
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if (go != null)
			{
				List<GameObject> all = Subtree(go);
				foreach (GameObject g in all)
					foreach (Component c in g.components.ToArray())
						Deactivate(c);
				foreach (GameObject g in all)
					foreach (Component c in g.components.ToArray())
						DestroyComponent(c);
				if (go.transform.parentTransform != null)
					go.transform.parentTransform.children.Remove(go.transform);
				else
					RemoveRoot(go);
				foreach (GameObject g in all)
					g.destroyed = true;
			}
			else if (component is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (component != null)
			{
				Deactivate(component);
				DestroyComponent(component);
				component.gameObject.components.Remove(component);
			}
			else
				obj.destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed)
				return;
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.StopAllCoroutines();
				mb.CancelInvoke();
			}
			if (c.awoken)
				CallMessage(c, "OnDestroy");
			c.destroyed = true;
		}

		// ---- scenes ----

		internal static IList<SceneData> LoadedScenes
		{
			get { return loadedScenes; }
		}

		internal static SceneData ActiveScene
		{
			get { return activeScene; }
			set { activeScene = value; }
		}

		internal static AsyncOperation QueueSceneLoad(string name, LoadSceneMode mode)
		{
			PendingLoad load = new PendingLoad { name = name, mode = mode, operation = new AsyncOperation() };
			pendingLoads.Add(load);
			return load.operation;
		}

		static void ProcessSceneLoads()
		{
			while (pendingLoads.Count > 0 && pendingLoads[0].operation.allowSceneActivation)
			{
				PendingLoad load = pendingLoads[0];
				pendingLoads.RemoveAt(0);
				LoadSceneNow(load.name, load.mode);
				load.operation.isDone = true;
			}
		}

		static void LoadSceneNow(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (SceneData s in loadedScenes.ToArray())
					UnloadSceneNow(s);
				Time.LevelLoaded();
			}
			SceneData scene = new SceneData(name, ++nextSceneHandle);
			loadedScenes.Add(scene);
			if (mode == LoadSceneMode.Single)
				activeScene = scene;
			Action<Scene> build;
			Debug.Log("SceneManager: loading scene '" + name + "' (" + mode + ")");
			if (sceneTable.TryGetValue(name, out build) || (SceneResolver != null && (build = SceneResolver(name)) != null))
			{
				sceneBeingBuilt = scene;
				try
				{
					build(new Scene(scene));
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				finally
				{
					sceneBeingBuilt = null;
				}
			}
			else
				Debug.LogWarning("SceneManager: scene '" + name + "' is not known to the host; it loads empty");
			scene.isLoaded = true;
			SceneManager.RaiseSceneLoaded(new Scene(scene), mode);
		}

		internal static void UnloadSceneNow(SceneData scene)
		{
			foreach (GameObject root in scene.roots.ToArray())
				DestroyNow(root);
			scene.isLoaded = false;
			loadedScenes.Remove(scene);
			if (activeScene == scene)
				activeScene = loadedScenes.FirstOrDefault();
		}

		// ---- Instantiate ----

		internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				Object asset = original.ShallowCopy();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject copy = CopyTree(source, null, map);
			foreach (KeyValuePair<object, object> pair in map.ToArray())
				if (pair.Key is Component)
					CopyFields(pair.Key, pair.Value, map, 0);
			copy.name = source.name + "(Clone)";
			if (position.HasValue)
			{
				copy.transform.localPosition = position.Value;
				copy.transform.localRotation = rotation.Value;
			}
			if (parent != null)
			{
				Reparent(copy.transform, parent);
				if (worldSpace)
				{
					Transform t = copy.transform;
					Vector3 p = t.localPosition;
					Quaternion r = t.localRotation;
					t.position = p;
					t.rotation = r;
				}
			}
			if (parent == null || !parent.gameObject.isAsset)
			{
				foreach (GameObject g in Subtree(copy))
					g.isAsset = false;
				if (parent == null)
					AddRoot(copy, null);
				foreach (GameObject g in Subtree(copy))
					if (g.activeInHierarchy)
						foreach (Component c in g.components.ToArray())
							Activate(c);
			}
			return original is GameObject ? copy : (Object)map[original];
		}

		static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name, true);
			go.tag = source.tag;
			go.layer = source.layer;
			if (!source.activeSelf)
				go.SetActive(false);
			if (source.transform is RectTransform)
				ReplaceTransform(go, new RectTransform());
			map[source] = go;
			map[source.transform] = go.transform;
			foreach (Component c in source.components.Skip(1))
			{
				if (c.destroyed)
					continue;
				Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.owner = go;
				go.components.Add(cc);
				map[c] = cc;
			}
			if (parent != null)
			{
				go.transform.parentTransform = parent;
				parent.children.Add(go.transform);
			}
			foreach (Transform child in source.transform.children)
				CopyTree(child.gameObject, go.transform, map);
			return go;
		}

		static bool IsEngineType(Type t)
		{
			return t.Assembly == typeof(Object).Assembly;
		}

		static bool IsSerializedField(FieldInfo f, bool engineDeclared)
		{
			if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType))
				return false;
			if (engineDeclared)
				return true;
			return !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializableType(t.GetGenericArguments()[0]);
			if (IsEngineType(t) && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t))
				return true;
			return !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t);
		}

		static void CopyFields(object source, object target, Dictionary<object, object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engineDeclared = IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerializedField(f, engineDeclared))
						f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
			}
		}

		static object CopyValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null || value is string || value is Delegate)
				return value is Delegate ? null : value;
			Object unityObject = value as Object;
			if (!ReferenceEquals(unityObject, null))
			{
				object mapped;
				return map.TryGetValue(unityObject, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			// A [Serializable] struct of the game's is copied field by field, so its object links are mapped too.
			bool plainValue = type.IsValueType && (type.IsPrimitive || type.IsEnum || IsEngineType(type) || !type.IsDefined(typeof(SerializableAttribute), false));
			if (plainValue || depth > 10)
				return plainValue ? value : null;
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (value is IList && type.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value)
					if (!(item is Delegate))
						copy.Add(CopyValue(item, map, depth + 1));
				return copy;
			}
			if (value is IDictionary && type.IsGenericType)
			{
				IDictionary copy = (IDictionary)Activator.CreateInstance(type);
				foreach (DictionaryEntry entry in (IDictionary)value)
					copy[CopyValue(entry.Key, map, depth + 1)] = CopyValue(entry.Value, map, depth + 1);
				return copy;
			}
			if (!IsEngineType(type) && !type.IsDefined(typeof(SerializableAttribute), false))
				return value;
			object instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: RuntimeHelpers.GetUninitializedObject(type);
			CopyFields(value, instance, map, depth + 1);
			return instance;
		}

		// ---- placeholders ----

		/// <summary>The type itself, or for an abstract engine type (Graphic, Selectable, Renderer, ...) its first concrete engine subclass by name (null if none).</summary>
		static Type Concrete(Type type)
		{
			return !type.IsAbstract ? type : typeof(Object).Assembly.GetTypes()
				.Where(t => !t.IsAbstract && type.IsAssignableFrom(t)).OrderBy(t => t.Name).FirstOrDefault();
		}

		/// <summary>A blank object of an engine type: an asset, or a prefab-like GameObject (holding the component when a component type is asked for).</summary>
		public static Object CreatePlaceholder(Type type, string name = "")
		{
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, true);
				Action<GameObject> build;
				if (prefabTable.TryGetValue(name, out build))
				{
					build(go);
					foreach (Component held in go.components.ToArray())
						FillPlaceholders(held);
				}
				if (type == typeof(GameObject))
					return go;
				Component c = go.GetComponent(type);
				if (c == null)
					FillPlaceholders(c = go.AddComponent(type));
				return c;
			}
			type = Concrete(type);
			if (type == null || type.GetConstructor(Type.EmptyTypes) == null)
				return null;
			Object asset = (Object)Activator.CreateInstance(type);
			asset.name = name;
			return asset;
		}

		/// <summary>Gives each unassigned serialized field of an engine type a blank placeholder (one level deep), each null serialized array, list
		/// or serializable class (Gradient, AnimationCurve, UnityEvent, [Serializable] game classes) a new empty one, as a scene's deserialization does.</summary>
		public static void FillPlaceholders(Component component)
		{
			for (Type t = component.GetType(); t != null && !IsEngineType(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerializedField(f, false) || f.GetValue(component) != null)
						continue;
					Type ft = f.FieldType;
					object value = null;
					if (ft.IsArray)
						value = Array.CreateInstance(ft.GetElementType(), 0);
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
						value = Activator.CreateInstance(ft);
					else if (ft == typeof(string))
						value = "";
					else if (IsEngineType(ft) && (ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft)) && Concrete(ft) != null)
					{
						// Unity leaves an unassigned reference null after loading, but this stub
						// makes a child GameObject named after the field under the component's
						// GameObject. It then points the field at that child or at the child's
						// component of the field's type.
						GameObject child = new GameObject(f.Name, component.gameObject.isAsset);
						Reparent(child.transform, component.transform);
						value = ft == typeof(GameObject) ? (object)child : child.GetComponent(ft) ?? child.AddComponent(Concrete(ft));
					}
					else if (IsEngineType(ft) && typeof(Object).IsAssignableFrom(ft))
						value = CreatePlaceholder(ft, f.Name);
					else if (!ft.IsAbstract && !typeof(Object).IsAssignableFrom(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
						value = Activator.CreateInstance(ft);
					if (value != null)
						f.SetValue(component, value);
				}
			}
		}
	}
}
