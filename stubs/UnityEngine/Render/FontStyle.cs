// Stand-in for the Unity engine's FontStyle, so the game's code runs here.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3
    }
}
