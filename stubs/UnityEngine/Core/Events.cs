// Stand-in for the Unity engine (UnityEngine.Events): UnityAction delegates and UnityEvent, a list of
// listeners added at run time and called by Invoke. Listeners are not copied by Instantiate (as in Unity,
// listeners added by code are not serialized). Also UnityEditor.Events.UnityEventTools'
// AddObjectPersistentListener: a call stored in the event as the inspector stores it, copied by
// Instantiate (its target and argument pointed at their copies inside the copied hierarchy) and invoked
// before the run-time listeners, unless its target is destroyed.
using System;
using System.Collections.Generic;
using System.Reflection;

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
        internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        public void RemoveAllListeners() { m_listeners.Clear(); }

        internal void InvokePersistent()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray()) {
                if (call.target != null) call.method.Invoke(call.target, new object[] { call.argument });
            }
        }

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
            InvokePersistent();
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
            InvokePersistent();
            foreach (Delegate listener in m_listeners.ToArray()) ((UnityAction<T0>)listener)(arg0);
        }
    }

    // A call that the inspector stored in an event: a method of a target object with an object argument.
    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public MethodInfo method;
        public Object argument;
    }
}

namespace UnityEditor.Events
{
    public static class UnityEventTools
    {
        public static void AddObjectPersistentListener<T>(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Events.UnityAction<T> call, T argument) where T : UnityEngine.Object
        {
            if (!(call.Target is UnityEngine.Object target)) throw new ArgumentException("Could not register callback " + call.Method.Name + ": the target must be a UnityEngine.Object.");
            unityEvent.m_PersistentCalls.Add(new UnityEngine.Events.PersistentCall { target = target, method = call.Method, argument = argument });
        }
    }
}
