// Stand-in for the Unity engine's AnimationCurve, so the game's code runs here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keys sorted by time; Evaluate interpolates between two keys with the Hermite spline of their tangents.</summary>
    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> _keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return _keys.ToArray(); }
            set
            {
                _keys = new List<Keyframe>(value ?? new Keyframe[0]);
                _keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return _keys.Count; } }

        public Keyframe this[int index] { get { return _keys[index]; } }

        public int AddKey(float time, float value)
        {
            return AddKey(new Keyframe(time, value));
        }

        public int AddKey(Keyframe key)
        {
            for (int i = 0; i < _keys.Count; i++)
            {
                if (_keys[i].time == key.time)
                {
                    return -1;
                }
            }
            int index = 0;
            while (index < _keys.Count && _keys[index].time < key.time)
            {
                index++;
            }
            _keys.Insert(index, key);
            return index;
        }

        public float Evaluate(float time)
        {
            int count = _keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = _keys[0];
            Keyframe last = _keys[count - 1];
            if (count == 1)
            {
                return first.value;
            }
            // Outside the key range this stub holds the end values and has no loop or ping-pong.
            // Unity holds them only under its default clamp wrap modes.
            if (time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 1;
            while (_keys[i].time < time)
            {
                i++;
            }
            return Interpolate(_keys[i - 1], _keys[i], time);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        private static float Interpolate(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent) || dt <= 0f)
            {
                return k0.value;
            }
            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            // Tangents are scaled by the key gap for a plain cubic Hermite. Key weights play no
            // part here, though Unity applies them when weighted mode is set.
            float m0 = k0.outTangent * dt;
            float m1 = k1.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * m1;
        }
    }
}
