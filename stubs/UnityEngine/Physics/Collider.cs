// Stand-in for UnityEngine.Collider and its shapes (BoxCollider, SphereCollider, CapsuleCollider, MeshCollider):
// world bounds, an oriented box for contacts, and ray tests against the shape itself.
using System;

namespace UnityEngine
{
    public abstract partial class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        protected Collider() { PhysicsWorld.Ensure(); }

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The Rigidbody on this object or the nearest parent holding one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.m_Parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>World axis-aligned box; empty while the collider is disabled or its object inactive, as in Unity.</summary>
        public Bounds bounds { get { return IsLive ? WorldBounds() : new Bounds(); } }

        internal bool IsLive { get { return m_Enabled && !m_Destroyed && gameObject != null && gameObject.activeInHierarchy; } }

        /// <summary>The ray against this collider only (none while it is disabled).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!IsLive || !RayTest(ray.origin, ray.direction, out float d, out Vector3 n) || d > maxDistance) return false;
            hitInfo = new RaycastHit { m_Collider = this, m_Point = ray.GetPoint(d), m_Normal = n, m_Distance = d };
            return true;
        }

        /// <summary>The shape as a world box (center, rotation, half size in world units).</summary>
        internal abstract PhysicsWorld.Box WorldBox();
        internal virtual Bounds WorldBounds() { return WorldBox().Bounds; }
        /// <summary>Ray (unit direction) against the shape; no hit when the origin is inside, as in Unity.</summary>
        internal abstract bool RayTest(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal);

        internal PhysicsWorld.Box LocalBox(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 h = Vector3.Scale(t.lossyScale, size * 0.5f);
            return new PhysicsWorld.Box(t.TransformPoint(center), t.rotation, new Vector3(Math.Abs(h.x), Math.Abs(h.y), Math.Abs(h.z)));
        }
    }

    public partial class BoxCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override PhysicsWorld.Box WorldBox() { return LocalBox(m_Center, m_Size); }
        internal override bool RayTest(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            return WorldBox().Ray(origin, direction, out distance, out normal);
        }
    }

    public partial class SphereCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        void World(out Vector3 c, out float r)
        {
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(m_Center);
            r = Math.Abs(m_Radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override PhysicsWorld.Box WorldBox()
        {
            World(out Vector3 c, out float r);
            return new PhysicsWorld.Box(c, Quaternion.identity, new Vector3(r, r, r));
        }
        internal override bool RayTest(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            World(out Vector3 c, out float r);
            return PhysicsWorld.RaySphere(c, r, origin, direction, out distance, out normal);
        }
    }

    /// <summary>Radius, height and direction (0 X, 1 Y, 2 Z) are kept as fields an asset file may set.</summary>
    public partial class CapsuleCollider : Collider
    {
        Vector3 m_Center = Vector3.zero;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        /// <summary>
        /// Unity's CapsuleCollider also has public radius, height and direction properties. This
        /// stub has only center, so scripts cannot read or change the other three, and Segment and
        /// WorldBox use whatever the fields hold.
        /// </summary>
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            int d = m_Direction >= 0 && m_Direction <= 2 ? m_Direction : 1;
            r = Math.Abs(m_Radius) * Math.Max(Math.Abs(s[(d + 1) % 3]), Math.Abs(s[(d + 2) % 3]));
            float half = Math.Max(Math.Abs(m_Height * s[d]) * 0.5f - r, 0f);
            Vector3 axis = Vector3.zero;
            axis[d] = half;
            axis = t.rotation * axis;
            Vector3 c = t.TransformPoint(m_Center);
            a = c - axis;
            b = c + axis;
        }

        internal override PhysicsWorld.Box WorldBox()
        {
            int d = m_Direction >= 0 && m_Direction <= 2 ? m_Direction : 1;
            Vector3 size = new Vector3(m_Radius * 2f, m_Radius * 2f, m_Radius * 2f);
            size[d] = Math.Max(m_Height, m_Radius * 2f);
            return LocalBox(m_Center, size);
        }
        internal override Bounds WorldBounds()
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            var bounds = new Bounds();
            bounds.SetMinMax(Vector3.Min(a, b) - new Vector3(r, r, r), Vector3.Max(a, b) + new Vector3(r, r, r));
            return bounds;
        }
        internal override bool RayTest(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            return PhysicsWorld.RayCapsule(a, b, r, origin, direction, out distance, out normal);
        }
    }

    /// <summary>No mesh is kept: the shape is a box (fields m_Center, m_Size; a unit cube by default).</summary>
    public partial class MeshCollider : Collider
    {
        /// <summary>
        /// Unity's MeshCollider has no center or size and takes its shape from sharedMesh. Here
        /// bounds and ray hits follow this box whatever mesh the object carries, and the box cannot
        /// be resized from code because these fields have no properties.
        /// </summary>
        Vector3 m_Center = Vector3.zero;
        Vector3 m_Size = Vector3.one;

        internal override PhysicsWorld.Box WorldBox() { return LocalBox(m_Center, m_Size); }
        internal override bool RayTest(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
        {
            return WorldBox().Ray(origin, direction, out distance, out normal);
        }
    }
}
