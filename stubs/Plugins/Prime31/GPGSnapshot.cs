// Stand-in for the Prime31 Play Game Services plug-in's GPGSnapshot, so the game's code runs here.

namespace Prime31
{
    /// <summary>A saved game as loaded: its data.</summary>
    public class GPGSnapshot
    {
        public byte[] snapshotData;
    }
}
