// Stand-in for the Unity engine's GUIStyleState, so the game's code runs here.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }

        public Color textColor { get; set; } = Color.black;
    }
}
