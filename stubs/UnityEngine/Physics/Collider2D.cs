// Stand-in for the Unity engine (UnityEngine): 2D colliders. They keep their shapes; bounds, OverlapPoint and
// IsTouching are computed from the shape and the transform (IsTouching = world bounds overlap).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        // The shape's outline in world space (used for bounds).
        internal virtual IEnumerable<Vector2> WorldPoints() { yield return (Vector2)transform.TransformPoint(m_Offset); }
        internal virtual bool ContainsWorld(Vector2 p) { return false; }

        public Bounds bounds
        {
            get
            {
                if (!isActiveAndEnabled) return new Bounds();
                bool first = true; Vector2 min = Vector2.zero, max = Vector2.zero;
                foreach (Vector2 p in WorldPoints())
                {
                    if (first) { min = max = p; first = false; }
                    else { min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y)); max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y)); }
                }
                float z = transform.position.z;
                Bounds b = new Bounds();
                b.SetMinMax(new Vector3(min.x, min.y, z), new Vector3(max.x, max.y, z));
                return b;
            }
        }

        public bool OverlapPoint(Vector2 point) { return isActiveAndEnabled && ContainsWorld(point); }

        public bool IsTouching(Collider2D collider)
        {
            if (collider == null || collider == this || !isActiveAndEnabled || !collider.isActiveAndEnabled) return false;
            Bounds a = bounds, b = collider.bounds;
            // Only the world boxes are compared, so shapes can count as touching while apart.
            // Circles of radius 1 at (0,0) and (1.8,1.8) have overlapping boxes and give true
            // here, though their centres are about 2.55 apart, more than 2. Unity, which uses the
            // contacts of the physics step, reports false.
            return a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }

        internal override IEnumerable<Vector2> WorldPoints()
        {
            Vector2 h = m_Size * 0.5f;
            yield return (Vector2)transform.TransformPoint(offset + new Vector2(-h.x, -h.y));
            yield return (Vector2)transform.TransformPoint(offset + new Vector2(h.x, -h.y));
            yield return (Vector2)transform.TransformPoint(offset + new Vector2(h.x, h.y));
            yield return (Vector2)transform.TransformPoint(offset + new Vector2(-h.x, h.y));
        }
        internal override bool ContainsWorld(Vector2 p)
        {
            Vector2 l = (Vector2)transform.InverseTransformPoint(p) - offset;
            return Mathf.Abs(l.x) <= Mathf.Abs(m_Size.x) * 0.5f && Mathf.Abs(l.y) <= Mathf.Abs(m_Size.y) * 0.5f;
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        float WorldRadius() { Vector3 s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        internal override IEnumerable<Vector2> WorldPoints()
        {
            Vector2 c = transform.TransformPoint(offset); float r = WorldRadius();
            yield return c - new Vector2(r, r);
            yield return c + new Vector2(r, r);
        }
        internal override bool ContainsWorld(Vector2 p)
        {
            float r = WorldRadius();
            return (p - (Vector2)transform.TransformPoint(offset)).sqrMagnitude <= r * r;
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = new Vector2[0];

        public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }

        internal override IEnumerable<Vector2> WorldPoints()
        {
            foreach (Vector2 p in m_Points) yield return (Vector2)transform.TransformPoint(offset + p);
        }
        internal override bool ContainsWorld(Vector2 p)
        {
            Vector2 l = (Vector2)transform.InverseTransformPoint(p) - offset;
            bool inside = false;
            for (int i = 0, j = m_Points.Length - 1; i < m_Points.Length; j = i++)
            {
                Vector2 a = m_Points[i], b = m_Points[j];
                if ((a.y > l.y) != (b.y > l.y) && l.x < (b.x - a.x) * (l.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }
    }

    public class EdgeCollider2D : Collider2D
    {
        [SerializeField] Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points { get { return (Vector2[])m_Points.Clone(); } set { m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; } }

        internal override IEnumerable<Vector2> WorldPoints()
        {
            foreach (Vector2 p in m_Points) yield return (Vector2)transform.TransformPoint(offset + p);
        }
    }

    public class PlatformEffector2D : Behaviour
    {
        [SerializeField] bool m_UseOneWay = true;

        public bool useOneWay { get { return m_UseOneWay; } set { m_UseOneWay = value; } }
    }
}
