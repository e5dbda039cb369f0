// Stand-in for the Unity engine's Physics2D, so the game's code runs here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Queries against the enabled 2D colliders of active objects, by their real shapes; no simulation runs.
    /// layerMask picks the objects' layers and minDepth/maxDepth their z.
    /// </summary>
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        private const int MaxSweepSteps = 2000;
        private const float UnboundedSweep = 100000f;

        public static Collider2D OverlapPoint(Vector2 point)
        {
            return OverlapPoint(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            return OverlapPoint(point, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask, float minDepth, float maxDepth)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask, minDepth, maxDepth);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point)
        {
            return OverlapPointAll(point, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            return OverlapPointAll(point, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        }

        /// <summary>The colliders holding the point, nearest to the camera (lowest z) first.</summary>
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask, float minDepth, float maxDepth)
        {
            List<Collider2D> found = new List<Collider2D>();
            foreach (Collider2D collider in Candidates(layerMask, minDepth, maxDepth))
            {
                if (collider.DistanceTo(collider.transform, point) <= 0f)
                {
                    found.Add(collider);
                }
            }
            found.Sort((a, b) => a.transform.position.z.CompareTo(b.transform.position.z));
            return found.ToArray();
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction)
        {
            return CircleCastAll(origin, radius, direction, float.PositiveInfinity, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance)
        {
            return CircleCastAll(origin, radius, direction, distance, DefaultRaycastLayers, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            return CircleCastAll(origin, radius, direction, distance, layerMask, float.NegativeInfinity, float.PositiveInfinity);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, float minDepth)
        {
            return CircleCastAll(origin, radius, direction, distance, layerMask, minDepth, float.PositiveInfinity);
        }

        /// <summary>
        /// Sweeps a circle from origin along direction for distance and returns every collider it touches, in the
        /// order it reaches them. A zero direction makes it a test of the circle at origin.
        /// </summary>
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth)
        {
            radius = Math.Max(0f, radius);
            Vector2 dir = direction.normalized;
            // An infinite distance becomes a sweep of 100000 units here, so a collider beyond that
            // is not found; Unity sweeps without such a limit.
            float length = dir == Vector2.zero ? 0f : (float.IsInfinity(distance) ? UnboundedSweep : Math.Max(0f, distance));
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            foreach (Collider2D collider in Candidates(layerMask, minDepth, maxDepth))
            {
                Transform t = collider.transform;
                float travelled;
                if (!FirstContact(collider, t, origin, radius, dir, length, out travelled))
                {
                    continue;
                }
                Vector2 centroid = origin + dir * travelled;
                Vector2 point = collider.ClosestPoint(t, centroid);
                Vector2 normal = (centroid - point).normalized;
                if (normal == Vector2.zero)
                {
                    normal = dir == Vector2.zero ? Vector2.zero : -dir;
                }
                hits.Add(new RaycastHit2D(collider, centroid, point, normal, travelled, length > 0f ? travelled / length : 0f));
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>The first distance along the sweep at which the circle touches the collider.</summary>
        private static bool FirstContact(Collider2D collider, Transform t, Vector2 origin, float radius, Vector2 dir, float length, out float travelled)
        {
            travelled = 0f;
            if (collider.DistanceTo(t, origin) <= radius)
            {
                return true;
            }
            if (length <= 0f)
            {
                return false;
            }
            // The path is tested at steps of at least half the radius (0.005 for a zero radius),
            // and the first step that touches is narrowed by 20 halvings, so the distance found is
            // approximate; Unity computes the contact directly.
            float step = Math.Max(Math.Max(radius, 0.01f) * 0.5f, length / MaxSweepSteps);
            float before = 0f;
            for (float along = step; ; along += step)
            {
                float at = Math.Min(along, length);
                if (collider.DistanceTo(t, origin + dir * at) <= radius)
                {
                    float after = at;
                    for (int i = 0; i < 20; i++)
                    {
                        float middle = (before + after) * 0.5f;
                        if (collider.DistanceTo(t, origin + dir * middle) <= radius)
                        {
                            after = middle;
                        }
                        else
                        {
                            before = middle;
                        }
                    }
                    travelled = after;
                    return true;
                }
                before = at;
                if (at >= length)
                {
                    return false;
                }
            }
        }

        private static IEnumerable<Collider2D> Candidates(int layerMask, float minDepth, float maxDepth)
        {
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (!collider.enabled)
                {
                    continue;
                }
                if ((layerMask & (1 << collider.gameObject.layer)) == 0)
                {
                    continue;
                }
                float z = collider.transform.position.z;
                if (z < minDepth || z > maxDepth)
                {
                    continue;
                }
                yield return collider;
            }
        }
    }
}
