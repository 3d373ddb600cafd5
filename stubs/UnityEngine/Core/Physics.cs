// Stand-in for Unity's physics, plainly: colliders are spheres (centre = the object's position, a
// radius); newly overlapping pairs raise OnTriggerEnter / OnCollisionEnter; Physics.Raycast tests the
// spheres; a Rigidbody's velocity moves its object. Nothing else is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        internal virtual Vector3 WorldCenter() { return transform.position; }

        internal virtual float WorldRadius() { return 0f; }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Vector3 c = WorldCenter();
            float r = WorldRadius();
            return new Vector3(Math.Clamp(position.x, c.x - r, c.x + r), Math.Clamp(position.y, c.y - r, c.y + r),
                Math.Clamp(position.z, c.z - r, c.z + r));
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center = Vector3.zero;

        internal override Vector3 WorldCenter() { return transform.TransformPoint(center); }

        internal override float WorldRadius()
        {
            Vector3 s = transform.LossyScale();
            return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity = Vector3.zero;
        /// <summary>
        /// In this stub, useGravity and angularVelocity have no effect, and Step only adds velocity
        /// to position. Unity applies gravity and spin to a non-kinematic body.
        /// </summary>
        public Vector3 angularVelocity = Vector3.zero;
        public bool useGravity = true;
        public bool isKinematic;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return collider.transform; } }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        private static HashSet<long> _overlaps = new HashSet<long>();

        /// <summary>The nearest sphere the ray enters within maxDistance (spheres holding the origin
        /// are not hit).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default(RaycastHit);
            float len = direction.magnitude;
            if (len == 0f) return false;
            Vector3 d = direction * (1f / len);
            float best = maxDistance;
            bool hit = false;
            foreach (Collider c in Engine.Colliders)
            {
                if (!Usable(c)) continue;
                Vector3 centre = c.WorldCenter();
                float r = c.WorldRadius();
                Vector3 oc = origin - centre;
                float cc = Vector3.Dot(oc, oc) - r * r;
                if (cc <= 0f) continue;
                float b = Vector3.Dot(oc, d), disc = b * b - cc;
                if (disc < 0f) continue;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0f || t > best) continue;
                best = t;
                hit = true;
                Vector3 p = origin + d * t;
                hitInfo = new RaycastHit { collider = c, distance = t, point = p, normal = (p - centre).normalized };
            }
            return hit;
        }

        private static bool Usable(Collider c)
        {
            return !c._destroyed && c.enabled && c._gameObject._activeNotified;
        }

        internal static void Step(float dt)
        {
            foreach (Rigidbody rb in Engine.Bodies.ToArray())
                if (!rb._destroyed && !rb.isKinematic && rb._gameObject._activeNotified)
                    rb.transform.position = rb.transform.position + rb.velocity * dt;

            List<Collider> cols = Engine.Colliders.FindAll(Usable);
            Vector3[] centres = new Vector3[cols.Count];
            float[] radii = new float[cols.Count];
            for (int i = 0; i < cols.Count; i++)
            {
                centres[i] = cols[i].WorldCenter();
                radii[i] = cols[i].WorldRadius();
            }
            HashSet<long> now = new HashSet<long>();
            List<Collider[]> entered = new List<Collider[]>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    if (cols[i]._gameObject == (object)cols[j]._gameObject) continue;
                    Vector3 d = centres[i] - centres[j];
                    float r = radii[i] + radii[j];
                    if (Vector3.Dot(d, d) > r * r) continue;
                    long key = Math.Min(cols[i]._id, cols[j]._id) * 4294967296L + Math.Max(cols[i]._id, cols[j]._id);
                    now.Add(key);
                    if (!_overlaps.Contains(key)) entered.Add(new[] { cols[i], cols[j] });
                }
            _overlaps = now;
            foreach (Collider[] pair in entered)
            {
                Collider a = pair[0], b = pair[1];
                if (!Usable(a) || !Usable(b)) continue;
                // Unity sends trigger and collision messages only when a Rigidbody takes part, and
                // it also sends Stay and Exit messages. This stub needs no Rigidbody, sends only
                // Enter messages, and lets solid colliders pass through each other.
                if (a.isTrigger || b.isTrigger)
                {
                    Engine.SendTo(a._gameObject, cb => cb.OnTriggerEnter, b);
                    Engine.SendTo(b._gameObject, cb => cb.OnTriggerEnter, a);
                }
                else
                {
                    Engine.SendTo(a._gameObject, cb => cb.OnCollisionEnter, new Collision { collider = b });
                    Engine.SendTo(b._gameObject, cb => cb.OnCollisionEnter, new Collision { collider = a });
                }
            }
        }

        internal static void Reset()
        {
            _overlaps = new HashSet<long>();
        }
    }
}
