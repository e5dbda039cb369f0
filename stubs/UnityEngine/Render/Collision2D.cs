// Stand-in for the Unity engine's Collision2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>What OnCollisionEnter2D receives about a 2D contact; collider is the other object's.</summary>
    public class Collision2D
    {
        internal Vector2 m_RelativeVelocity;
        internal Collider2D m_Collider;
        internal Collider2D m_OtherCollider;
        internal ContactPoint2D[] m_Contacts = new ContactPoint2D[0];

        /// <summary>Host: the contact a collision message tells of (the stand-in runs no collisions to fill one).</summary>
        public Collision2D(Collider2D collider, Collider2D otherCollider, Vector2 relativeVelocity, params ContactPoint2D[] contacts)
        {
            m_Collider = collider;
            m_OtherCollider = otherCollider;
            m_RelativeVelocity = relativeVelocity;
            m_Contacts = contacts;
        }

        public Vector2 relativeVelocity { get { return m_RelativeVelocity; } }
        public Collider2D collider { get { return m_Collider; } }
        public Collider2D otherCollider { get { return m_OtherCollider; } }
        public Rigidbody2D rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public ContactPoint2D[] contacts { get { return m_Contacts; } }
        public bool enabled { get; internal set; } = true;
    }
}
