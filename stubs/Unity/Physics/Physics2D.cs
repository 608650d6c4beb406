// Stand-in for the Unity engine: Physics2D queries against the axis-aligned bounds of the 2D colliders, RaycastHit2D, LayerMask (not the engine; the bodies are simulated in Simulation.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        const float Infinity = float.PositiveInfinity;

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Infinity, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return RaycastAll(origin, direction, distance, layerMask, minDepth, maxDepth).FirstOrDefault();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Infinity, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return BoxCastAll(origin, Vector2.zero, 0f, direction, distance, layerMask, minDepth, maxDepth);
        }

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Infinity, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return BoxCastAll(origin, size, angle, direction, distance, layerMask, minDepth, maxDepth).FirstOrDefault();
        }

        // The box sweeps as its axis-aligned bounds (a turned box is widened to them) against each collider's bounds.
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Infinity, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            Vector2 dir = direction.normalized;
            float cos = Math.Abs(MathF.Cos(angle * MathF.PI / 180f)), sin = Math.Abs(MathF.Sin(angle * MathF.PI / 180f));
            var half = new Vector2(cos * size.x + sin * size.y, sin * size.x + cos * size.y) * 0.5f;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask, minDepth, maxDepth))
            {
                Bounds b = c.bounds;
                Vector2 min = b.min, max = b.max;
                float t;
                Vector2 normal;
                // A cast hits wherever a collider's axis-aligned bounds lie, not only its shape as
                // in Unity, so where the bounds are wider than the collider, as for a turned box,
                // a hit may be reported on an empty corner of them that Unity's cast would pass
                // by.
                if (!RayBox(origin, dir, distance, min - half, max + half, out t, out normal))
                    continue;
                Vector2 centroid = origin + dir * t;
                // The contact point is the middle of the overlap between the box at the hit and the collider.
                var point = new Vector2(
                    Mid(centroid.x - half.x, centroid.x + half.x, min.x, max.x),
                    Mid(centroid.y - half.y, centroid.y + half.y, min.y, max.y));
                hits.Add(new RaycastHit2D(c, centroid, point, normal, t, distance));
            }
            return Sorted(hits);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Infinity, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return CircleCastAll(origin, radius, direction, distance, layerMask, minDepth, maxDepth).FirstOrDefault();
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Infinity, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Candidates(layerMask, minDepth, maxDepth))
            {
                Bounds b = c.bounds;
                Vector2 min = b.min, max = b.max;
                // The swept circle meets the bounds grown by the radius with rounded corners.
                float best = Infinity, t;
                Vector2 unused;
                // The rounded bounds follow the collider's bounds and not its shape, so, as with
                // the box cast, a circle passing an empty corner of a turned box's bounds is
                // reported touching it here, unlike Unity.
                if (RayBox(origin, dir, distance, min - new Vector2(radius, 0f), max + new Vector2(radius, 0f), out t, out unused))
                    best = Math.Min(best, t);
                if (RayBox(origin, dir, distance, min - new Vector2(0f, radius), max + new Vector2(0f, radius), out t, out unused))
                    best = Math.Min(best, t);
                foreach (Vector2 corner in new[] { min, max, new Vector2(min.x, max.y), new Vector2(max.x, min.y) })
                    if (RayCircle(origin, dir, distance, corner, radius, out t))
                        best = Math.Min(best, t);
                if (float.IsPositiveInfinity(best))
                    continue;
                Vector2 centroid = origin + dir * best;
                Vector2 point = Closest(centroid, min, max);
                Vector2 normal = centroid - point;
                normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : -dir;
                hits.Add(new RaycastHit2D(c, centroid, point, normal, best, distance));
            }
            return Sorted(hits);
        }

        // Unity's 2D ray intersection: a 3D ray against each 2D collider in the plane z = its transform's z.
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance = Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit2D>();
            Vector3 o = ray.origin, d = ray.direction;
            if (Math.Abs(d.z) < 1e-9f)
                return default(RaycastHit2D);
            foreach (Collider2D c in Candidates(layerMask, -Infinity, Infinity))
            {
                float t = (c.transform.position.z - o.z) / d.z;
                if (t < 0f || t > distance)
                    continue;
                Vector3 p = o + d * t;
                Bounds b = c.bounds;
                // Only the collider's bounds are tested where the ray crosses its plane, unlike
                // Unity, which tests the collider's shape there.
                if (p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y)
                    hits.Add(new RaycastHit2D(c, p, p, Vector2.zero, t, distance));
            }
            return Sorted(hits).FirstOrDefault();
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return OverlapPointAll(point, layerMask, minDepth, maxDepth).FirstOrDefault();
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return OverlapAreaAll(point, point, layerMask, minDepth, maxDepth);
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            var min = new Vector2(Math.Min(pointA.x, pointB.x), Math.Min(pointA.y, pointB.y));
            var max = new Vector2(Math.Max(pointA.x, pointB.x), Math.Max(pointA.y, pointB.y));
            return Candidates(layerMask, minDepth, maxDepth).Where(c =>
            {
                Bounds b = c.bounds;
                // Bounds are tested against the area here, unlike Unity, which tests the shape:
                // for a 1 by 1 BoxCollider2D turned 45 degrees, the point 0.6 right of and 0.6
                // above its centre lies in its bounds (half-width about 0.71) and is returned,
                // though it is outside the turned box itself.
                return b.min.x <= max.x && b.max.x >= min.x && b.min.y <= max.y && b.max.y >= min.y;
            }).ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return OverlapCircleAll(point, radius, layerMask, minDepth, maxDepth).FirstOrDefault();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers, float minDepth = -Infinity, float maxDepth = Infinity)
        {
            return Candidates(layerMask, minDepth, maxDepth).Where(c =>
            {
                Bounds b = c.bounds;
                // The distance is measured to the collider's bounds, so a circle near an empty
                // corner of a turned box's bounds counts as overlapping here, though Unity,
                // testing the shape, would not report it.
                return (Closest(point, b.min, b.max) - point).sqrMagnitude <= radius * radius;
            }).ToArray();
        }

        static List<Collider2D> Candidates(int layerMask, float minDepth, float maxDepth)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                float z = c.transform.position.z;
                if (z >= minDepth && z <= maxDepth)
                    found.Add(c);
            }
            return found;
        }

        static RaycastHit2D[] Sorted(List<RaycastHit2D> hits)
        {
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Where the ray origin + dir * t (0 <= t <= distance) enters the box, with the face's normal; a start inside gives t = 0.
        static bool RayBox(Vector2 origin, Vector2 dir, float distance, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            float enter = 0f, exit = distance;
            normal = -dir;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi)
                    {
                        t = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = ((d > 0f ? lo : hi) - o) / d, t2 = ((d > 0f ? hi : lo) - o) / d;
                if (t1 > enter)
                {
                    enter = t1;
                    float n = d > 0f ? -1f : 1f;
                    normal = axis == 0 ? new Vector2(n, 0f) : new Vector2(0f, n);
                }
                exit = Math.Min(exit, t2);
                if (enter > exit)
                {
                    t = 0f;
                    return false;
                }
            }
            t = enter;
            return true;
        }

        static bool RayCircle(Vector2 origin, Vector2 dir, float distance, Vector2 center, float radius, out float t)
        {
            Vector2 m = origin - center;
            float c = m.sqrMagnitude - radius * radius;
            t = 0f;
            if (c <= 0f)
                return true;
            float b = m.x * dir.x + m.y * dir.y;
            float disc = b * b - c;
            if (b >= 0f || disc < 0f)
                return false;
            t = -b - MathF.Sqrt(disc);
            return t <= distance;
        }

        static Vector2 Closest(Vector2 p, Vector2 min, Vector2 max)
        {
            return new Vector2(Math.Clamp(p.x, min.x, max.x), Math.Clamp(p.y, min.y, max.y));
        }

        static float Mid(float aMin, float aMax, float bMin, float bMax)
        {
            float lo = Math.Max(aMin, bMin), hi = Math.Min(aMax, bMax);
            return lo <= hi ? (lo + hi) * 0.5f : Math.Clamp((aMin + aMax) * 0.5f, bMin, bMax);
        }

        // Puts this folder's static state (gravity, the simulated world, layer names, screen, input) back to its start; the host calls it for a fresh world.
        internal static void Reset()
        {
            gravity = new Vector2(0f, -9.81f);
            Simulation.Reset();
            LayerMask.Reset();
            Screen.Reset();
            Input.Reset();
        }
    }

    public struct RaycastHit2D
    {
        Collider2D colliderValue;

        internal RaycastHit2D(Collider2D collider, Vector2 centroid, Vector2 point, Vector2 normal, float distance, float maxDistance)
        {
            colliderValue = collider;
            this.centroid = centroid;
            this.point = point;
            this.normal = normal;
            this.distance = distance;
            fraction = float.IsPositiveInfinity(maxDistance) || maxDistance <= 0f ? 0f : distance / maxDistance;
        }

        public Collider2D collider { get { return colliderValue; } }
        public Vector2 centroid { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Rigidbody2D rigidbody { get { return colliderValue != null ? colliderValue.attachedRigidbody : null; } }

        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public struct LayerMask
    {
        static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };
        static readonly string[] names = new string[32];

        static LayerMask() { Reset(); }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName); }
        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] ?? "" : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer != -1)
                    mask |= 1 << layer;
            }
            return mask;
        }

        /// <summary>The host's side (not Unity): names a layer as the project's tag manager would.</summary>
        public static void SetLayerName(int layer, string layerName) { names[layer] = layerName; }

        internal static void Reset()
        {
            Array.Clear(names, 0, names.Length);
            Array.Copy(builtin, names, builtin.Length);
        }
    }
}
