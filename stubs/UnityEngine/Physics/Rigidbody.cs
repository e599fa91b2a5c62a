// Stand-in for UnityEngine.Rigidbody: velocity, gravity, drag, kinematic switch, sleeping and AddForce;
// PhysicsWorld moves non-kinematic bodies each frame and stops them on colliders.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public partial class Rigidbody : Component
    {
        internal Vector3 m_Velocity = Vector3.zero;
        internal Vector3 m_AngularVelocity = Vector3.zero;
        internal float m_Mass = 1f;
        internal float m_Drag;
        internal float m_AngularDrag = 0.05f;
        internal bool m_UseGravity = true;
        internal bool m_IsKinematic;
        internal bool m_Sleeping;
        internal float m_SleepTimer;
        internal Vector3 m_LastPosition;
        internal bool m_HasLastPosition;
        internal Vector3 m_ImpactVelocity;

        public Rigidbody() { PhysicsWorld.Ensure(); }

        public Vector3 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; if (value != Vector3.zero) WakeUp(); }
        }
        public Vector3 angularVelocity
        {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = value; if (value != Vector3.zero) WakeUp(); }
        }
        public float drag { get { return m_Drag; } set { m_Drag = value; } }
        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set
            {
                if (m_IsKinematic == value) return;
                m_IsKinematic = value;
                m_HasLastPosition = false;
                WakeUp();
            }
        }
        public Vector3 position { get { return transform.position; } }

        public bool IsSleeping() { return m_Sleeping; }
        public void WakeUp() { m_Sleeping = false; m_SleepTimer = 0f; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            // Force and Acceleration scale by the frame's deltaTime, and by fixedDeltaTime only
            // when deltaTime is zero. The velocity changes at once, whereas Unity applies forces
            // over the next fixedDeltaTime step.
            float dt = Time.deltaTime > 0f ? Time.deltaTime : Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: m_Velocity += force * (dt / m_Mass); break;
                case ForceMode.Acceleration: m_Velocity += force * dt; break;
                case ForceMode.Impulse: m_Velocity += force / m_Mass; break;
                default: m_Velocity += force; break;
            }
            WakeUp();
        }
    }
}
