// Stand-in for the Unity engine (UnityEngine): Object, the base of every engine object: name, instance
// id, Destroy/DestroyImmediate/Instantiate/DontDestroyOnLoad/FindObject(s)OfType, and Unity's rule that
// a destroyed object compares equal to null and is false as a bool.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;

        internal int m_id = ++s_nextId;
        internal bool m_destroyed;
        string m_name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value; }

        public int GetInstanceID() { return m_id; }

        public override string ToString()
        {
            return IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        }

        internal static bool IsAlive(Object o) { return !ReferenceEquals(o, null) && !o.m_destroyed; }

        // A copy of a plain engine object (not a GameObject or a component) for Instantiate.
        internal Object ShallowCopy()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_id = ++s_nextId;
            copy.m_destroyed = false;
            return copy;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return IsAlive(o); }

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object)) return false;
            return this == (Object)other;
        }

        public override int GetHashCode() { return m_id; }

        // Destroyed at the end of the frame, or once t seconds of scaled time have passed.
        public static void Destroy(Object obj, float t = 0f) { PlayerLoop.Destroy(obj, t); }

        public static void DestroyImmediate(Object obj) { PlayerLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target) { SceneManagement.SceneManager.KeepOnLoad(target); }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, true, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Instantiate(original, null, false, true, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, true, false, false, default(Vector3), default(Quaternion));
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Cloner.Instantiate(original, parent, true, instantiateInWorldSpace, false, default(Vector3), default(Quaternion));
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] found = FindObjectsOfType<T>();
            return found.Length > 0 ? found[0] : null;
        }

        // Live objects in loaded scenes (those kept by DontDestroyOnLoad too), on active GameObjects only.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            List<GameObject> live = PlayerLoop.liveGameObjects;
            int count = live.Count;
            for (int i = 0; i < count; i++) {
                GameObject go = live[i];
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (go is T asT) {
                    found.Add(asT);
                    continue;
                }
                foreach (Component c in go.m_components) {
                    if (!c.m_destroyed && c is T t) found.Add(t);
                }
            }
            return found.ToArray();
        }
    }
}
