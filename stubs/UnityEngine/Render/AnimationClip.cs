// Stand-in for the Unity engine's AnimationClip, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>An animation known by name and length; no curves are kept.</summary>
    public class AnimationClip : Object
    {
        public AnimationClip()
        {
        }

        public float length { get; set; }
    }
}
