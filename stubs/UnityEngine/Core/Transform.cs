// Stand-in for Unity's Transform (UnityEngine).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 m_pos;
        internal Quaternion m_rot = Quaternion.identity;
        internal Vector3 m_scale = Vector3.one;

        public bool hasChanged { get; set; } = true;
        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform != null) t = t.parentTransform;
                return t;
            }
        }

        public Vector3 localPosition { get { return m_pos; } set { m_pos = value; Changed(); } }
        public Quaternion localRotation { get { return m_rot; } set { m_rot = value; Changed(); } }
        public Vector3 localScale { get { return m_scale; } set { m_scale = value; Changed(); } }

        public Vector3 position
        {
            get { return parentTransform == null ? m_pos : parentTransform.TransformPoint(m_pos); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? m_rot : parentTransform.rotation * m_rot; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, LossyScale()); } }

        public Vector3 lossyScale { get { return LossyScale(); } }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
            {
                if (t == p) return true;
            }
            return false;
        }

        private Vector3 LossyScale()
        {
            Vector3 p = parentTransform == null ? Vector3.one : parentTransform.LossyScale();
            return new Vector3(p.x * m_scale.x, p.y * m_scale.y, p.z * m_scale.z);
        }

        private static Vector3 Divide(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);
        }

        private void Changed()
        {
            hasChanged = true;
            foreach (Transform c in children) c.Changed();
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_rot * new Vector3(p.x * m_scale.x, p.y * m_scale.y, p.z * m_scale.z) + m_pos;
            return parentTransform == null ? v : parentTransform.TransformPoint(v);
        }

        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(m_rot) * (v - m_pos), m_scale);
        }

        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 w = parentTransform == null ? v : parentTransform.InverseTransformVector(v);
            return Divide(Quaternion.Inverse(m_rot) * w, m_scale);
        }

        public void Rotate(Vector3 eulers) { localRotation = m_rot * Quaternion.Euler(eulers); }
        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }
        public void Rotate(Vector3 axis, float angle) { localRotation = m_rot * Quaternion.AngleAxis(angle, axis); }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            for (Transform a = p; a != null; a = a.parentTransform)
            {
                if (a == this) return;
            }
            Vector3 wp = position, ws = LossyScale();
            Quaternion wr = rotation;
            go.ChangeActivation(() =>
            {
                parentTransform?.children.Remove(this);
                parentTransform = p;
                p?.children.Add(this);
                if (worldPositionStays)
                {
                    m_pos = p == null ? wp : p.InverseTransformPoint(wp);
                    m_rot = p == null ? wr : Quaternion.Inverse(p.rotation) * wr;
                    m_scale = p == null ? ws : Divide(ws, p.LossyScale());
                }
            });
            Changed();
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children)
                {
                    if (c.name == part)
                    {
                        next = c;
                        break;
                    }
                }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string n) { return Find(n); }
        /// <summary>
        /// An index outside 0..childCount-1 throws ArgumentOutOfRangeException from the list here,
        /// while Unity throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) { return children[index]; }
        /// <summary>
        /// This walks a copy of the child list taken at the call, so reparenting children inside a
        /// foreach still visits each original child. Unity's enumerator reads the live children by
        /// index and can skip some.
        /// </summary>
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        private List<Transform> Siblings()
        {
            if (parentTransform != null) return parentTransform.children;
            var roots = new List<Transform>();
            foreach (GameObject g in Engine.objects)
            {
                if (g.transform.parentTransform == null) roots.Add(g.transform);
            }
            return roots;
        }

        public int GetSiblingIndex() { return Siblings().IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = Siblings();
            list.Remove(this);
            int i = Mathf.Clamp(index, 0, list.Count);
            if (parentTransform != null)
            {
                list.Insert(i, this);
                return;
            }
            Engine.objects.Remove(go);
            Engine.objects.Insert(i < list.Count ? Engine.objects.IndexOf(list[i].go) : Engine.objects.Count, go);
        }
    }
}
