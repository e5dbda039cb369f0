// Stand-in for the Unity engine's AnimationState, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>The play settings of one clip on an Animation component.</summary>
    public class AnimationState
    {
        internal AnimationState(AnimationClip clip, string name)
        {
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; private set; }

        public string name { get; set; }

        public float speed { get; set; } = 1f;

        public float time { get; set; }

        public bool enabled { get; set; }

        public float length { get { return clip != null ? clip.length : 0f; } }
    }
}
