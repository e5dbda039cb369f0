// Stand-in for the Unity engine's Collider (3D), so the game's code runs here.
namespace UnityEngine
{
    /// <summary>A 3D shape on an object; bounds are its world box. No collisions are run here.</summary>
    public class Collider : Component
    {
        private bool _enabled = true;
        private bool _isTrigger;

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public Rigidbody attachedRigidbody { get { return gameObject != null ? gameObject.GetComponentInParent<Rigidbody>() : null; } }

        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                if (t == null)
                {
                    return default(Bounds);
                }
                return Renderer.ToWorld(t, LocalBounds());
            }
        }

        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.zero);
        }
    }
}
