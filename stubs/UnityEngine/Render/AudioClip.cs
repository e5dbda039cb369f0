// Stand-in for the Unity engine's AudioClip, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>A sound known by name and length (samples over frequency); no sound data is kept.</summary>
    public class AudioClip : Object
    {
        private int _samples;
        private int _channels = 1;
        private int _frequency = 44100;

        /// <summary>A silent clip of no length, the placeholder for missing audio.</summary>
        public AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0 || frequency <= 0 || lengthSamples < 0)
            {
                throw new ArgumentException("AudioClip.Create: channels and frequency must be positive, length not negative");
            }
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip._samples = lengthSamples;
            clip._channels = channels;
            clip._frequency = frequency;
            return clip;
        }

        public int samples { get { return _samples; } }
        public int channels { get { return _channels; } }
        public int frequency { get { return _frequency; } }

        /// <summary>Length in seconds.</summary>
        public float length { get { return (float)_samples / _frequency; } }
    }
}
