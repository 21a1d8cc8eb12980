// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent, a list of
// listeners added at run time and called by Invoke. Listeners are not copied by Instantiate (as in Unity,
// listeners added by code are not serialized).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized]
        internal List<Delegate> m_listeners = new List<Delegate>();

        public void RemoveAllListeners() { m_listeners.Clear(); }

        internal void Add(Delegate listener) { m_listeners.Add(listener); }
        internal void Remove(Delegate listener) { m_listeners.Remove(listener); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        public void RemoveListener(UnityAction call) { Remove(call); }

        public void Invoke()
        {
            foreach (Delegate listener in m_listeners.ToArray()) ((UnityAction)listener)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void RemoveListener(UnityAction<T0> call) { Remove(call); }

        public void Invoke(T0 arg0)
        {
            foreach (Delegate listener in m_listeners.ToArray()) ((UnityAction<T0>)listener)(arg0);
        }
    }
}
