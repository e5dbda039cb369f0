// Stand-in for the Unity engine's Collider2D, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A 2D shape on an object, placed by its transform and offset. Physics2D's queries test points and circles
    /// against it; no collisions are run here.
    /// </summary>
    public class Collider2D : Behaviour
    {
        private Vector2 _offset;
        private bool _isTrigger;

        public Vector2 offset { get { return _offset; } set { _offset = value; } }

        public bool isTrigger { get { return _isTrigger; } set { _isTrigger = value; } }

        public Rigidbody2D attachedRigidbody { get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody2D>() : null; } }

        /// <summary>The world box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (t == null)
                {
                    return default(Bounds);
                }
                Vector2[] outline = WorldOutline(t);
                Bounds result = new Bounds(outline[0], Vector3.zero);
                for (int i = 1; i < outline.Length; i++)
                {
                    result.Encapsulate(outline[i]);
                }
                result.center = new Vector3(result.center.x, result.center.y, t.position.z);
                return result;
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            return transform != null && DistanceTo(transform, point) <= 0f;
        }

        /// <summary>Distance from a world point to the shape; 0 inside it.</summary>
        internal virtual float DistanceTo(Transform t, Vector2 point)
        {
            Vector2 center = t.TransformPoint(_offset);
            return (point - center).magnitude;
        }

        /// <summary>The point of the shape nearest to a world point (the point itself when inside).</summary>
        internal virtual Vector2 ClosestPoint(Transform t, Vector2 point)
        {
            return t.TransformPoint(_offset);
        }

        /// <summary>World points around the shape, for its bounds.</summary>
        internal virtual Vector2[] WorldOutline(Transform t)
        {
            return new Vector2[] { t.TransformPoint(_offset) };
        }

        internal static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b, out Vector2 closest)
        {
            Vector2 ab = b - a;
            float lengthSquared = ab.sqrMagnitude;
            float f = lengthSquared > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSquared) : 0f;
            closest = a + ab * f;
            return (p - closest).magnitude;
        }

        internal static bool InsidePolygon(Vector2 p, Vector2[] polygon)
        {
            bool inside = false;
            for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
            {
                Vector2 a = polygon[i];
                Vector2 b = polygon[j];
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>Distance from p to a closed outline, 0 inside it.</summary>
        internal static float DistanceToOutline(Vector2 p, Vector2[] outline, out Vector2 closest)
        {
            closest = p;
            if (outline.Length == 0)
            {
                return float.PositiveInfinity;
            }
            if (outline.Length > 2 && InsidePolygon(p, outline))
            {
                return 0f;
            }
            float best = float.PositiveInfinity;
            for (int i = 0; i < outline.Length; i++)
            {
                Vector2 onEdge;
                float d = DistanceToSegment(p, outline[i], outline[(i + 1) % outline.Length], out onEdge);
                if (d < best)
                {
                    best = d;
                    closest = onEdge;
                }
            }
            return best;
        }

        internal static float MaxScale(Transform t)
        {
            Vector3 scale = t.lossyScale;
            return Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
        }
    }
}
