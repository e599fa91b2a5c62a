// Stand-in for UnityEngine.Physics (gravity, Raycast, RaycastAll), RaycastHit and Collision.
// Rays test the live colliders' shapes (triggers too, as queriesHitTriggers is on by default), honouring layer masks.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        internal static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
        internal static Vector3 s_Gravity = DefaultGravity;

        public static Vector3 gravity { get { return s_Gravity; } set { PhysicsWorld.Ensure(); s_Gravity = value; } }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit> hits = Cast(ray.origin, ray.direction, maxDistance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction.normalized, maxDistance, layerMask).Count > 0;
        }

        /// <summary>
        /// Hits come back sorted nearest first because Cast sorts them, but Unity's RaycastAll
        /// returns its hits in no guaranteed order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(ray.origin, ray.direction, maxDistance, layerMask).ToArray();
        }

        /// <summary>Every hit along the ray (unit direction) within maxDistance, nearest first.</summary>
        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
            foreach (GameObject go in Engine.LiveObjects())
            {
                if ((layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    if (!(c is Collider col) || !col.enabled || col.m_Destroyed) continue;
                    if (col.RayTest(origin, direction, out float d, out Vector3 n) && d <= maxDistance)
                        hits.Add(new RaycastHit { m_Collider = col, m_Point = origin + direction * d, m_Normal = n, m_Distance = d });
                }
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        /// <summary>The hit body's transform, else the collider's (as in Unity).</summary>
        public Transform transform
        {
            get
            {
                Rigidbody rb = rigidbody;
                return rb != null ? rb.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    /// <summary>What OnCollisionEnter/Stay/Exit receive: the other collider, its body and the velocity before impact.</summary>
    public class Collision
    {
        /// <summary>
        /// Unity's Collision also gives contact points and an impulse, but this one holds only the
        /// other collider, its body and a relative velocity.
        /// </summary>
        readonly Collider m_Collider;
        readonly Rigidbody m_Rigidbody;
        readonly Vector3 m_RelativeVelocity;

        internal Collision(Collider other, Rigidbody otherBody, Vector3 relativeVelocity)
        {
            m_Collider = other;
            m_Rigidbody = otherBody;
            m_RelativeVelocity = relativeVelocity;
        }

        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Rigidbody; } }
        public GameObject gameObject { get { return m_Rigidbody != null ? m_Rigidbody.gameObject : m_Collider.gameObject; } }
        public Transform transform { get { return gameObject.transform; } }
        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
    }
}
