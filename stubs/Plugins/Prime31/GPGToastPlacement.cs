// Stand-in for the Prime31 Play Game Services plug-in's GPGToastPlacement, so the game's code runs here.

namespace Prime31
{
    /// <summary>Where the service's pop-up notes appear.</summary>
    public enum GPGToastPlacement
    {
        TOP_CENTER,
    }
}
