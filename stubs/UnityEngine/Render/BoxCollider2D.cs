// Stand-in for the Unity engine's BoxCollider2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>A box of the given size around the offset, turned and scaled with the object.</summary>
    public class BoxCollider2D : Collider2D
    {
        private Vector2 _size = Vector2.one;

        public Vector2 size { get { return _size; } set { _size = value; } }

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
            Vector2 half = _size * 0.5f;
            Vector2 o = offset;
            return new Vector2[]
            {
                t.TransformPoint(new Vector3(o.x - half.x, o.y - half.y, 0f)),
                t.TransformPoint(new Vector3(o.x + half.x, o.y - half.y, 0f)),
                t.TransformPoint(new Vector3(o.x + half.x, o.y + half.y, 0f)),
                t.TransformPoint(new Vector3(o.x - half.x, o.y + half.y, 0f))
            };
        }
    }
}
