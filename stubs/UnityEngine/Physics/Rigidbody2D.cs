// Stand-in for the Unity engine (UnityEngine): Rigidbody2D. No simulation: it keeps velocity, the forces
// added (totalForce/totalTorque) and its settings; position and MovePosition act on the transform.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D { FreezeRotation = 4 }
    public enum RigidbodyInterpolation2D { Interpolate = 1 }
    public enum CollisionDetectionMode2D { Continuous = 1 }
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Rigidbody2D : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_LinearDrag;
        [SerializeField] float m_GravityScale = 1f;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] RigidbodyConstraints2D m_Constraints;
        [SerializeField] RigidbodyInterpolation2D m_Interpolate;
        [SerializeField] CollisionDetectionMode2D m_CollisionDetection;
        Vector2 m_Velocity;
        float m_AngularVelocity;
        int m_WakeFrame = -1;

        public float mass { get { return m_Mass; } set { m_Mass = value; } }
        public float drag { get { return m_LinearDrag; } set { m_LinearDrag = value; } }
        public float gravityScale { get { return m_GravityScale; } set { m_GravityScale = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public RigidbodyConstraints2D constraints { get { return m_Constraints; } set { m_Constraints = value; } }
        public RigidbodyInterpolation2D interpolation { get { return m_Interpolate; } set { m_Interpolate = value; } }
        public CollisionDetectionMode2D collisionDetectionMode { get { return m_CollisionDetection; } set { m_CollisionDetection = value; } }

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; WakeUp(); } }
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; WakeUp(); } }
        public Vector2 totalForce { get; set; }
        public float totalTorque { get; set; }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position) { this.position = position; WakeUp(); }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) m_Velocity += force / m_Mass; else totalForce += force;
            WakeUp();
        }
        public void AddForceAtPosition(Vector2 force, Vector2 position, ForceMode2D mode = ForceMode2D.Force)
        {
            AddForce(force, mode);
            Vector2 r = position - this.position;
            // The torque arm is measured from the transform position, while Unity measures it from
            // the body's world centre of mass, so results differ when that centre is offset.
            AddTorque(r.x * force.y - r.y * force.x, mode);
        }
        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            // An impulse torque changes angular velocity by torque divided by mass, while Unity
            // divides by the body's rotational inertia. Torque 2 on mass 1 gives 2 here whatever
            // the shape.
            if (mode == ForceMode2D.Impulse) m_AngularVelocity += torque / m_Mass; else totalTorque += torque;
            WakeUp();
        }

        public void WakeUp() { m_WakeFrame = Time.frameCount; }
        // Asleep once at rest, from the frame after anything last woke it.
        public bool IsSleeping()
        {
            return Time.frameCount != m_WakeFrame && m_Velocity.sqrMagnitude < 1E-06f && Mathf.Abs(m_AngularVelocity) < 1E-04f;
        }
    }
}
