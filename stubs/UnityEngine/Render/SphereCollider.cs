// Stand-in for the Unity engine's SphereCollider, so the game's code runs here.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        private Vector3 _center;
        private float _radius = 0.5f;

        public Vector3 center { get { return _center; } set { _center = value; } }

        public float radius { get { return _radius; } set { _radius = value; } }

        internal override Bounds LocalBounds()
        {
            return new Bounds(_center, Vector3.one * (_radius * 2f));
        }
    }
}
