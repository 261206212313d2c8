// Stand-in for the Unity engine (UnityEngine): Transform, composed for real through its parents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 mPos = Vector3.zero, mScale = Vector3.one;
        Quaternion mRot = Quaternion.identity;

        public Vector3 localPosition { get { return mPos; } set { mPos = value; } }
        public Quaternion localRotation { get { return mRot; } set { mRot = value; } }
        public Vector3 localScale { get { return mScale; } set { mScale = value; } }
        public Vector3 localEulerAngles { get { return mRot.eulerAngles; } set { mRot = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent is null ? mPos : m_Parent.TransformPoint(mPos); }
            set { mPos = m_Parent is null ? value : m_Parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_Parent is null ? mRot : m_Parent.rotation * mRot; }
            set { mRot = m_Parent is null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return m_Parent is null ? mScale : Vector3.Scale(m_Parent.lossyScale, mScale); } }

        public Matrix4x4 localToWorldMatrix
        {
            get { var m = Matrix4x4.TRS(mPos, mRot, mScale); return m_Parent is null ? m : m_Parent.localToWorldMatrix * m; }
        }
        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = mPos + mRot * Vector3.Scale(mScale, p);
            return m_Parent is null ? v : m_Parent.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (!(m_Parent is null)) p = m_Parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(mRot) * (p - mPos), mScale);
        }
        public Vector3 TransformVector(Vector3 v)
        {
            v = mRot * Vector3.Scale(mScale, v);
            return m_Parent is null ? v : m_Parent.TransformVector(v);
        }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
        public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
        static Vector3 Div(Vector3 a, Vector3 s)
        {
            return new Vector3(s.x == 0f ? 0f : a.x / s.x, s.y == 0f ? 0f : a.y / s.y, s.z == 0f ? 0f : a.z / s.z);
        }

        public void Rotate(Vector3 euler) { Rotate(euler, Space.Self); }
        public void Rotate(Vector3 euler, Space relativeTo) { Apply(Quaternion.Euler(euler), relativeTo); }
        public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            float h = angle * Mathf.Deg2Rad * 0.5f, s = Mathf.Sin(h);
            var a = axis.normalized;
            Apply(new Quaternion(a.x * s, a.y * s, a.z * s, Mathf.Cos(h)), relativeTo);
        }
        void Apply(Quaternion q, Space relativeTo)
        {
            if (relativeTo == Space.Self) mRot = mRot * q;
            else rotation = q * rotation;
        }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { var t = this; while (!(t.m_Parent is null)) t = t.m_Parent; return t; } }
        public int childCount { get { return m_Children.Count; } }
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) { return m_Children[index]; }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_Parent)) return;
            for (var t = p; !(t is null); t = t.m_Parent) if (ReferenceEquals(t, this)) return;
            Vector3 wp = position, ws = lossyScale; Quaternion wr = rotation;
            if (!(m_Parent is null)) m_Parent.m_Children.Remove(this);
            m_Parent = p;
            if (!(p is null)) p.m_Children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                mScale = m_Parent is null ? ws : Div(ws, m_Parent.lossyScale);
            }
            if (!m_GameObject.m_IsAsset) Engine.Refresh(m_GameObject);
        }
        public void SetAsFirstSibling()
        {
            if (!(m_Parent is null)) { m_Parent.m_Children.Remove(this); m_Parent.m_Children.Insert(0, this); }
            else if (!m_GameObject.m_IsAsset && Engine.sObjects.Remove(m_GameObject)) Engine.sObjects.Insert(0, m_GameObject);
        }
        public int GetSiblingIndex()
        {
            if (!(m_Parent is null)) return m_Parent.m_Children.IndexOf(this);
            if (m_GameObject.m_IsAsset) return 0;
            int i = 0;
            foreach (var go in Engine.sObjects) { if (ReferenceEquals(go, m_GameObject)) break; if (go.m_Transform.m_Parent is null) i++; }
            return i;
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_Children) if (c.m_GameObject.m_Name == part) { next = c; break; }
                if (next is null) return null;
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
    }
}
