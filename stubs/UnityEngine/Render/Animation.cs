// Stand-in for the Unity engine's Animation (the legacy animation component), so the game's code runs here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Holds clips, each with a state by name (the default clip among them); Play marks states playing, nothing moves.</summary>
    public class Animation : Behaviour
    {
        private AnimationClip _clip;
        private AnimationClip[] _clips = new AnimationClip[0];
        private string[] _clipNames = new string[0];
        [NotCloned] private Dictionary<string, AnimationState> _states;

        /// <summary>The default clip; setting it adds it to the clips under its own name.</summary>
        public AnimationClip clip
        {
            get { return _clip; }
            set
            {
                _clip = value;
                if (value != null && GetClip(value.name) == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                return name != null && States.TryGetValue(name, out state) ? state : null;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState state in States.Values)
                {
                    if (state.enabled)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null)
            {
                throw new ArgumentNullException("clip");
            }
            int index = Array.IndexOf(_clipNames, newName);
            if (index >= 0)
            {
                AnimationClip[] clips = (AnimationClip[])_clips.Clone();
                clips[index] = clip;
                _clips = clips;
            }
            else
            {
                AnimationClip[] clips = new AnimationClip[_clips.Length + 1];
                string[] names = new string[_clipNames.Length + 1];
                _clips.CopyTo(clips, 0);
                _clipNames.CopyTo(names, 0);
                clips[_clips.Length] = clip;
                names[_clipNames.Length] = newName;
                _clips = clips;
                _clipNames = names;
            }
            if (_states != null)
            {
                _states[newName] = new AnimationState(clip, newName);
            }
        }

        public AnimationClip GetClip(string name)
        {
            int index = Array.IndexOf(_clipNames, name);
            return index >= 0 ? _clips[index] : null;
        }

        public bool Play()
        {
            return _clip != null && Play(_clip.name);
        }

        public bool Play(string animation)
        {
            AnimationState target = this[animation];
            if (target == null)
            {
                return false;
            }
            foreach (AnimationState state in States.Values)
            {
                state.enabled = state == target;
            }
            // This rewinds the chosen state even when it is already playing; Unity's
            // Animation.Play stops the other animations but leaves an animation that is already
            // playing where it is.
            target.time = 0f;
            return true;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = this[name];
            return state != null && state.enabled;
        }

        public void Stop()
        {
            foreach (AnimationState state in States.Values)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        public void Stop(string name)
        {
            AnimationState state = this[name];
            if (state != null)
            {
                state.enabled = false;
                state.time = 0f;
            }
        }

        private Dictionary<string, AnimationState> States
        {
            get
            {
                if (_states == null)
                {
                    _states = new Dictionary<string, AnimationState>();
                    for (int i = 0; i < _clips.Length; i++)
                    {
                        _states[_clipNames[i]] = new AnimationState(_clips[i], _clipNames[i]);
                    }
                    if (_clip != null && !_states.ContainsKey(_clip.name))
                    {
                        _states[_clip.name] = new AnimationState(_clip, _clip.name);
                    }
                }
                return _states;
            }
        }
    }
}
