// Stand-in for the Unity engine's ContactPoint, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Where two 3D colliders touch.</summary>
    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal Collider m_ThisCollider;
        internal Collider m_OtherCollider;
        internal float m_Separation;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider otherCollider { get { return m_OtherCollider; } }
    }
}
