// Stand-in for the Unity engine: physics without dynamics — colliders, shape queries, trigger and collision events; bodies and joints keep their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public static bool autoSimulation = true;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static List<(Collider a, Collider b)> contacts = new List<(Collider, Collider)>(), touching = new List<(Collider, Collider)>();

        static (Collider, Collider) Key(Collider a, Collider b) => a.id < b.id ? (a, b) : (b, a);

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (a == null || b == null) return;
            if (ignore) ignored.Add(Key(a, b));
            else ignored.Remove(Key(a, b));
        }

        internal static void Reset()
        {
            ignored.Clear();
            contacts.Clear();
            touching.Clear();
            autoSimulation = true;
            gravity = new Vector3(0, -9.81f, 0);
        }

        static List<Collider> Live(int mask)
        {
            List<Collider> list = new List<Collider>();
            foreach (GameObject go in Engine.Snapshot())
                if ((mask & (1 << go.layer)) != 0 && go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider col && col.enabled && !col.destroyed)
                            list.Add(col);
            return list;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Collider c in Live(layerMask))
                if (c.Shape().MinAlong(position, position) <= radius)
                    hits.Add(c);
            return hits.ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1)
        {
            Collider[] hits = OverlapSphere(position, radius, layerMask);
            int n = Math.Min(hits.Length, results.Length);
            Array.Copy(hits, results, n);
            return n;
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = -1)
        {
            List<Collider> hits = new List<Collider>();
            foreach (Collider c in Live(layerMask))
                if (c.Shape().MinAlong(point0, point1) <= radius)
                    hits.Add(c);
            return hits.ToArray();
        }

        // The first collider the swept sphere meets; colliders it starts inside are passed over, as in Unity.
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            // The default layerMask -1 includes every layer, Ignore Raycast too, whereas Unity's
            // default for SphereCast (DefaultRaycastLayers) leaves that layer out.
            hitInfo = default;
            Vector3 o = ray.origin, d = ray.direction;
            // The search stops at 10000 units even when maxDistance is larger or infinite, while
            // Unity's cast has no such limit.
            float max = Math.Min(maxDistance, 10000f), best = float.MaxValue;
            foreach (Collider c in Live(layerMask))
            {
                Shape s = c.Shape();
                Func<float, float> f = t => s.Dist(o + d * t) - radius;
                if (f(0) <= 0) continue;
                float tmin = Shape.Minimize(f, 0, max);
                if (f(tmin) > 0) continue;
                float lo = 0, hi = tmin;
                for (int i = 0; i < 50; i++)
                {
                    float mid = (lo + hi) / 2;
                    if (f(mid) > 0) lo = mid; else hi = mid;
                }
                if (hi < best)
                {
                    best = hi;
                    hitInfo = new RaycastHit { collider = c, distance = hi, point = o + d * hi };
                }
            }
            return hitInfo.collider != null;
        }

        // One fixed step's contact events: pairs of live colliders, not ignored, not on one body; a pair with a trigger
        // sends trigger events, one without sends collision events (after the trigger events) if a body is non-kinematic.
        internal static void Step()
        {
            List<Collider> all = Live(-1);
            Dictionary<Collider, Shape> shapes = new Dictionary<Collider, Shape>();
            Dictionary<Collider, Rigidbody> bodies = new Dictionary<Collider, Rigidbody>();
            foreach (Collider c in all)
            {
                shapes[c] = c.Shape();
                bodies[c] = c.attachedRigidbody;
            }
            List<(Collider a, Collider b)> trig = new List<(Collider, Collider)>(), touch = new List<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    bool trigger = a.isTrigger || b.isTrigger;
                    var key = Key(a, b);
                    if (ignored.Contains(key) || (bodies[a] != null && ReferenceEquals(bodies[a], bodies[b]))) continue;
                    // A pair with a trigger goes on even when neither collider has a Rigidbody, so
                    // two static colliders still get trigger events here. Unity sends trigger
                    // events only when at least one of the two has a Rigidbody.
                    if (!trigger && !Dynamic(bodies[a]) && !Dynamic(bodies[b])) continue;
                    if (shapes[a].Overlaps(shapes[b]))
                        (trigger ? trig : touch).Add(key);
                }
            contacts = Events(contacts, trig, false);
            touching = Events(touching, touch, true);
        }

        static bool Dynamic(Rigidbody rb) => rb != null && !rb.isKinematic;

        // Enter for new pairs, Stay for kept ones, Exit for ended ones whose colliders are both still live.
        static List<(Collider a, Collider b)> Events(List<(Collider a, Collider b)> before, List<(Collider a, Collider b)> now, bool collision)
        {
            HashSet<(Collider, Collider)> was = new HashSet<(Collider, Collider)>(before), nowSet = new HashSet<(Collider, Collider)>(now);
            foreach (var p in now)
                Send(p.a, p.b, was.Contains(p) ? 1 : 0, collision);
            foreach (var p in before)
                if (!nowSet.Contains(p) && Alive(p.a) && Alive(p.b))
                    Send(p.a, p.b, 2, collision);
            return now;
        }

        static bool Alive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        static void Send(Collider a, Collider b, int kind, bool collision)
        {
            Deliver(a, b, kind, collision);
            Deliver(b, a, kind, collision);
        }

        // The impulse on c's body that stops the approach: relative velocity times the reduced mass of the non-kinematic bodies.
        static Collision Hit(Collider c, Collider other)
        {
            Rigidbody a = c.attachedRigidbody, b = other.attachedRigidbody;
            float ma = Dynamic(a) ? a.mass : 0, mb = Dynamic(b) ? b.mass : 0;
            Vector3 rel = (b != null ? b.velocity : Vector3.zero) - (a != null ? a.velocity : Vector3.zero);
            return new Collision { collider = other, impulse = rel * (ma == 0 ? mb : mb == 0 ? ma : ma * mb / (ma + mb)) };
        }

        // To the scripts on the collider's object and on its Rigidbody's object (disabled scripts too, as Unity does).
        static void Deliver(Collider c, Collider other, int kind, bool collision)
        {
            List<Component> targets = new List<Component>(c.gameObject.components);
            Rigidbody rb = c.attachedRigidbody;
            if (rb != null && rb.gameObject != c.gameObject)
                targets.AddRange(rb.gameObject.components);
            object arg = collision ? Hit(c, other) : other;
            foreach (Component t in targets)
                if (t is MonoBehaviour b && !b.destroyed && b.e_Awoken)
                {
                    Engine.Magic m = b.e_Magic;
                    Engine.Call(b, collision ? (kind == 0 ? m.CollisionEnter : kind == 1 ? m.CollisionStay : m.CollisionExit)
                        : (kind == 0 ? m.TriggerEnter : kind == 1 ? m.TriggerStay : m.TriggerExit), arg);
                }
        }
    }

    // A collider's world shape: a segment with a radius (spheres and capsules) or an oriented box.
    internal struct Shape
    {
        public bool box;
        public Vector3 a, b, center, half;
        public float r, bound;
        public Quaternion rot;

        public static Shape Segment(Vector3 a, Vector3 b, float r) =>
            new Shape { a = a, b = b, r = r, center = (a + b) / 2, bound = (a - b).magnitude / 2 + r };

        public static Shape Box(Vector3 c, Quaternion rot, Vector3 half) =>
            new Shape { box = true, center = c, rot = rot, half = half, bound = half.magnitude };

        // Signed distance from p to the shape's surface.
        public float Dist(Vector3 p)
        {
            if (box)
            {
                Vector3 l = Quaternion.Inverse(rot) * (p - center);
                Vector3 q = new Vector3(Math.Abs(l.x) - half.x, Math.Abs(l.y) - half.y, Math.Abs(l.z) - half.z);
                Vector3 outside = new Vector3(Math.Max(q.x, 0), Math.Max(q.y, 0), Math.Max(q.z, 0));
                return outside.magnitude + Math.Min(Math.Max(q.x, Math.Max(q.y, q.z)), 0);
            }
            Vector3 ab = b - a;
            float len2 = ab.sqrMagnitude;
            float t = len2 < 1e-12f ? 0 : Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return (p - (a + ab * t)).magnitude - r;
        }

        // Least distance from the segment p0-p1 to the shape (the distance is convex along it).
        public float MinAlong(Vector3 p0, Vector3 p1)
        {
            Shape s = this;
            if ((p0 - p1).sqrMagnitude < 1e-12f) return Dist(p0);
            return Dist(p0 + (p1 - p0) * Minimize(t => s.Dist(p0 + (p1 - p0) * t), 0, 1));
        }

        public static float Minimize(Func<float, float> f, float lo, float hi)
        {
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (f(m1) <= f(m2)) hi = m2; else lo = m1;
            }
            return (lo + hi) / 2;
        }

        public bool Overlaps(Shape o)
        {
            if ((center - o.center).magnitude > bound + o.bound) return false;
            if (!box) return o.MinAlong(a, b) <= r;
            if (!o.box) return MinAlong(o.a, o.b) <= o.r;
            // two boxes: separating axis test
            Vector3[] ax = { rot * Vector3.right, rot * Vector3.up, rot * Vector3.forward };
            Vector3[] bx = { o.rot * Vector3.right, o.rot * Vector3.up, o.rot * Vector3.forward };
            List<Vector3> axes = new List<Vector3>(ax);
            axes.AddRange(bx);
            foreach (Vector3 u in ax)
                foreach (Vector3 v in bx)
                    axes.Add(Vector3.Cross(u, v));
            Vector3 d = o.center - center;
            foreach (Vector3 l in axes)
            {
                if (l.sqrMagnitude < 1e-8f) continue;
                float ra = 0, rb = 0;
                for (int i = 0; i < 3; i++)
                {
                    ra += Math.Abs(Vector3.Dot(ax[i] * half[i], l));
                    rb += Math.Abs(Vector3.Dot(bx[i] * o.half[i], l));
                }
                if (Math.Abs(Vector3.Dot(d, l)) > ra + rb) return false;
            }
            return true;
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    public class Collision
    {
        public Vector3 impulse;
        public Collider collider;
    }

    public class PhysicMaterial : Object
    {
    }

    public class Collider : Component
    {
        static int s_Ids;
        internal readonly int id = ++s_Ids;
        public bool enabled = true;
        public bool isTrigger;
        public PhysicMaterial sharedMaterial;
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>(true);

        internal static float MaxAbs(float a, float b) => Math.Max(Math.Abs(a), Math.Abs(b));
        internal virtual Shape Shape() => global::UnityEngine.Shape.Segment(transform.position, transform.position, 0);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape Shape()
        {
            Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
            return global::UnityEngine.Shape.Segment(c, c, radius * MaxAbs(s.x, MaxAbs(s.y, s.z)));
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override Shape Shape()
        {
            Vector3 s = transform.lossyScale;
            Vector3 half = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) / 2;
            return global::UnityEngine.Shape.Box(transform.TransformPoint(center), transform.rotation, half);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        internal override Shape Shape()
        {
            Vector3 s = transform.lossyScale, axis = Vector3.zero;
            axis[direction] = 1;
            float r = radius * MaxAbs(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float h = Math.Max(0, height / 2 * Math.Abs(s[direction]) - r);
            Vector3 c = transform.TransformPoint(center), d = transform.rotation * axis * h;
            return global::UnityEngine.Shape.Segment(c - d, c + d, r);
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic;
        public float mass = 1f, drag, angularDrag = 0.05f, maxAngularVelocity = 7f;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void WakeUp() { }
        /// <summary>
        /// The spin part is measured about the transform's position here, while Unity measures it
        /// about the body's world centre of mass, which can lie elsewhere.
        /// </summary>
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - position);
    }

    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    public struct JointDrive
    {
        public float positionSpring, positionDamper, maximumForce;
    }

    public struct SoftJointLimit
    {
        public float limit;
    }

    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;
        public Vector3 axis = Vector3.right;
        public bool autoConfigureConnectedAnchor = true;
    }

    public class HingeJoint : Joint
    {
        public JointSpring spring;
        public bool useSpring;
    }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion, yMotion, zMotion, angularXMotion, angularYMotion, angularZMotion;
        public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit;
        public JointDrive xDrive, yDrive, zDrive, angularXDrive;
        public Quaternion targetRotation = Quaternion.identity;
        public Vector3 targetPosition;
    }
}
