// Stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour, EventSystem (the current one and its
// selected object; selecting sends OnDeselect to the IDeselectHandlers of the object selected before, then
// OnSelect to the new object's ISelectHandlers, each to active and enabled ones), EventTrigger (entries whose
// callbacks run on the events they name), the event data and the handler interfaces, and the input module
// that the current event system runs each frame. StandaloneInputModule sends only Submit: the frame its button
// goes down, the selected object's active and enabled ISubmitHandlers get OnSubmit once. A host or a test
// raises pointer events and moves the selection by calling the handlers.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class EventSystem : UIBehaviour
    {
        // Enabled event systems, the current one first.
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        GameObject m_CurrentSelected;

        public static EventSystem current
        {
            get {
                s_Systems.RemoveAll(s => s == null);
                return s_Systems.Count > 0 ? s_Systems[0] : null;
            }
            set {
                s_Systems.Remove(value);
                if (value != null) s_Systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (m_CurrentSelected == selected) return;
            BaseEventData data = new BaseEventData(this);
            if (m_CurrentSelected != null) Execute<IDeselectHandler>(m_CurrentSelected, h => h.OnDeselect(data));
            m_CurrentSelected = selected;
            if (selected != null) Execute<ISelectHandler>(selected, h => h.OnSelect(data));
        }

        // Sends an event to the object's handlers of its kind that are active and enabled.
        internal static void Execute<T>(GameObject target, System.Action<T> send) where T : IEventSystemHandler
        {
            foreach (T handler in target.GetComponents<T>()) {
                if (handler is Behaviour b && !b.isActiveAndEnabled) continue;
                send(handler);
            }
        }

        // The current event system's input module processes each frame.
        protected virtual void Update()
        {
            if (current != this) return;
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.isActiveAndEnabled) module.Process();
        }

        protected virtual void OnEnable()
        {
            s_Systems.Remove(this);
            s_Systems.Add(this);
        }

        protected virtual void OnDisable()
        {
            s_Systems.Remove(this);
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();
    }

    public class StandaloneInputModule : BaseInputModule
    {
        public string submitButton = "Submit";

        public override void Process()
        {
            GameObject selected = eventSystem.currentSelectedGameObject;
            if (selected == null || !selected.activeInHierarchy || !Input.GetButtonDown(submitButton)) return;
            BaseEventData data = new BaseEventData(eventSystem);
            EventSystem.Execute<ISubmitHandler>(selected, h => h.OnSubmit(data));
        }
    }

    public enum EventTriggerType
    {
        PointerEnter = 0,
        Select = 9,
        Deselect = 10
    }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IDeselectHandler
    {
        [System.Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        [System.Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get {
                if (m_Delegates == null) m_Delegates = new List<Entry>();
                return m_Delegates;
            }
            set { m_Delegates = value; }
        }

        void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray()) {
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
        public virtual void OnSelect(BaseEventData eventData) { Execute(EventTriggerType.Select, eventData); }
        public virtual void OnDeselect(BaseEventData eventData) { Execute(EventTriggerType.Deselect, eventData); }
    }
}
