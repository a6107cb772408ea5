// Stand-in of Unity's physics: not Unity's code. Rigidbodies move by their velocity (and gravity) at the fixed
// step; RaycastAll answers the enabled colliders along a ray: capsules and the terrain.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers and the project's own (FootSoldier, Terrain)
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "FootSoldier", "Terrain" };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }

    public struct RaycastHit
    {
        internal Collider hitCollider;
        public Collider collider => hitCollider;
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        // distance along the ray to the collider's surface, or null; a ray that starts inside is not a hit
        internal virtual float? Raycast(Vector3 origin, Vector3 dir, float maxDistance) => null;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;

        internal override float? Raycast(Vector3 o, Vector3 d, float maxDistance)
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(0, height * Math.Abs(s.y) / 2 - r);
            // The capsule always lies along the transform's local Y axis here, while Unity's
            // CapsuleCollider has a direction setting that can turn it along X or Z.
            Vector3 c = transform.TransformPoint(center), up = transform.rotation * Vector3.up;
            Vector3 a = c - half * up, b = c + half * up;
            if (SegmentDistance(o, a, b) < r) return null;
            float best = float.PositiveInfinity;
            // the cylinder between the caps
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
            float qa = baba - bard * bard, qb = baba * rdoa - baoa * bard, qc = baba * oaoa - baoa * baoa - r * r * baba;
            float h = qb * qb - qa * qc;
            if (qa > 1e-8f && h >= 0)
            {
                float t = (-qb - (float)Math.Sqrt(h)) / qa, y = baoa + t * bard;
                if (t >= 0 && y > 0 && y < baba) best = t;
            }
            best = Math.Min(best, Sphere(o, d, a, r));
            best = Math.Min(best, Sphere(o, d, b, r));
            return best <= maxDistance ? best : (float?)null;
        }

        static float Sphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r, h = b * b - cc;
            if (h < 0) return float.PositiveInfinity;
            float t = -b - (float)Math.Sqrt(h);
            return t >= 0 ? t : float.PositiveInfinity;
        }

        static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            float t = l < 1e-8f ? 0 : Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
            return Vector3.Distance(p, a + t * ab);
        }
    }

    // the terrain's collider: a ray hits where it first goes below the terrain's surface
    public class TerrainCollider : Collider
    {
        internal override float? Raycast(Vector3 o, Vector3 d, float maxDistance)
        {
            var terrain = gameObject.GetComponent<Terrain>();
            if (terrain == null) return null;
            float Above(float t) { Vector3 p = o + t * d; return p.y - terrain.SampleHeight(p) - terrain.transform.position.y; }
            if (Above(0) <= 0) return null;
            const float step = 0.5f;
            for (float t = 0; t < maxDistance; t += step)
            {
                float t1 = Math.Min(t + step, maxDistance);
                if (Above(t1) > 0) continue;
                float lo = t, hi = t1;
                for (int i = 0; i < 20; i++)
                {
                    float mid = (lo + hi) / 2;
                    if (Above(mid) > 0) lo = mid; else hi = mid;
                }
                return hi;
            }
            return null;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool useGravity = true;
        public bool isKinematic;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return hits.ToArray();
            foreach (var c in Engine.engineComponents)
            {
                if (!(c is Collider col) || !col.enabled || col.destroyed || col.gameObject.asset || !col.gameObject.activeInHierarchy) continue;
                if (col.gameObject.layer == LayerMask.NameToLayer("Ignore Raycast")) continue;
                float? t = col.Raycast(origin, d, maxDistance);
                if (t.HasValue) hits.Add(new RaycastHit { hitCollider = col, distance = t.Value, point = origin + t.Value * d });
            }
            return hits.ToArray();
        }

        internal static void Simulate(float dt)
        {
            foreach (var c in Engine.engineComponents)
            {
                if (!(c is Rigidbody rb) || rb.destroyed || rb.isKinematic || rb.gameObject.asset || !rb.gameObject.activeInHierarchy) continue;
                if (rb.useGravity) rb.velocity += dt * gravity;
                // Bodies move straight through colliders and the terrain here, with no contacts,
                // drag or angular velocity, unlike Unity's rigidbodies.
                rb.transform.position += dt * rb.velocity;
            }
        }
    }
}
