// Stand-in for the Prime31 Play Game Services plug-in's GPGSnapshotConflictPolicy, so the game's code runs here.

namespace Prime31
{
    /// <summary>Which version of a saved game wins when two devices disagree.</summary>
    public enum GPGSnapshotConflictPolicy
    {
        LongestPlaytime,
    }
}
