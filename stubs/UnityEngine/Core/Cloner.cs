// Stand-in for the Unity engine (UnityEngine): Instantiate. A GameObject is copied with its children and
// components. Fields of game components are copied the way Unity serializes them (public or
// [SerializeField] fields of serializable types; lists and arrays copied; [Serializable] classes copied by
// value; references to objects inside the copied hierarchy pointed at their copies, others kept); other
// fields keep the values their initializers give. Stand-in components (types of this assembly) copy all
// their state. Awake and OnEnable run once the whole copy is made.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        const int MaxDepth = 10;
        static readonly Assembly s_engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_componentFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_allFields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Transform parent, bool hasParent, bool worldStays,
                                           bool setPose, Vector3 position, Quaternion rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.m_gameObject;
            if (source is null) {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root;
            PlayerLoop.BeginDefer();
            try {
                bool underParent = hasParent && parent is not null;
                SceneData scene = underParent ? parent.m_gameObject.m_scene : SceneManager.TargetScene;
                bool isAsset = underParent && parent.m_gameObject.m_isAsset;
                root = CopyTree(source, scene, isAsset, map, pairs);
                root.name = source.name + "(Clone)";
                foreach (KeyValuePair<Component, Component> pair in pairs) CopyComponent(pair.Key, pair.Value, map);

                Transform from = source.m_transform, to = root.m_transform;
                if (!underParent || worldStays) {
                    to.m_localPosition = from.position;
                    to.m_localRotation = from.rotation;
                    to.m_localScale = from.lossyScale;
                }
                if (underParent) to.SetParent(parent, worldStays);
                if (setPose) {
                    to.position = position;
                    to.rotation = rotation;
                }
                PlayerLoop.RefreshTree(root);
            } finally {
                PlayerLoop.EndDefer();
            }
            return (Object)map[original];
        }

        static GameObject CopyTree(GameObject source, SceneData scene, bool isAsset, Dictionary<object, object> map,
                                   List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject copy = new GameObject(source.name, scene, isAsset);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_activeSelf = source.m_activeSelf;
            map[source] = copy;

            Transform from = source.m_transform;
            if (from is RectTransform fromRect) {
                copy.AddComponentWithRequirements(typeof(RectTransform));
                ((RectTransform)copy.m_transform).sizeDelta = fromRect.sizeDelta;
            }
            Transform to = copy.m_transform;
            to.m_localPosition = from.m_localPosition;
            to.m_localRotation = from.m_localRotation;
            to.m_localScale = from.m_localScale;
            map[from] = to;

            foreach (Component c in source.m_components) {
                if (c is Transform || c.m_destroyed) continue;
                Component cc = copy.AttachComponent(c.GetType());
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in from.m_children) {
                if (child.m_destroyed) continue;
                GameObject childCopy = CopyTree(child.m_gameObject, scene, isAsset, map, pairs);
                childCopy.m_transform.m_parent = to;
                to.m_children.Add(childCopy.m_transform);
            }
            return copy;
        }

        static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).m_enabled = b.m_enabled;
            foreach (FieldInfo f in ComponentFields(from.GetType())) {
                object value = f.GetValue(from);
                f.SetValue(to, f.DeclaringType.Assembly == s_engine ? CopyState(value, map, 0) : CopySerialized(value, map, 0));
            }
        }

        // The fields below the engine's base classes: all of them on stand-in types, the serialized
        // ones on game types.
        static FieldInfo[] ComponentFields(Type type)
        {
            if (s_componentFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(Declared)) {
                    if (t.Assembly == s_engine ? !NotSerialized(f) : IsSerialized(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_componentFields[type] = fields;
            return fields;
        }

        // Unity's rule: public or [SerializeField], not [NonSerialized], not readonly, of a serializable type.
        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || NotSerialized(f)) return false;
            if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
            return IsSerializableType(f.FieldType);
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            if (t.Assembly == s_engine) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.ContainsGenericParameters;
        }

        static bool NotSerialized(FieldInfo f) { return f.IsDefined(typeof(NonSerializedAttribute), false); }

        static bool IsSerializableElement(Type t)
        {
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))) return false;
            return IsSerializableType(t);
        }

        static object Remap(Object o, Dictionary<object, object> map)
        {
            return map.TryGetValue(o, out object mapped) ? mapped : o;
        }

        // A value of a serialized field: copied as Unity's serialization would.
        static object CopySerialized(object value, Dictionary<object, object> map, int depth)
        {
            // Null stays null here, whereas Unity's serializer gives the copy an empty array or
            // list, or a new instance of a [Serializable] class, in place of null.
            if (value == null) return null;
            if (value is Object o) return Remap(o, map);
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (t.Assembly == s_engine) return CopyState(value, map, depth);
            if (depth >= MaxDepth) return null;
            if (value is Array array) {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopySerialized(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CopySerialized(item, map, depth + 1));
                return copy;
            }
            object result = t.IsValueType ? value : NewInstance(t);
            foreach (FieldInfo f in SerializedFields(t)) f.SetValue(result, CopySerialized(f.GetValue(value), map, depth + 1));
            return result;
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_serializedFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(Declared)) {
                    if (IsSerialized(f)) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_serializedFields[type] = fields;
            return fields;
        }

        // A value held by a stand-in type: engine objects remapped, collections and stand-in classes
        // copied, anything else shared.
        static object CopyState(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return Remap(o, map);
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Delegate) return value;
            if (!t.IsValueType && map.TryGetValue(value, out object done)) return done;
            if (depth >= MaxDepth) return value;
            if (value is Array array && t.GetArrayRank() == 1) {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyState(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                IList copy = (IList)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (object item in (IList)value) copy.Add(CopyState(item, map, depth + 1));
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                map[value] = copy;
                foreach (DictionaryEntry e in (IDictionary)value) copy[CopyState(e.Key, map, depth + 1)] = CopyState(e.Value, map, depth + 1);
                return copy;
            }
            if (t.Assembly != s_engine || (t.IsValueType && !HoldsReferences(t))) return value;
            object result = t.IsValueType ? value : NewInstance(t);
            if (!t.IsValueType) map[value] = result;
            foreach (FieldInfo f in AllFields(t)) f.SetValue(result, CopyState(f.GetValue(value), map, depth + 1));
            return result;
        }

        static readonly Dictionary<Type, bool> s_holdsReferences = new Dictionary<Type, bool>();

        // Whether a struct has a field that is not a number, a bool or an enum (directly or in a struct).
        static bool HoldsReferences(Type type)
        {
            if (s_holdsReferences.TryGetValue(type, out bool holds)) return holds;
            s_holdsReferences[type] = false;
            foreach (FieldInfo f in AllFields(type)) {
                Type ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum) continue;
                if (!ft.IsValueType || HoldsReferences(ft)) {
                    holds = true;
                    break;
                }
            }
            s_holdsReferences[type] = holds;
            return holds;
        }

        static FieldInfo[] AllFields(Type type)
        {
            if (s_allFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) {
                foreach (FieldInfo f in t.GetFields(Declared)) {
                    if (!NotSerialized(f) && !f.IsLiteral) list.Add(f);
                }
            }
            fields = list.ToArray();
            s_allFields[type] = fields;
            return fields;
        }

        // With its constructor (so non-copied fields keep their initializers) when it has one.
        static object NewInstance(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }
    }
}
