// Stand-in for the Spine runtime's Slot, so the game's code runs here.

namespace Spine
{
    /// <summary>One slot of a skeleton; A is its colour's alpha.</summary>
    public class Slot
    {
        public float A { get; set; } = 1f;
    }
}
