// Stand-in for the Unity engine's GUI, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Immediate-mode GUI: there is no screen here, so controls draw nothing; the colour is kept.</summary>
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }
    }
}
