// Stand-in for the Unity engine (UnityEngine): how the engine finds and calls MonoBehaviour messages and
// Invoke targets: by name, through reflection, on the type and its base types, public or private. An
// exception thrown by a message is logged and the caller goes on.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        static readonly Dictionary<(Type, string), MethodInfo> s_parameterless = new Dictionary<(Type, string), MethodInfo>();

        // The most derived parameterless instance method of that name, or null.
        internal static MethodInfo Find(Type type, string name)
        {
            if (s_parameterless.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(Declared)) {
                    if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) {
                        found = m;
                        break;
                    }
                }
                if (found != null) break;
            }
            s_parameterless[(type, name)] = found;
            return found;
        }

        // A method of that name taking the value as its one parameter, else one taking none.
        internal static MethodInfo FindForValue(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
                foreach (MethodInfo m in t.GetMethods(Declared)) {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) return m;
                }
            }
            return Find(type, name);
        }

        // Calls the method; an exception is logged.
        internal static object Call(object target, MethodInfo method, object[] args = null)
        {
            try {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            } catch (Exception e) {
                Debug.LogException(e);
                return null;
            }
        }

        // Sends a message if the behaviour's type has it.
        internal static void Send(MonoBehaviour mb, string name)
        {
            MethodInfo method = Find(mb.GetType(), name);
            if (method != null) Call(mb, method);
        }
    }

    // Invoke and InvokeRepeating calls waiting for their time (scaled). They go on while the object is
    // inactive, as in Unity, and end when it is destroyed.
    internal static class Invokes
    {
        sealed class Entry
        {
            public MonoBehaviour owner;
            public string name;
            public MethodInfo method;
            public float time;
            public float repeatRate;
            public bool cancelled;
        }

        static readonly List<Entry> s_entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string name, float time, float repeatRate)
        {
            MethodInfo method = Messages.Find(owner.GetType(), name);
            if (method == null) {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + name + " couldn't be called.");
                return;
            }
            s_entries.Add(new Entry { owner = owner, name = name, method = method, time = Time.time + time, repeatRate = repeatRate });
        }

        internal static void Cancel(MonoBehaviour owner, string name)
        {
            foreach (Entry e in s_entries) {
                if (e.owner == owner && (name == null || e.name == name)) e.cancelled = true;
            }
        }

        internal static bool IsInvoking(MonoBehaviour owner, string name)
        {
            foreach (Entry e in s_entries) {
                if (!e.cancelled && e.owner == owner && (name == null || e.name == name)) return true;
            }
            return false;
        }

        internal static void Run()
        {
            int count = s_entries.Count;
            for (int i = 0; i < count; i++) {
                Entry e = s_entries[i];
                if (e.cancelled) continue;
                if (!Object.IsAlive(e.owner)) {
                    e.cancelled = true;
                    continue;
                }
                if (Time.time < e.time) continue;
                if (e.repeatRate > 0f) e.time += e.repeatRate;
                else if (e.repeatRate < 0f) e.cancelled = true;
                Messages.Call(e.owner, e.method);
            }
            s_entries.RemoveAll(e => e.cancelled);
        }

        internal static void Clear() { s_entries.Clear(); }
    }
}
