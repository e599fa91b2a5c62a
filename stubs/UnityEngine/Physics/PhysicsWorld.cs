// The stand-in's physics step (PhysX's part), run in Engine.BeforeUpdate: non-kinematic bodies move under gravity
// and drag and stop on colliders (swept box, friction, no bounce), sleep at rest; trigger and collision
// Enter/Stay/Exit messages go to both objects (and the bodies' objects) when shapes start or stop touching (a moving
// body's shape taken as its swept box), only where Unity sends them (a trigger with any Rigidbody, a collision with a
// non-kinematic one).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        const float Skin = 0.001f, ContactTolerance = 0.005f, SleepEnergy = 0.005f, SleepDelay = 0.4f, Friction = 0.6f;

        /// <summary>A box in world space: center, rotation and half size.</summary>
        internal struct Box
        {
            public Vector3 Center;
            public Quaternion Rotation;
            public Vector3 Half;

            public Box(Vector3 center, Quaternion rotation, Vector3 half)
            {
                Center = center;
                Rotation = rotation;
                Half = half;
            }

            public Bounds Bounds { get { return new Bounds(Center, AbsSum(Rotation, Half) * 2f); } }

            /// <summary>An axis-aligned world half size seen along this box's axes.</summary>
            public Vector3 Project(Vector3 extents) { return AbsSum(Quaternion.Inverse(Rotation), extents); }

            public bool Ray(Vector3 origin, Vector3 direction, out float distance, out Vector3 normal)
            {
                Quaternion inv = Quaternion.Inverse(Rotation);
                Vector3 d = inv * direction;
                normal = Vector3.zero;
                if (!Slab(inv * (origin - Center), d, -Half, Half, out distance, out int axis)) return false;
                Vector3 n = Vector3.zero;
                n[axis] = d[axis] > 0f ? -1f : 1f;
                normal = Rotation * n;
                return true;
            }

            public float Radius(Vector3 axis)
            {
                return Math.Abs(Vector3.Dot(Rotation * new Vector3(Half.x, 0f, 0f), axis))
                    + Math.Abs(Vector3.Dot(Rotation * new Vector3(0f, Half.y, 0f), axis))
                    + Math.Abs(Vector3.Dot(Rotation * new Vector3(0f, 0f, Half.z), axis));
            }
        }

        class Shape
        {
            public Collider Collider;
            public Rigidbody Body;
            public Box Box;
        }

        static readonly Dictionary<(Collider, Collider), bool> s_Contacts = new Dictionary<(Collider, Collider), bool>();
        static bool s_Hooked;

        static PhysicsWorld() { Engine.ResetHooks += Reset; }

        internal static void Ensure()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            Engine.BeforeUpdate += Step;
        }

        static void Reset()
        {
            s_Contacts.Clear();
            s_Hooked = false;
            Physics.s_Gravity = Physics.DefaultGravity;
        }

        static void Step()
        {
            var colliders = new List<Collider>();
            var bodies = new List<Rigidbody>();
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    if (c.m_Destroyed) continue;
                    if (c is Collider col && col.enabled) colliders.Add(col);
                    else if (c is Rigidbody rb) bodies.Add(rb);
                }
            }
            if (bodies.Count == 0 && s_Contacts.Count == 0) return;
            var shapes = new List<Shape>(colliders.Count);
            // Blocking and contacts see every collider only as the box that WorldBox gives, while
            // PhysX tests each collider's own shape.
            foreach (Collider col in colliders) shapes.Add(new Shape { Collider = col, Body = col.attachedRigidbody, Box = col.WorldBox() });
            // Bodies advance once per frame by Time.deltaTime. Unity instead steps physics by
            // Time.fixedDeltaTime, zero or more times per frame, around FixedUpdate.
            foreach (Rigidbody rb in bodies) Simulate(rb, Time.deltaTime, shapes);
            Contacts(shapes, bodies);
        }

        // ---- motion ----
        static void Simulate(Rigidbody rb, float dt, List<Shape> shapes)
        {
            Transform t = rb.transform;
            if (rb.m_IsKinematic)
            {
                Vector3 p = t.position;
                bool moved = !rb.m_HasLastPosition || (p - rb.m_LastPosition).sqrMagnitude > 1e-8f;
                rb.m_LastPosition = p;
                rb.m_HasLastPosition = true;
                rb.m_ImpactVelocity = Vector3.zero;
                if (moved) rb.WakeUp();
                else if (!rb.m_Sleeping && (rb.m_SleepTimer += dt) >= SleepDelay) rb.m_Sleeping = true;
                return;
            }
            rb.m_ImpactVelocity = rb.m_Velocity;
            if (rb.m_Sleeping || dt <= 0f) return;

            Vector3 v = rb.m_Velocity, w = rb.m_AngularVelocity;
            if (rb.m_UseGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + dt * rb.m_Drag);
            w *= 1f / (1f + dt * rb.m_AngularDrag);
            rb.m_ImpactVelocity = v;

            bool hasBox = false;
            Bounds own = default(Bounds);
            var obstacles = new List<Box>();
            foreach (Shape s in shapes)
            {
                if (s.Collider.isTrigger) continue;
                if (!ReferenceEquals(s.Body, rb)) obstacles.Add(s.Box);
                else if (hasBox) own.Encapsulate(s.Box.Bounds);
                else { own = s.Box.Bounds; hasBox = true; }
            }

            Vector3 move = v * dt;
            // A body with several colliders is swept as one axis-aligned box around all of them,
            // so its rotation does not change how it stops.
            if (hasBox)
            {
                Vector3 start = own.center, c = start, e = own.extents;
                Depenetrate(ref c, e, ref v, ref w, obstacles);
                for (int iter = 0; iter < 4 && move.sqrMagnitude > 1e-14f; iter++)
                {
                    float best = 1f;
                    bool found = false;
                    Vector3 normal = Vector3.zero;
                    foreach (Box o in obstacles)
                    {
                        Quaternion inv = Quaternion.Inverse(o.Rotation);
                        Vector3 h = o.Half + o.Project(e), d = inv * move;
                        if (Slab(inv * (c - o.Center), d, -h, h, out float hit, out int axis) && hit <= best)
                        {
                            best = hit;
                            found = true;
                            Vector3 n = Vector3.zero;
                            n[axis] = d[axis] > 0f ? -1f : 1f;
                            normal = o.Rotation * n;
                        }
                    }
                    if (!found) { c += move; break; }
                    float part = Math.Max(0f, best - Skin / move.magnitude);
                    c += move * part;
                    Vector3 rest = move * (1f - part);
                    move = rest - normal * Vector3.Dot(rest, normal);
                    Stop(ref v, ref w, normal);
                }
                t.position += c - start;
            }
            else t.position += move;

            // Spin only decays through drag and friction. Contacts never add torque here, unlike
            // in PhysX.
            if (w.sqrMagnitude > 1e-12f) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * t.rotation;
            rb.m_Velocity = v;
            rb.m_AngularVelocity = w;
            foreach (Shape s in shapes) if (ReferenceEquals(s.Body, rb)) s.Box = s.Collider.WorldBox();

            if (0.5f * (v.sqrMagnitude + w.sqrMagnitude) >= SleepEnergy) rb.m_SleepTimer = 0f;
            else if ((rb.m_SleepTimer += dt) >= SleepDelay)
            {
                rb.m_Sleeping = true;
                rb.m_Velocity = rb.m_AngularVelocity = Vector3.zero;
            }
        }

        /// <summary>Pushes the body's box (center c, half size e) out of obstacles it overlaps while its center is still
        /// outside them; deeper overlaps are left alone (the body passes through, as a scene's ignored layers would).</summary>
        static void Depenetrate(ref Vector3 c, Vector3 e, ref Vector3 v, ref Vector3 w, List<Box> obstacles)
        {
            foreach (Box o in obstacles)
            {
                Vector3 pe = o.Project(e), h = o.Half + pe, l = Quaternion.Inverse(o.Rotation) * (c - o.Center);
                int axis = -1;
                float pen = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    float p = h[i] - Math.Abs(l[i]);
                    if (p <= 0f) { axis = -1; break; }
                    if (p < pen) { pen = p; axis = i; }
                }
                if (axis < 0 || pen > pe[axis]) continue;
                Vector3 n = Vector3.zero;
                n[axis] = l[axis] >= 0f ? 1f : -1f;
                n = o.Rotation * n;
                c += n * (pen + Skin);
                Stop(ref v, ref w, n);
            }
        }

        /// <summary>Removes the velocity into a surface (no bounce) and applies Coulomb friction for that impulse.</summary>
        static void Stop(ref Vector3 v, ref Vector3 w, Vector3 normal)
        {
            float vn = Vector3.Dot(v, normal);
            if (vn >= 0f) return;
            v -= normal * vn;
            // Friction is a fixed 0.6 for every pair. Unity takes it from the colliders' physic
            // materials and their combine mode.
            float drop = Friction * -vn, speed = v.magnitude, spin = w.magnitude;
            v *= speed > drop ? (speed - drop) / speed : 0f;
            w *= spin > drop ? (spin - drop) / spin : 0f;
        }

        // ---- contacts and messages ----
        static void Contacts(List<Shape> shapes, List<Rigidbody> bodies)
        {
            var now = new Dictionary<(Collider, Collider), bool>();
            var touching = new HashSet<Rigidbody>();
            foreach (Shape a in shapes)
            {
                if (ReferenceEquals(a.Body, null)) continue;
                foreach (Shape b in shapes)
                {
                    if (ReferenceEquals(a.Body, b.Body)) continue;
                    if (!ReferenceEquals(b.Body, null) && b.Collider.GetInstanceID() < a.Collider.GetInstanceID()) continue;
                    bool trigger = a.Collider.isTrigger || b.Collider.isTrigger;
                    if (!trigger && a.Body.m_IsKinematic && (ReferenceEquals(b.Body, null) || b.Body.m_IsKinematic)) continue;
                    if (!(trigger ? Overlap(a.Box, b.Box, 0f) : Overlap(Swept(a), Swept(b), ContactTolerance))) continue;
                    now[a.Collider.GetInstanceID() < b.Collider.GetInstanceID() ? (a.Collider, b.Collider) : (b.Collider, a.Collider)] = trigger;
                    if (!trigger)
                    {
                        touching.Add(a.Body);
                        if (!ReferenceEquals(b.Body, null)) touching.Add(b.Body);
                    }
                }
            }
            foreach (Rigidbody rb in bodies)
                if (rb.m_Sleeping && !rb.m_IsKinematic && !touching.Contains(rb)) rb.WakeUp();

            var old = new Dictionary<(Collider, Collider), bool>(s_Contacts);
            s_Contacts.Clear();
            foreach (var p in now) s_Contacts[p.Key] = p.Value;
            foreach (var p in old)
                if ((!now.TryGetValue(p.Key, out bool kind) || kind != p.Value) && p.Key.Item1.IsLive && p.Key.Item2.IsLive)
                    Send(p.Key.Item1, p.Key.Item2, p.Value, "Exit");
            foreach (var p in now)
                Send(p.Key.Item1, p.Key.Item2, p.Value, old.TryGetValue(p.Key, out bool kind) && kind == p.Value ? "Stay" : "Enter");
        }

        /// <summary>A moving body's shape as the sweep moves it (its world box axis-aligned), so that a contact is seen where it stopped.</summary>
        static Box Swept(Shape s)
        {
            if (ReferenceEquals(s.Body, null) || s.Body.m_IsKinematic) return s.Box;
            Bounds b = s.Box.Bounds;
            return new Box(b.center, Quaternion.identity, b.extents);
        }

        static void Send(Collider a, Collider b, bool trigger, string phase)
        {
            Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if (phase == "Stay" && !Awake(ra) && !Awake(rb)) return;
            string name = (trigger ? "OnTrigger" : "OnCollision") + phase;
            Deliver(a, ra, trigger ? (object)b : new Collision(b, rb, Velocity(rb) - Velocity(ra)), name);
            Deliver(b, rb, trigger ? (object)a : new Collision(a, ra, Velocity(ra) - Velocity(rb)), name);
        }

        static bool Awake(Rigidbody rb) { return rb != null && !rb.m_Sleeping; }
        static Vector3 Velocity(Rigidbody rb) { return rb == null || rb.m_IsKinematic ? Vector3.zero : rb.m_ImpactVelocity; }

        /// <summary>To every MonoBehaviour on the collider's object, enabled or not (as Unity does), then on the body's object.</summary>
        static void Deliver(Collider self, Rigidbody body, object arg, string name)
        {
            if (!self.IsLive) return;
            GameObject go = self.gameObject;
            SendTo(go, name, arg);
            if (body != null && !ReferenceEquals(body.gameObject, go)) SendTo(body.gameObject, name, arg);
        }

        static void SendTo(GameObject go, string name, object arg)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (Component c in go.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed) Engine.Message(mb, name, arg);
        }

        // ---- geometry ----
        static Vector3 AbsSum(Quaternion q, Vector3 h)
        {
            Vector3 x = q * new Vector3(h.x, 0f, 0f), y = q * new Vector3(0f, h.y, 0f), z = q * new Vector3(0f, 0f, h.z);
            return new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y),
                Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
        }

        /// <summary>Separating-axis test on both boxes' face axes; touching (within tol) counts.</summary>
        internal static bool Overlap(Box a, Box b, float tol)
        {
            Vector3 d = b.Center - a.Center;
            for (int k = 0; k < 6; k++)
            {
                Vector3 axis = Vector3.zero;
                axis[k % 3] = 1f;
                axis = (k < 3 ? a.Rotation : b.Rotation) * axis;
                if (Math.Abs(Vector3.Dot(d, axis)) > a.Radius(axis) + b.Radius(axis) + tol) return false;
            }
            return true;
        }

        /// <summary>Slab test of o + t d against the box lo..hi: the entry t and its axis; false when it misses or o is inside.</summary>
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out int axis)
        {
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            t = 0f;
            axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0f) return false;
            t = tMin;
            return true;
        }

        /// <summary>Ray (unit direction) against a sphere; false when the origin is inside.</summary>
        internal static bool RaySphere(Vector3 c, float r, Vector3 o, Vector3 d, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            normal = r > 0f ? (o + d * t - c) / r : -d;
            return true;
        }

        /// <summary>Ray (unit direction) against the capsule of segment a-b and radius r; false when the origin is inside.</summary>
        internal static bool RayCapsule(Vector3 a, Vector3 b, float r, Vector3 o, Vector3 d, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Vector3 ab = b - a, ao = o - a;
            float ab2 = Vector3.Dot(ab, ab);
            float s = ab2 > 0f ? Mathf.Clamp01(Vector3.Dot(ao, ab) / ab2) : 0f;
            if ((a + ab * s - o).sqrMagnitude <= r * r) return false;
            float best = float.PositiveInfinity;
            if (ab2 > 1e-12f)
            {
                float abd = Vector3.Dot(ab, d), abo = Vector3.Dot(ab, ao);
                float qa = ab2 - abd * abd, qb = ab2 * Vector3.Dot(ao, d) - abo * abd, qc = ab2 * Vector3.Dot(ao, ao) - abo * abo - r * r * ab2;
                float disc = qb * qb - qa * qc;
                if (qa > 1e-12f && disc >= 0f)
                {
                    float t = (-qb - (float)Math.Sqrt(disc)) / qa, y = abo + t * abd;
                    if (t >= 0f && y >= 0f && y <= ab2)
                    {
                        best = t;
                        normal = (o + d * t - (a + ab * (y / ab2))).normalized;
                    }
                }
            }
            if (RaySphere(a, r, o, d, out float ta, out Vector3 na) && ta < best) { best = ta; normal = na; }
            if (RaySphere(b, r, o, d, out float tb, out Vector3 nb) && tb < best) { best = tb; normal = nb; }
            if (float.IsPositiveInfinity(best)) return false;
            distance = best;
            return true;
        }
    }
}
