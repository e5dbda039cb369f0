// Stand-in for the Unity engine's RaycastHit2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>What a Physics2D cast found; false when it found nothing.</summary>
    public struct RaycastHit2D
    {
        private Vector2 _centroid;
        private Vector2 _point;
        private Vector2 _normal;
        private float _distance;
        private float _fraction;
        private Collider2D _collider;

        internal RaycastHit2D(Collider2D collider, Vector2 centroid, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            _collider = collider;
            _centroid = centroid;
            _point = point;
            _normal = normal;
            _distance = distance;
            _fraction = fraction;
        }

        public Vector2 centroid { get { return _centroid; } set { _centroid = value; } }
        public Vector2 point { get { return _point; } set { _point = value; } }
        public Vector2 normal { get { return _normal; } set { _normal = value; } }
        public float distance { get { return _distance; } set { _distance = value; } }
        public float fraction { get { return _fraction; } set { _fraction = value; } }
        public Collider2D collider { get { return _collider; } }
        public Rigidbody2D rigidbody { get { return _collider != null ? _collider.attachedRigidbody : null; } }
        /// <summary>
        /// Always gives the collider's own transform, even when its Rigidbody2D sits on a parent
        /// object; Unity gives the attached Rigidbody2D's transform in that case.
        /// </summary>
        public Transform transform { get { return _collider != null ? _collider.transform : null; } }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit._collider != null;
        }
    }
}
