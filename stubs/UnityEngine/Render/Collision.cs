// Stand-in for the Unity engine's Collision (3D), so the game's code runs here.
namespace UnityEngine
{
    /// <summary>What OnCollisionEnter/Stay receive about a 3D contact.</summary>
    public class Collision
    {
        internal Vector3 m_RelativeVelocity;
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts = new ContactPoint[0];

        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
        public GameObject gameObject { get { return m_Collider != null ? m_Collider.gameObject : null; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }
}
