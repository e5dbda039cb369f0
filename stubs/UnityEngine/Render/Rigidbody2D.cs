// Stand-in for the Unity engine's Rigidbody2D, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>
    /// A 2D body: no simulation moves it here, but forces change its velocity as one physics step would
    /// (Force over Time.fixedDeltaTime, Impulse at once); it sleeps when put to sleep or when nothing moves it.
    /// </summary>
    public class Rigidbody2D : Component
    {
        private const float SleepVelocity = 0.01f;
        private const float SleepAngularVelocity = 2f;

        private Vector2 _velocity;
        private float _angularVelocity;
        private float _mass = 1f;
        private float _gravityScale = 1f;
        private float _drag;
        private float _angularDrag = 0.05f;
        private bool _isKinematic;
        private bool _simulated = true;
        private bool _freezeRotation;
        [NotCloned] private bool _asleep;

        public Vector2 velocity
        {
            get { return _velocity; }
            set
            {
                _velocity = value;
                _asleep = false;
            }
        }

        public float angularVelocity
        {
            get { return _angularVelocity; }
            set
            {
                _angularVelocity = value;
                _asleep = false;
            }
        }

        public float mass { get { return _mass; } set { _mass = Mathf.Max(1e-4f, value); } }
        public float gravityScale { get { return _gravityScale; } set { _gravityScale = value; } }
        public float drag { get { return _drag; } set { _drag = value; } }
        public float angularDrag { get { return _angularDrag; } set { _angularDrag = value; } }
        public bool isKinematic { get { return _isKinematic; } set { _isKinematic = value; } }
        public bool simulated { get { return _simulated; } set { _simulated = value; } }
        public bool freezeRotation { get { return _freezeRotation; } set { _freezeRotation = value; } }

        public Vector2 position
        {
            get { return transform.position; }
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>The body's angle about z in degrees.</summary>
        public float rotation
        {
            get { return transform.eulerAngles.z; }
            set
            {
                Vector3 euler = transform.eulerAngles;
                transform.rotation = Quaternion.Euler(euler.x, euler.y, value);
            }
        }

        public void MovePosition(Vector2 position)
        {
            this.position = position;
        }

        public void MoveRotation(float angle)
        {
            rotation = angle;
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
            _asleep = false;
        }

        public bool IsSleeping()
        {
            return _asleep || (_velocity.sqrMagnitude < SleepVelocity * SleepVelocity && Mathf.Abs(_angularVelocity) < SleepAngularVelocity);
        }

        public bool IsAwake()
        {
            return !IsSleeping();
        }

        public void Sleep()
        {
            _asleep = true;
            _velocity = Vector2.zero;
            _angularVelocity = 0f;
        }

        public void WakeUp()
        {
            _asleep = false;
        }
    }
}
