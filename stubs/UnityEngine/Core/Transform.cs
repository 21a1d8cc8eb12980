// Stand-in for the Unity engine (UnityEngine): Transform (parent and children; local position, rotation
// and scale, with the parents' applied for the world values, a mirrored parent mirroring its children's
// world rotation) and RectTransform (a UI transform).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = new Vector3(1f, 1f, 1f);
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();

        internal Transform() { }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public int childCount { get { return m_children.Count; } }

        public Transform GetChild(int index) { return m_children[index]; }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_children.Count; i++) yield return m_children[i];
        }

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, m_parent)) return;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = m_gameObject.activeInHierarchy;

            if (m_parent is not null) m_parent.m_children.RemoveAll(t => ReferenceEquals(t, this));
            m_parent = parent;
            if (parent is not null) {
                parent.m_children.Add(this);
                SetSceneOfTree(parent.m_gameObject.m_scene, parent.m_gameObject.m_isAsset);
            }

            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent is not null ? parent.lossyScale : new Vector3(1f, 1f, 1f);
                m_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            if (wasActive != m_gameObject.activeInHierarchy) PlayerLoop.RefreshTree(m_gameObject);
        }

        internal void SetSceneOfTree(SceneData scene, bool isAsset)
        {
            m_gameObject.m_scene = scene;
            m_gameObject.m_isAsset = isAsset;
            foreach (Transform child in m_children) child.SetSceneOfTree(scene, isAsset);
        }

        static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 localPosition
        {
            get { return m_localPosition; }
            set { m_localPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return m_localRotation; }
            set { m_localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_localScale; }
            set { m_localScale = value; }
        }

        public Vector3 position
        {
            get { return m_parent is null ? m_localPosition : m_parent.LocalToWorld(m_localPosition); }
            set { m_localPosition = m_parent is null ? value : m_parent.WorldToLocal(value); }
        }

        // The world rotation is the one of the world matrix (TransformPoint) with the scale taken out: under a
        // parent whose lossy scale is negative on one axis (mirrored), a local rotation turns the other way
        // (its axis is mirrored with the parent's scale signs); the setter is the inverse.
        public Quaternion rotation
        {
            get { return m_parent is null ? m_localRotation : m_parent.rotation * Mirrored(m_localRotation, m_parent.lossyScale); }
            set { m_localRotation = m_parent is null ? value : Mirrored(Quaternion.Inverse(m_parent.rotation) * value, m_parent.lossyScale); }
        }

        // A rotation seen through a scale's signs: each axis component takes the sign of the other two scales.
        static Quaternion Mirrored(Quaternion q, Vector3 scale)
        {
            float sx = scale.x < 0f ? -1f : 1f, sy = scale.y < 0f ? -1f : 1f, sz = scale.z < 0f ? -1f : 1f;
            return new Quaternion(q.x * sy * sz, q.y * sx * sz, q.z * sx * sy, q.w);
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { m_localRotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get {
                if (m_parent is null) return m_localScale;
                Vector3 p = m_parent.lossyScale;
                return new Vector3(p.x * m_localScale.x, p.y * m_localScale.y, p.z * m_localScale.z);
            }
        }

        // A point in this transform's space to world space.
        Vector3 LocalToWorld(Vector3 point)
        {
            Vector3 scaled = new Vector3(point.x * m_localScale.x, point.y * m_localScale.y, point.z * m_localScale.z);
            Vector3 inParent = m_localPosition + m_localRotation * scaled;
            return m_parent is null ? inParent : m_parent.LocalToWorld(inParent);
        }

        Vector3 WorldToLocal(Vector3 point)
        {
            Vector3 inParent = m_parent is null ? point : m_parent.WorldToLocal(point);
            Vector3 turned = Quaternion.Inverse(m_localRotation) * (inParent - m_localPosition);
            return new Vector3(Divide(turned.x, m_localScale.x), Divide(turned.y, m_localScale.y), Divide(turned.z, m_localScale.z));
        }

        // Moves along the transform's own axes.
        public void Translate(Vector3 translation) { position += rotation * translation; }

        // Turns around an axis of the transform's own space.
        public void Rotate(Vector3 axis, float angle) { m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis); }

        // A child by name, or by a path of names separated by '/'; inactive children too.
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/')) {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in current.m_children) {
                    if (child.name == part) {
                        next = child;
                        break;
                    }
                }
                if (next is null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name) { return Find(name); }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        // Anchors and pivot at the centre: the anchored position is the local position.
        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_localPosition.x, m_localPosition.y); }
            set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return m_sizeDelta; }
            set { m_sizeDelta = value; }
        }

        public Rect rect { get { return new Rect(-m_sizeDelta.x * 0.5f, -m_sizeDelta.y * 0.5f, m_sizeDelta.x, m_sizeDelta.y); } }
    }
}
