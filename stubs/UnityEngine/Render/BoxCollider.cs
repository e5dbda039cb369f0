// Stand-in for the Unity engine's BoxCollider, so the game's code runs here.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        private Vector3 _center;
        private Vector3 _size = Vector3.one;

        public Vector3 center { get { return _center; } set { _center = value; } }

        public Vector3 size { get { return _size; } set { _size = value; } }

        internal override Bounds LocalBounds()
        {
            return new Bounds(_center, _size);
        }
    }
}
