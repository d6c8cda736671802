// Stand-in for the Unity engine (UnityEngine): Animator, AnimatorStateInfo, AnimatorControllerParameter, ScriptableObject,
// StateMachineBehaviour. No animation runs: the Animator keeps its parameters (by name and by StringToHash) and the state last played.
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
		}

		float Value(int id)
		{
			Parameter p = Get(id);
			return p == null ? 0f : p.value;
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
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return layerIndex >= 0 && layerIndex < layerStates.Length ? layerStates[layerIndex] : default(AnimatorStateInfo);
		}

		/// <summary>The state machine behaviours of the controller; with no controller asset there are none.</summary>
		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			return new T[0];
		}
	}
}
