// Stand-in for the Unity engine's ContactPoint2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Where two 2D colliders touch.</summary>
    public struct ContactPoint2D
    {
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal Collider2D m_Collider;
        internal Collider2D m_OtherCollider;

        /// <summary>Host: a contact for a Collision2D the host delivers.</summary>
        public ContactPoint2D(Vector2 point, Vector2 normal, Collider2D collider, Collider2D otherCollider)
        {
            m_Point = point;
            m_Normal = normal;
            m_Collider = collider;
            m_OtherCollider = otherCollider;
        }

        public Vector2 point { get { return m_Point; } }
        public Vector2 normal { get { return m_Normal; } }
        public Collider2D collider { get { return m_Collider; } }
        public Collider2D otherCollider { get { return m_OtherCollider; } }
    }
}
