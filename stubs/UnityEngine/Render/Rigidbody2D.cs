// Stand-in for the Unity engine's Rigidbody2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>
    /// A 2D body: no simulation moves it here, but forces change its velocity as one physics step would
    /// (Force over Time.fixedDeltaTime, Impulse at once); it sleeps while it does not move.
    /// </summary>
    public class Rigidbody2D : Component
    {
        private const float SleepVelocity = 0.01f;
        private const float SleepAngularVelocity = 2f;

        private Vector2 _velocity;
        private float _angularVelocity;
        private float _mass = 1f;
        private float _gravityScale = 1f;
        private bool _isKinematic;

        public Vector2 velocity { get { return _velocity; } set { _velocity = value; } }
        public float angularVelocity { get { return _angularVelocity; } set { _angularVelocity = value; } }

        public float mass { get { return _mass; } set { _mass = Mathf.Max(1e-4f, value); } }
        public float gravityScale { get { return _gravityScale; } set { _gravityScale = value; } }
        public bool isKinematic { get { return _isKinematic; } set { _isKinematic = value; } }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void AddForce(Vector2 force)
        {
            AddForce(force, ForceMode2D.Force);
        }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (_isKinematic)
            {
                return;
            }
            _velocity += mode == ForceMode2D.Impulse ? force / _mass : force / _mass * Time.fixedDeltaTime;
        }

        public bool IsSleeping()
        {
            return _velocity.sqrMagnitude < SleepVelocity * SleepVelocity && Mathf.Abs(_angularVelocity) < SleepAngularVelocity;
        }
    }
}
