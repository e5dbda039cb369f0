// Stand-in for the Unity engine's ForceMode2D, so the game's code runs here.
namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1
    }
}
