// Stand-in for the Unity engine's CircleCollider2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>A circle around the offset; its world radius grows with the object's larger scale, as in the engine.</summary>
    public class CircleCollider2D : Collider2D
    {
        private float _radius = 0.5f;

        public float radius { get { return _radius; } set { _radius = value; } }

        internal override float DistanceTo(Transform t, Vector2 point)
        {
            return Mathf.Max(0f, base.DistanceTo(t, point) - _radius * MaxScale(t));
        }

        internal override Vector2 ClosestPoint(Transform t, Vector2 point)
        {
            Vector2 center = t.TransformPoint(offset);
            float worldRadius = _radius * MaxScale(t);
            Vector2 away = point - center;
            return away.magnitude <= worldRadius ? point : center + away.normalized * worldRadius;
        }

        internal override Vector2[] WorldOutline(Transform t)
        {
            Vector2 center = t.TransformPoint(offset);
            float r = _radius * MaxScale(t);
            return new Vector2[] { center + new Vector2(-r, -r), center + new Vector2(r, r) };
        }
    }
}
