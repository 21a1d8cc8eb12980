// Stand-in for the Unity engine (UnityEngine.UI): Selectable and Navigation, Button (a click or submit on an
// active, interactable button invokes onClick), Slider (value kept within minValue..maxValue), Toggle (isOn,
// kept by its ToggleGroup: one toggle on, none only when allowSwitchOff) and ToggleGroup.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        /// <summary>
        /// This stub's Mode lacks Unity's Horizontal (1) and Vertical (2); only None, Automatic and
        /// Explicit exist here.
        /// </summary>
        public enum Mode
        {
            None = 0,
            Automatic = 3,
            Explicit = 4
        }

        Mode m_Mode;
        Selectable m_SelectOnUp;
        Selectable m_SelectOnDown;
        Selectable m_SelectOnLeft;
        Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }
    }

    public class Selectable : UIBehaviour
    {
        bool m_Interactable = true;
        Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };

        /// <summary>
        /// This stub's setter only stores the flag, whereas Unity's, on turning false, also clears
        /// the EventSystem selection if this object is selected.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public Navigation navigation { get { return m_Navigation; } set { m_Navigation = value; } }

        // Interactable, and no enabled CanvasGroup on it or above it forbids interaction.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            // This stub checks every parent CanvasGroup, whereas Unity stops climbing at a group
            // with ignoreParentGroups set.
            foreach (CanvasGroup group in GetComponentsInParent<CanvasGroup>()) {
                if (group.enabled && !group.interactable) return false;
            }
            return true;
        }

        // Makes this the selected object of the current EventSystem.
        public virtual void Select()
        {
            EventSystem system = EventSystem.current;
            if (system == null) return;
            system.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        void Press()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        /// <summary>
        /// This stub presses on a click with any pointer button, whereas Unity's Button ignores all
        /// but the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        float m_MinValue;
        float m_MaxValue = 1f;
        float m_Value;
        SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public virtual float value { get { return m_Value; } set { Set(value); } }

        void Set(float input)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == clamped) return;
            m_Value = clamped;
            m_OnValueChanged.Invoke(clamped);
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        bool m_IsOn;
        ToggleGroup m_Group;
        ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public ToggleGroup group { get { return m_Group; } set { m_Group = value; } }

        public bool isOn
        {
            get { return m_IsOn; }
            set {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (m_Group != null && m_Group.isActiveAndEnabled && isActiveAndEnabled) {
                    // A group that may not be all off keeps its last toggle on.
                    if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) {
                        m_IsOn = true;
                        m_Group.NotifyToggleOn(this);
                    }
                }
                m_OnValueChanged.Invoke(m_IsOn);
            }
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        bool m_AllowSwitchOff;

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        // The active, enabled toggles of this group.
        Toggle[] Toggles()
        {
            return Array.FindAll(FindObjectsOfType<Toggle>(), t => t.group == this && t.isActiveAndEnabled);
        }

        internal bool AnyTogglesOn() { return Array.Exists(Toggles(), t => t.isOn); }

        // The other toggles of the group go off.
        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Toggles()) {
                if (t != toggle) t.isOn = false;
            }
        }
    }
}
