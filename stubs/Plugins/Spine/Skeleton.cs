// Stand-in for the Spine runtime's Skeleton, so the game's code runs here.
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A skeleton's slots (the attachments it draws), in draw order.</summary>
    public class Skeleton
    {
        public List<Slot> slots = new List<Slot>();
    }
}
