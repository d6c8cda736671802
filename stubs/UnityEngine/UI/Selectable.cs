// Stand-in for the Unity engine (UnityEngine.UI): Selectable (+ColorBlock), Button, Toggle, ToggleGroup, Slider, InputField. They keep
// their state and raise their events when their methods are called, as a tap or a script would; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock {
					normalColor = new Color(1f, 1f, 1f, 1f),
					highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
					pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f)
				};
			}
		}
	}

	// Every selectable in a scene sits on a RectTransform, so a Selectable added by code or as a placeholder gets one too.
	[RequireComponent(typeof(RectTransform))]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public enum Transition
		{
			None,
			ColorTint,
			SpriteSwap,
			Animation
		}

		public bool interactable { get; set; } = true;
		public Transition transition { get; set; } = Transition.ColorTint;
		public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

		/// <summary>False when this or an enclosing CanvasGroup is not interactable.</summary>
		public virtual bool IsInteractable()
		{
			if (!interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup group in t.GetComponents<CanvasGroup>())
					if (group.enabled && !group.interactable)
						return false;
			return true;
		}

		public virtual void Select()
		{
			if (EventSystem.current != null)
				EventSystem.current.SetSelectedGameObject(gameObject);
		}

		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (IsInteractable())
				Select();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{
		}

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			onClick.Invoke();
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		[System.NonSerialized] readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff { get; set; }

		internal void Register(Toggle toggle)
		{
			if (!toggles.Contains(toggle))
				toggles.Add(toggle);
		}

		internal void Unregister(Toggle toggle)
		{
			toggles.Remove(toggle);
		}

		internal bool AnyTogglesOn()
		{
			return toggles.Exists(t => t.isOn);
		}

		// Turns every other toggle of the group off.
		internal void NotifyToggleOn(Toggle toggle)
		{
			foreach (Toggle other in toggles.ToArray())
				if (other != toggle)
					other.isOn = false;
		}
	}

	public class Toggle : Selectable, IPointerClickHandler
	{
		public enum ToggleTransition
		{
			None,
			Fade
		}

		public class ToggleEvent : UnityEvent<bool>
		{
		}

		bool m_IsOn;
		ToggleGroup m_Group;

		public ToggleTransition toggleTransition { get; set; } = ToggleTransition.Fade;
		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public ToggleGroup group
		{
			get { return m_Group; }
			set { SetToggleGroup(value, true); }
		}

		void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue)
		{
			ToggleGroup oldGroup = m_Group;
			if (m_Group != null)
				m_Group.Unregister(this);
			if (setMemberValue)
				m_Group = newGroup;
			if (newGroup != null && IsActive())
				newGroup.Register(this);
			if (newGroup != null && newGroup != oldGroup && isOn && IsActive())
				newGroup.NotifyToggleOn(this);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			SetToggleGroup(m_Group, false);
		}

		protected override void OnDisable()
		{
			SetToggleGroup(null, false);
			base.OnDisable();
		}

		/// <summary>Setting it raises onValueChanged; in a group, turning one on turns the others off, and the last one on stays on unless allowSwitchOff.</summary>
		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				if (m_Group != null && IsActive() && (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)))
				{
					m_IsOn = true;
					m_Group.NotifyToggleOn(this);
				}
				onValueChanged.Invoke(m_IsOn);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (!IsActive() || !IsInteractable())
				return;
			isOn = !isOn;
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		float m_Value;

		float m_MinValue;
		float m_MaxValue = 1f;

		public float minValue
		{
			get { return m_MinValue; }
			set { m_MinValue = value; this.value = m_Value; }
		}

		public float maxValue
		{
			get { return m_MaxValue; }
			set { m_MaxValue = value; this.value = m_Value; }
		}

		public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		/// <summary>Clamped to [minValue, maxValue]; a change raises onValueChanged.</summary>
		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (m_Value == v)
					return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		string m_Text = "";

		public int characterLimit { get; set; }
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

		/// <summary>Cut to characterLimit (0 = no limit); a change raises onValueChanged.</summary>
		public string text
		{
			get { return m_Text; }
			set
			{
				string v = value ?? "";
				if (characterLimit > 0 && v.Length > characterLimit)
					v = v.Substring(0, characterLimit);
				if (m_Text == v)
					return;
				m_Text = v;
				onValueChanged.Invoke(v);
			}
		}
	}
}
