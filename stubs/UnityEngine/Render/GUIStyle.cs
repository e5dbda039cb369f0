// Stand-in for the Unity engine's GUIStyle, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>How immediate-mode GUI draws a control; kept, not drawn.</summary>
    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            font = other.font;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
        }

        public TextAnchor alignment { get; set; }

        public Font font { get; set; }

        public int fontSize { get; set; }

        public FontStyle fontStyle { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
}
