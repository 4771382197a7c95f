// Stand-in for Unity's physics as plain geometry over the colliders that exist (sphere, capsule/CharacterController, box):
// Raycast, SphereCast, OverlapSphere, layers and masks, rigidbody motion, OnTrigger*/OnCollisionEnter messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
        public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic, detectCollisions = true, freezeRotation;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: velocity += force * (Time.fixedDeltaTime / mass); break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force * (1f / mass); break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void MoveRotation(Quaternion r) { transform.rotation = r; }
        public void Sleep() { velocity = Vector3.zero; }
        public void WakeUp() { }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody { get { for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; } return null; } }
        public abstract Bounds bounds { get; }
        // The collider's shape as a capsule segment (a..b) with a radius; boxes answer through their own bounds.
        internal abstract void Segment(out Vector3 a, out Vector3 b, out float radius);
        public virtual Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds bb = bounds;
            Vector3 min = bb.min, max = bb.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }
        internal virtual float Distance(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            return (Physics.ClosestOnSegment(a, b, p) - p).magnitude - r;
        }
        public bool Raycast(Ray ray, out RaycastHit hit, float distance) { return Physics.CastOne(this, ray.origin, ray.direction, 0f, distance, out hit); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(2 * r, 2 * r, 2 * r)); } }
        internal override void Segment(out Vector3 a, out Vector3 b, out float r) { a = b = transform.TransformPoint(center); r = WorldRadius; }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        public override Bounds bounds
        {
            get { Segment(out Vector3 a, out Vector3 b, out float r); var bb = new Bounds(a, Vector3.one * 2 * r); bb.Encapsulate(new Bounds(b, Vector3.one * 2 * r)); return bb; }
        }
        internal override void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Physics.CapsuleSegment(transform, center, radius, height, direction, out a, out b, out r);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds
        {
            get
            {
                Vector3 e = Vector3.Scale(size * 0.5f, transform.lossyScale);
                var bb = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    bb.Encapsulate(transform.position + transform.rotation * (Vector3.Scale(center, transform.lossyScale) +
                        new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return bb;
            }
        }
        internal override void Segment(out Vector3 a, out Vector3 b, out float r) { a = b = bounds.center; r = 0f; }
        internal override float Distance(Vector3 p)
        {
            Vector3 local = transform.InverseTransformPoint(p) - center;
            Vector3 e = size * 0.5f;
            Vector3 d = new Vector3(Mathf.Abs(local.x) - e.x, Mathf.Abs(local.y) - e.y, Mathf.Abs(local.z) - e.z);
            Vector3 outside = new Vector3(Mathf.Max(d.x, 0), Mathf.Max(d.y, 0), Mathf.Max(d.z, 0));
            float inside = Mathf.Min(Mathf.Max(d.x, Mathf.Max(d.y, d.z)), 0f);
            Vector3 s = transform.lossyScale;
            return outside.magnitude * Mathf.Min(Mathf.Abs(s.x), Mathf.Min(Mathf.Abs(s.y), Mathf.Abs(s.z))) + inside;
        }
    }

    /// <summary>
    /// A mesh collider here is just a box collider of size one, so the shape of any mesh is
    /// ignored, unlike Unity, which collides against the mesh itself.
    /// </summary>
    public class MeshCollider : BoxCollider { }

    // A capsule that moves by Move/SimpleMove and stops at the non-trigger colliders of other objects.
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f, slopeLimit = 45f, stepOffset = 0.3f;
        public Vector3 velocity { get; private set; }
        public bool isGrounded { get; private set; }
        public CollisionFlags collisionFlags { get; private set; }
        public bool detectCollisions = true;
        public override Bounds bounds
        {
            get { Segment(out Vector3 a, out Vector3 b, out float r); var bb = new Bounds(a, Vector3.one * 2 * r); bb.Encapsulate(new Bounds(b, Vector3.one * 2 * r)); return bb; }
        }
        internal override void Segment(out Vector3 a, out Vector3 b, out float r) { Physics.CapsuleSegment(transform, center, radius, height, 1, out a, out b, out r); }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            CollisionFlags flags = CollisionFlags.None;
            Vector3 horizontal = new Vector3(motion.x, 0, motion.z);
            if (horizontal.sqrMagnitude > 0)
            {
                transform.position += horizontal;
                // Motion is tried as one horizontal step and then one vertical step, and a blocked
                // step is undone whole. So there is no sliding along walls, no stepping up by
                // stepOffset and no slope limit as in Unity's controller.
                if (Blocked()) { transform.position -= horizontal; flags |= CollisionFlags.Sides; }
            }
            if (motion.y != 0)
            {
                transform.position += new Vector3(0, motion.y, 0);
                if (Blocked()) { transform.position -= new Vector3(0, motion.y, 0); flags |= motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above; }
            }
            isGrounded = (flags & CollisionFlags.Below) != 0;
            collisionFlags = flags;
            velocity = (transform.position - start) * (1f / Mathf.Max(Time.deltaTime, 1e-6f));
            return flags;
        }
        /// <summary>
        /// Unlike Unity, whose SimpleMove ignores the y of the speed and adds gravity, the full
        /// speed is used here and no gravity is applied.
        /// </summary>
        public bool SimpleMove(Vector3 speed) { Move(speed * Time.deltaTime); return isGrounded; }

        bool Blocked()
        {
            if (!detectCollisions) return false;
            // Other character controllers never block this one here, whereas in Unity two
            // controllers do collide with each other.
            return Physics.AllColliders().Any(c => c != this && !c.isTrigger && c.transform.root != transform.root && !(c is CharacterController)
                && !Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer) && Physics.Overlaps(this, c));
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly HashSet<int> s_ignored = new HashSet<int>();
        static readonly HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            int key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore) s_ignored.Add(key); else s_ignored.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return s_ignored.Contains(Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2)); }

        internal static IEnumerable<Collider> AllColliders()
        {
            return Engine.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()).Where(c => c.enabled);
        }
        static bool InMask(Collider c, int mask) { return (mask & (1 << c.gameObject.layer)) != 0; }

        internal static void CapsuleSegment(Transform t, Vector3 center, float radius, float height, int direction, out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = t.lossyScale;
            Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float axisScale = direction == 0 ? Mathf.Abs(s.x) : direction == 2 ? Mathf.Abs(s.z) : Mathf.Abs(s.y);
            r = radius * Mathf.Max(Mathf.Abs(direction == 0 ? s.y : s.x), Mathf.Abs(direction == 2 ? s.y : s.z));
            float half = Mathf.Max(0f, height * axisScale * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            Vector3 dir = t.rotation * axis;
            a = c - dir * half;
            b = c + dir * half;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len = Vector3.Dot(ab, ab);
            if (len < 1e-9f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        internal static bool Overlaps(Collider x, Collider y)
        {
            x.Segment(out Vector3 a1, out Vector3 b1, out float r1);
            if (y is BoxCollider box && !(x is BoxCollider))
            {
                for (int i = 0; i <= 4; i++) if (box.Distance(Vector3.Lerp(a1, b1, i / 4f)) <= r1) return true;
                return false;
            }
            if (x is BoxCollider && !(y is BoxCollider)) return Overlaps(y, x);
            if (x is BoxCollider bx && y is BoxCollider by) { Bounds bb1 = bx.bounds; return bb1.Intersects(by.bounds); }
            y.Segment(out Vector3 a2, out Vector3 b2, out float r2);
            float best = float.MaxValue;
            for (int i = 0; i <= 8; i++)
            {
                Vector3 p = Vector3.Lerp(a1, b1, i / 8f);
                best = Mathf.Min(best, (ClosestOnSegment(a2, b2, p) - p).magnitude);
            }
            return best <= r1 + r2;
        }

        // Marches along the ray in small steps: the first point where a sphere of the given radius touches the collider.
        internal static bool CastOne(Collider c, Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            // Casts never reach farther than 10000 units here, while Unity has no such cap.
            if (float.IsInfinity(maxDistance) || maxDistance > 10000f) maxDistance = 10000f;
            // A collider that already contains the start point, or touches the swept sphere there,
            // is reported as a hit at distance zero. Unity's Raycast and SphereCast skip such
            // colliders.
            if (c.Distance(origin) <= radius) { hit = new RaycastHit { point = origin, distance = 0f, normal = -dir, collider = c }; return true; }
            float t = 0f;
            while (t <= maxDistance)
            {
                float d = c.Distance(origin + dir * t) - radius;
                if (d <= 1e-3f)
                {
                    Vector3 p = origin + dir * t;
                    // The normal points from the collider's bounds center to the hit position
                    // instead of being the surface normal Unity reports, so on a box it matches
                    // only near the middle of a face.
                    Vector3 n = (p - c.bounds.center).normalized;
                    hit = new RaycastHit { point = p - n * radius, distance = t, normal = n, collider = c };
                    return true;
                }
                t += Mathf.Max(d, 0.01f);
            }
            return false;
        }

        static IEnumerable<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in AllColliders().Where(c => InMask(c, layerMask)))
                if (CastOne(c, origin, direction, radius, maxDistance, out RaycastHit h)) hits.Add(h);
            return hits.OrderBy(h => h.distance);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, 0f, direction, distance, layerMask).Any();
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = CastAll(origin, 0f, direction, distance, layerMask).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, 0f, direction, distance, layerMask).ToArray();
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = CastAll(origin, radius, direction, distance, layerMask).FirstOrDefault();
            return hitInfo.collider != null;
        }
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return CastAll(origin, radius, direction, distance, layerMask).ToArray();
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return AllColliders().Where(c => InMask(c, layerMask) && c.Distance(position) <= radius).ToArray();
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) { return OverlapSphere(position, radius, layerMask).Length > 0; }

        // Once a frame: rigidbodies move, then trigger and collision messages for the pairs that touch.
        internal static void Simulate()
        {
            float dt = Time.fixedDeltaTime * Time.timeScale;
            foreach (Rigidbody rb in Engine.AllGameObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Rigidbody>()).Where(r => r != null))
            {
                if (rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                // Rigidbodies only integrate gravity and velocity: mass, drag, angular velocity
                // and freezeRotation play no part, and overlapping bodies are not pushed apart,
                // whereas Unity resolves contacts and applies drag.
                rb.transform.position += rb.velocity * dt;
            }
            List<Collider> all = AllColliders().ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.transform.root == b.transform.root) continue;
                    bool moving = a.attachedRigidbody != null || b.attachedRigidbody != null || a is CharacterController || b is CharacterController;
                    if (!moving || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !Overlaps(a, b)) continue;
                    now.Add((a, b));
                }
            foreach (var pair in now.Where(p => !s_touching.Contains(p)).ToList()) Contact(pair, "Enter");
            foreach (var pair in now.Where(p => s_touching.Contains(p)).ToList()) Contact(pair, "Stay");
            foreach (var pair in s_touching.Where(p => !now.Contains(p)).ToList()) Contact(pair, "Exit");
            s_touching.Clear();
            foreach (var p in now) s_touching.Add(p);
        }

        static void Contact((Collider, Collider) pair, string phase)
        {
            Collider a = pair.Item1, b = pair.Item2;
            if (a == null || b == null) return;
            if (a.isTrigger || b.isTrigger)
            {
                a.gameObject.SendMessage("OnTrigger" + phase, b, SendMessageOptions.DontRequireReceiver);
                if (b != null && a != null) b.gameObject.SendMessage("OnTrigger" + phase, a, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                // The Collision carries only the other collider: relativeVelocity stays zero and
                // no contact points exist, unlike Unity, which fills both.
                a.gameObject.SendMessage("OnCollision" + phase, new Collision { collider = b }, SendMessageOptions.DontRequireReceiver);
                if (b != null && a != null) b.gameObject.SendMessage("OnCollision" + phase, new Collision { collider = a }, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
