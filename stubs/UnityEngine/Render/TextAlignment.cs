// Stand-in for the Unity engine's TextAlignment, so the game's code runs here.
namespace UnityEngine
{
    public enum TextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }
}
