// Stand-in for the Unity engine's ParticleSystem, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Draws no particles but keeps the system's clock as the engine does: Play runs it on game time scaled by
    /// playbackSpeed, a system that does not loop ends once duration plus startLifetime have passed, Simulate moves
    /// the clock on and leaves the system paused, Stop ends it. A system that plays on awake starts the
    /// first time it is looked at.
    /// </summary>
    public class ParticleSystem : Component
    {
        private enum State
        {
            NotStarted,
            Playing,
            Paused,
            Stopped
        }

        [NotCloned] private State _state = State.NotStarted;
        [NotCloned] private float _elapsed;
        [NotCloned] private float _clockStart;
        private bool _loop = true;
        private bool _playOnAwake = true;
        private float _duration = 5f;
        private float _startLifetime = 5f;
        private float _playbackSpeed = 1f;

        public bool loop { get { return _loop; } set { _loop = value; } }
        public bool playOnAwake { get { return _playOnAwake; } set { _playOnAwake = value; } }
        public float duration { get { return _duration; } set { _duration = Math.Max(0.05f, value); } }
        public float startLifetime { get { return _startLifetime; } set { _startLifetime = value; } }

        public float playbackSpeed
        {
            get { return _playbackSpeed; }
            set
            {
                Settle();
                _playbackSpeed = value;
            }
        }

        public bool isPlaying
        {
            get
            {
                Settle();
                return _state == State.Playing;
            }
        }

        /// <summary>Time into the current cycle, from 0 to duration.</summary>
        public float time
        {
            get
            {
                Settle();
                return _loop ? _elapsed % _duration : Math.Min(_elapsed, _duration);
            }
            set
            {
                Settle();
                _elapsed = Math.Max(0f, value);
            }
        }

        public void Play()
        {
            Play(true);
        }

        public void Play(bool withChildren)
        {
            Settle();
            if (_state != State.Paused && _state != State.Playing)
            {
                _elapsed = 0f;
            }
            _state = State.Playing;
            _clockStart = Time.time;
            ForChildren(withChildren, p => p.Play(false));
        }

        public void Pause()
        {
            Pause(true);
        }

        public void Pause(bool withChildren)
        {
            Settle();
            if (_state == State.Playing)
            {
                _state = State.Paused;
            }
            ForChildren(withChildren, p => p.Pause(false));
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            Settle();
            _state = State.Stopped;
            ForChildren(withChildren, p => p.Stop(false));
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool withChildren)
        {
            Settle();
            if (_state != State.Playing)
            {
                _elapsed = 0f;
            }
            ForChildren(withChildren, p => p.Clear(false));
        }

        public void Simulate(float t)
        {
            Simulate(t, true, true);
        }

        public void Simulate(float t, bool withChildren)
        {
            Simulate(t, withChildren, true);
        }

        /// <summary>Moves the clock on by t (from the start when restart is set) and leaves the system paused.</summary>
        public void Simulate(float t, bool withChildren, bool restart)
        {
            Settle();
            if (restart)
            {
                _elapsed = 0f;
            }
            _elapsed += Math.Max(0f, t);
            _state = State.Paused;
            ForChildren(withChildren, p => p.Simulate(t, false, restart));
        }

        /// <summary>Brings the clock up to now and ends a finished system that does not loop.</summary>
        private void Settle()
        {
            float now = Time.time;
            if (_state == State.NotStarted)
            {
                _state = _playOnAwake ? State.Playing : State.Stopped;
                _elapsed = 0f;
                _clockStart = now;
                return;
            }
            if (_state == State.Playing)
            {
                _elapsed += Math.Max(0f, now - _clockStart) * _playbackSpeed;
                _clockStart = now;
                if (!_loop && _elapsed >= _duration + _startLifetime)
                {
                    _state = State.Stopped;
                }
            }
        }

        private void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren || gameObject == null)
            {
                return;
            }
            foreach (ParticleSystem child in gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                if (child != this)
                {
                    action(child);
                }
            }
        }
    }
}
