// Stand-in for the Unity engine (UnityEngine): GameObject, the holder of a Transform and components:
// activity, tag, layer, AddComponent (with what [RequireComponent] names), GetComponent(s), Find,
// FindWithTag and SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        internal bool m_beingDestroyed;
        internal SceneData m_scene;
        string m_tag = "Untagged";

        public GameObject(string name) : this(name, SceneManager.TargetScene, false) { }

        internal GameObject(string name, SceneData scene, bool isAsset)
        {
            this.name = name;
            m_scene = scene;
            m_isAsset = isAsset;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            PlayerLoop.Register(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return m_transform; } }

        public string tag
        {
            get { return m_tag; }
            // Any string is stored here, unlike Unity, which throws a UnityException when the tag
            // is not defined in the Tag Manager.
            set { m_tag = value; }
        }

        /// <summary>
        /// Any int is kept here, unlike Unity, which rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get {
                for (Transform t = m_transform; t is not null; t = t.m_parent) {
                    if (!t.m_gameObject.m_activeSelf) return false;
                }
                return !m_destroyed;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            if (before != activeInHierarchy) PlayerLoop.RefreshTree(this);
        }

        /// <summary>
        /// An undefined tag simply gives false here, where Unity reports an error for it.
        /// </summary>
        public bool CompareTag(string tag) { return m_tag == tag; }

        public T AddComponent<T>() where T : Component { return (T)AddComponentWithRequirements(typeof(T)); }
        public Component AddComponent(Type componentType) { return AddComponentWithRequirements(componentType); }

        internal Component AddComponentWithRequirements(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform) && !(m_transform is RectTransform)) ReplaceTransformWithRect();
                return m_transform;
            }
            // Only [RequireComponent] is read: unlike Unity, nothing here checks
            // [DisallowMultipleComponent], so a second component of such a type is added.
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true)) {
                foreach (Type needed in new[] { required.m_Type0, required.m_Type1, required.m_Type2 }) {
                    if (needed == null || needed.IsAbstract || !typeof(Component).IsAssignableFrom(needed)) continue;
                    if (GetComponent(needed) == null) AddComponentWithRequirements(needed);
                }
            }
            Component added = AttachComponent(type);
            PlayerLoop.Refresh(added);
            return added;
        }

        // Adds a component of the type without requirements and without messages.
        internal Component AttachComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            PlayerLoop.Register(c);
            return c;
        }

        // Adding a RectTransform replaces the Transform, keeping its values, parent and children.
        void ReplaceTransformWithRect()
        {
            Transform old = m_transform;
            RectTransform rect = new RectTransform();
            rect.m_gameObject = this;
            rect.m_localPosition = old.m_localPosition;
            rect.m_localRotation = old.m_localRotation;
            rect.m_localScale = old.m_localScale;
            rect.m_parent = old.m_parent;
            if (old.m_parent is not null) {
                int index = old.m_parent.m_children.IndexOf(old);
                old.m_parent.m_children[index] = rect;
            }
            rect.m_children.AddRange(old.m_children);
            foreach (Transform child in rect.m_children) child.m_parent = rect;
            old.m_children.Clear();
            m_transform = rect;
            m_components[0] = rect;
            old.m_destroyed = true;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) {
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components) {
                if (!c.m_destroyed && c is T t) return t;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            AddOwn(found);
            return found.ToArray();
        }

        void AddOwn<T>(List<T> found)
        {
            foreach (Component c in m_components) {
                if (!c.m_destroyed && c is T t) found.Add(t);
            }
        }

        // Depth first, this object first; only active objects unless includeInactive.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default(T);
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in m_transform.m_children.ToArray()) {
                T found = child.m_gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            CollectInChildren(found, includeInactive);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            AddOwn(found);
            foreach (Transform child in m_transform.m_children.ToArray()) {
                child.m_gameObject.CollectInChildren(found, includeInactive);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = m_transform; t is not null; t = t.m_parent) {
                if (!t.m_gameObject.activeInHierarchy) continue;
                T found = t.m_gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            for (Transform t = m_transform; t is not null; t = t.m_parent) {
                if (includeInactive || t.m_gameObject.activeInHierarchy) t.m_gameObject.AddOwn(found);
            }
            return found.ToArray();
        }

        // Calls the named method on every MonoBehaviour of this object (active objects only).
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in m_components.ToArray()) {
                if (c.m_destroyed || !(c is MonoBehaviour mb)) continue;
                MethodInfo method = Messages.FindForValue(mb.GetType(), methodName, value);
                if (method == null) continue;
                received = true;
                Messages.Call(mb, method, method.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // An active object by name; a name with '/' is a path from an object of its first part.
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            List<GameObject> live = PlayerLoop.liveGameObjects;
            for (int i = 0; i < live.Count; i++) {
                GameObject go = live[i];
                if (go.m_destroyed || go.name != first || (rooted && go.m_transform.m_parent is not null)) continue;
                if (slash < 0) {
                    if (go.activeInHierarchy) return go;
                    continue;
                }
                Transform found = go.m_transform.Find(path.Substring(slash + 1));
                if (found != null && found.m_gameObject.activeInHierarchy) return found.m_gameObject;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            List<GameObject> live = PlayerLoop.liveGameObjects;
            for (int i = 0; i < live.Count; i++) {
                GameObject go = live[i];
                if (!go.m_destroyed && go.m_tag == tag && go.activeInHierarchy) return go;
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
    }
}
