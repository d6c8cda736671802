// Stand-in for the Unity engine (UnityEngine): Animator, AnimatorStateInfo, AnimatorControllerParameter, ScriptableObject,
// StateMachineBehaviour. No animation runs: the Animator keeps its parameters (by name and by StringToHash) and the state last played.
// The events that a scene's clips carry are declared by the host (AddClipEvent) and raised by name, as Unity raises them; so are
// the objects that a bool's clips show and hide (AddBoolObject), a bool's start value (SetDefaultBool), and the behaviours of the
// states that triggers lead to (AddBehaviour: entered when the trigger is set).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public class AnimatorControllerParameter
	{
		public string name { get; set; }

		public int nameHash
		{
			get { return Animator.StringToHash(name); }
		}
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
	}

	public class Animator : Behaviour
	{
		sealed class Parameter
		{
			internal string name;
			internal float value;
		}

		// Keyed by the name's hash; the name is kept once a call has named it.
		[NonSerialized] readonly Dictionary<int, Parameter> parameters_ = new Dictionary<int, Parameter>();
		[NonSerialized] AnimatorStateInfo[] layerStates = new AnimatorStateInfo[1];

		/// <summary>An event a clip carries: the clip plays when its trigger or bool is set or its state is played ("" is the
		/// default state, played when the animator is enabled); after the clip's time the method is sent to the animator's object.</summary>
		sealed class ClipEvent
		{
			internal int key;
			internal string methodName;
			internal float seconds;
		}

		readonly List<ClipEvent> clipEvents = new List<ClipEvent>();
		[NonSerialized] readonly List<KeyValuePair<float, string>> dueEvents = new List<KeyValuePair<float, string>>();
		static readonly List<Animator> playing = new List<Animator>();

		/// <summary>The host's part (a scene file's): the clip that the trigger, bool or state plays raises methodName after seconds.</summary>
		public void AddClipEvent(string triggerOrState, string methodName, float seconds = 1f)
		{
			clipEvents.Add(new ClipEvent { key = StringToHash(triggerOrState), methodName = methodName, seconds = seconds });
		}

		/// <summary>An object a bool's clips show: active while the bool is true, inactive while it is false.</summary>
		sealed class BoolObject
		{
			internal int key;
			internal GameObject shown;
		}

		readonly List<BoolObject> boolObjects = new List<BoolObject>();

		// The controller's start values (copied by Instantiate, unlike the values the calls set).
		readonly Dictionary<int, float> defaults = new Dictionary<int, float>();

		/// <summary>The host's part (the controller's): the bool's value before a call sets it.</summary>
		public void SetDefaultBool(string boolName, bool value)
		{
			defaults[StringToHash(boolName)] = value ? 1f : 0f;
		}

		/// <summary>The host's part (a scene file's): the bool's clips show shown while it is true and hide it while it is false.</summary>
		public void AddBoolObject(string boolName, GameObject shown)
		{
			boolObjects.Add(new BoolObject { key = StringToHash(boolName), shown = shown });
		}

		/// <summary>A behaviour of the state that a trigger or state plays.</summary>
		sealed class StateBehaviour
		{
			internal int key;
			internal StateMachineBehaviour behaviour;
		}

		readonly List<StateBehaviour> behaviours = new List<StateBehaviour>();

		/// <summary>The host's part (the controller's): the behaviour of the state that the trigger or state plays.</summary>
		public void AddBehaviour(string triggerOrState, StateMachineBehaviour behaviour)
		{
			behaviours.Add(new StateBehaviour { key = StringToHash(triggerOrState), behaviour = behaviour });
		}

		void PlayClips(int key)
		{
			if (!isActiveAndEnabled)
				return;
			foreach (StateBehaviour b in behaviours.Where(b => b.key == key).ToArray())
				b.behaviour.OnStateEnter(this, new AnimatorStateInfo { shortNameHash = key }, 0);
			foreach (ClipEvent e in clipEvents)
				if (e.key == key)
				{
					dueEvents.Add(new KeyValuePair<float, string>(Time.time + e.seconds, e.methodName));
					if (!playing.Contains(this))
						playing.Add(this);
				}
		}

		void OnEnable()
		{
			PlayClips(0);
		}

		void OnDisable()
		{
			dueEvents.Clear();
		}

		/// <summary>Called by the frame loop: raises the clip events that are due, by SendMessage on the animator's object.</summary>
		internal static void RaiseDueEvents()
		{
			foreach (Animator a in playing.ToArray())
			{
				if (a.destroyed || a.dueEvents.Count == 0)
				{
					playing.Remove(a);
					continue;
				}
				foreach (KeyValuePair<float, string> e in a.dueEvents.Where(e => e.Key <= Time.time).ToArray())
				{
					a.dueEvents.Remove(e);
					StandInEngine.SendMessageTo(a.gameObject, e.Value, null);
				}
			}
		}

		public float speed { get; set; } = 1f;

		/// <summary>Unity's hash of a state or parameter name (CRC-32 of its UTF-8 bytes).</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		/// <summary>The parameters this animator has been given so far (there is no controller asset to declare them).</summary>
		public AnimatorControllerParameter[] parameters
		{
			get
			{
				return parameters_.Values.Where(p => p.name != null)
					.Select(p => new AnimatorControllerParameter { name = p.name }).ToArray();
			}
		}

		Parameter Get(int id)
		{
			Parameter p;
			return parameters_.TryGetValue(id, out p) ? p : null;
		}

		void Set(string name, int id, float value)
		{
			Parameter p = Get(id);
			if (p == null)
				parameters_[id] = p = new Parameter();
			p.name = name ?? p.name;
			p.value = value;
			foreach (BoolObject o in boolObjects)
				if (o.key == id && o.shown != null)
					o.shown.SetActive(value != 0f);
			if (value != 0f)
				PlayClips(id);
		}

		float Value(int id)
		{
			Parameter p = Get(id);
			float start;
			return p != null ? p.value : defaults.TryGetValue(id, out start) ? start : 0f;
		}

		public void SetFloat(string name, float value) { Set(name, StringToHash(name), value); }
		public void SetFloat(int id, float value) { Set(null, id, value); }
		public float GetFloat(string name) { return Value(StringToHash(name)); }
		public float GetFloat(int id) { return Value(id); }
		public void SetBool(string name, bool value) { Set(name, StringToHash(name), value ? 1f : 0f); }
		public bool GetBool(string name) { return Value(StringToHash(name)) != 0f; }
		public void SetInteger(string name, int value) { Set(name, StringToHash(name), value); }
		public void SetTrigger(string name) { Set(name, StringToHash(name), 1f); }

		/// <summary>Steps the animator; with no state machine nothing changes.</summary>
		public void Update(float deltaTime)
		{
		}

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			if (layer < 0)
				layer = 0;
			if (layer >= layerStates.Length)
				Array.Resize(ref layerStates, layer + 1);
			layerStates[layer] = new AnimatorStateInfo { shortNameHash = stateNameHash };
			PlayClips(stateNameHash);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return layerIndex >= 0 && layerIndex < layerStates.Length ? layerStates[layerIndex] : default(AnimatorStateInfo);
		}

		/// <summary>The state machine behaviours of the controller, as the host declares them.</summary>
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			return behaviours.Select(b => b.behaviour).OfType<T>().ToArray();
		}
	}
}
