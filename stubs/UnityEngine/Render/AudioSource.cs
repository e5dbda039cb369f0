// Stand-in for the Unity engine's AudioSource, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Plays nothing aloud but keeps its settings and its play clock on real time: a clip that does not loop
    /// stops playing once its length (over pitch) has passed.
    /// </summary>
    public class AudioSource : Behaviour
    {
        private AudioClip _clip;
        private float _volume = 1f;
        private float _pitch = 1f;
        private bool _loop;
        private bool _mute;
        [NotCloned] private bool _playing;
        [NotCloned] private float _position;
        [NotCloned] private float _clockStart;

        public AudioClip clip { get { return _clip; } set { _clip = value; } }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public float pitch { get { return _pitch; } set { Settle(); _pitch = value; } }
        public bool loop { get { return _loop; } set { Settle(); _loop = value; } }
        public bool mute { get { return _mute; } set { _mute = value; } }

        public bool isPlaying
        {
            get
            {
                Settle();
                return _playing;
            }
        }

        /// <summary>Play position in seconds.</summary>
        public float time
        {
            get
            {
                Settle();
                return _position;
            }
            set
            {
                Settle();
                _position = Math.Max(0f, value);
            }
        }

        public void Play()
        {
            _playing = _clip != null;
            _position = 0f;
            _clockStart = Time.realtimeSinceStartup;
        }

        public void Stop()
        {
            _playing = false;
            _position = 0f;
        }

        private void Settle()
        {
            float now = Time.realtimeSinceStartup;
            if (_playing && _clip != null)
            {
                _position += Math.Max(0f, now - _clockStart) * Math.Abs(_pitch);
                float length = _clip.length;
                if (_position >= length)
                {
                    if (_loop && length > 0f)
                    {
                        _position %= length;
                    }
                    else
                    {
                        _playing = false;
                        _position = 0f;
                    }
                }
            }
            _clockStart = now;
        }
    }
}
