// Stand-in for the Unity engine (UnityEngine): Physics2D queries. No simulation: casts find nothing; overlap
// queries test the active colliders of the asked layers by their world bounds.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return new RaycastHit2D(); }
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return new RaycastHit2D[0]; }
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) { return new RaycastHit2D(); }
        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) { return new RaycastHit2D[0]; }
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return new RaycastHit2D(); }
        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) { return new RaycastHit2D(); }
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) { return OverlapCircleAll(point, radius, layerMask).FirstOrDefault(); }
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
        {
            // Only each collider's world box is tested, not its shape. A circle collider of radius
            // 1 centred at (1.5,1.5) has box min (0.5,0.5), which is squared distance 0.5 from the
            // origin, so a query of radius 1 at the origin returns it. The two circles are about
            // 2.12 apart, more than 2, so Unity would return nothing.
            return Overlapping(layerMask, b => (point - new Vector2(Mathf.Clamp(point.x, b.min.x, b.max.x), Mathf.Clamp(point.y, b.min.y, b.max.y))).sqrMagnitude <= radius * radius);
        }
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers) { return OverlapAreaAll(pointA, pointB, layerMask).FirstOrDefault(); }
        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            Vector2 min = new Vector2(Mathf.Min(pointA.x, pointB.x), Mathf.Min(pointA.y, pointB.y));
            Vector2 max = new Vector2(Mathf.Max(pointA.x, pointB.x), Mathf.Max(pointA.y, pointB.y));
            return Overlapping(layerMask, b => b.min.x <= max.x && min.x <= b.max.x && b.min.y <= max.y && min.y <= b.max.y);
        }

        static Collider2D[] Overlapping(int layerMask, Func<Bounds, bool> overlaps)
        {
            return Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && overlaps(c.bounds)).ToArray();
        }
    }

    public struct RaycastHit2D
    {
        Vector2 m_Point, m_Normal;
        float m_Distance, m_Fraction;

        public Collider2D collider { get; private set; }
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public float fraction { get { return m_Fraction; } set { m_Fraction = value; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct ContactPoint2D
    {
        Vector2 m_Point, m_Normal;

        // Stand-in hook: the host or a test builds the contacts of a collision it sends.
        public ContactPoint2D(Vector2 point, Vector2 normal) { m_Point = point; m_Normal = normal; }

        public Vector2 point { get { return m_Point; } }
        public Vector2 normal { get { return m_Normal; } }
    }

    public class Collision2D
    {
        Collider2D m_Collider;
        ContactPoint2D[] m_Contacts;

        // Stand-in hook: the host or a test builds the collision it sends with OnCollisionEnter2D etc.
        public Collision2D(Collider2D collider, params ContactPoint2D[] contacts)
        {
            m_Collider = collider; m_Contacts = contacts ?? new ContactPoint2D[0];
        }

        public Collider2D collider { get { return m_Collider; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public ContactPoint2D[] contacts { get { return m_Contacts; } }
    }
}
