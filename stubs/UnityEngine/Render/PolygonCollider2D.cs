// Stand-in for the Unity engine's PolygonCollider2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>A closed outline of points around the offset, carried into the world by the transform.</summary>
    public class PolygonCollider2D : Collider2D
    {
        private Vector2[] _points =
        {
            new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f)
        };

        /// <summary>A copy of the outline; setting it replaces the outline.</summary>
        public Vector2[] points
        {
            get { return (Vector2[])_points.Clone(); }
            set { _points = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        internal override float DistanceTo(Transform t, Vector2 point)
        {
            Vector2 closest;
            return DistanceToOutline(point, WorldOutline(t), out closest);
        }

        internal override Vector2 ClosestPoint(Transform t, Vector2 point)
        {
            Vector2 closest;
            DistanceToOutline(point, WorldOutline(t), out closest);
            return closest;
        }

        internal override Vector2[] WorldOutline(Transform t)
        {
            if (_points.Length == 0)
            {
                return base.WorldOutline(t);
            }
            Vector2[] world = new Vector2[_points.Length];
            for (int i = 0; i < _points.Length; i++)
            {
                world[i] = t.TransformPoint(_points[i] + offset);
            }
            return world;
        }
    }
}
