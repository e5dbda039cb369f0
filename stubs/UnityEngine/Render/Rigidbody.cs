// Stand-in for the Unity engine's Rigidbody, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>
    /// A 3D body: no simulation moves it here, but forces change its velocity as one physics step would
    /// (Force and Acceleration over Time.fixedDeltaTime, Impulse and VelocityChange at once).
    /// </summary>
    public class Rigidbody : Component
    {
        private Vector3 _velocity;
        private Vector3 _angularVelocity;
        private float _mass = 1f;
        private bool _isKinematic;

        public Vector3 velocity { get { return _velocity; } set { _velocity = value; } }
        public Vector3 angularVelocity { get { return _angularVelocity; } set { _angularVelocity = value; } }
        public float mass { get { return _mass; } set { _mass = Mathf.Max(1e-7f, value); } }
        public bool isKinematic { get { return _isKinematic; } set { _isKinematic = value; } }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (_isKinematic)
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force:
                    _velocity += force / _mass * Time.fixedDeltaTime;
                    break;
                case ForceMode.Acceleration:
                    _velocity += force * Time.fixedDeltaTime;
                    break;
                case ForceMode.Impulse:
                    _velocity += force / _mass;
                    break;
                default:
                    _velocity += force;
                    break;
            }
        }
    }
}
