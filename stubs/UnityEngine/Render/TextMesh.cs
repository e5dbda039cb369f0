// Stand-in for the Unity engine's TextMesh, so the game's code runs here.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the text and its look; the text's bounds (read through the MeshRenderer) are laid out with fixed
    /// proportions: a line is lineSpacing em high, a letter half an em wide (bold a little wider), a space a
    /// quarter em, a tab one em, with an em of fontSize / 10 * characterSize world units. Spaces at the ends of a line are not drawn.
    /// </summary>
    public class TextMesh : Component
    {
        private static readonly Regex _richTextTag = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.Compiled);

        private string _text = "";
        private Font _font;
        private int _fontSize;
        private FontStyle _fontStyle;
        private float _characterSize = 1f;
        private float _lineSpacing = 1f;
        private TextAnchor _anchor = TextAnchor.UpperLeft;
        private TextAlignment _alignment = TextAlignment.Left;
        private Color _color = Color.white;

        public string text { get { return _text; } set { _text = value ?? ""; } }
        public Font font { get { return _font; } set { _font = value; } }
        public int fontSize { get { return _fontSize; } set { _fontSize = value; } }
        public FontStyle fontStyle { get { return _fontStyle; } set { _fontStyle = value; } }
        public float characterSize { get { return _characterSize; } set { _characterSize = value; } }
        public float lineSpacing { get { return _lineSpacing; } set { _lineSpacing = value; } }
        public TextAnchor anchor { get { return _anchor; } set { _anchor = value; } }
        public TextAlignment alignment { get { return _alignment; } set { _alignment = value; } }
        public Color color { get { return _color; } set { _color = value; } }

        internal Bounds LocalBounds()
        {
            int size = _fontSize > 0 ? _fontSize : (_font != null ? _font.fontSize : 16);
            float em = size / 10f * _characterSize;
            string shown = _richTextTag.Replace(_text, "");
            string[] lines = shown.Replace("\r", "").Split('\n');
            float letter = (_fontStyle == FontStyle.Bold || _fontStyle == FontStyle.BoldAndItalic ? 0.55f : 0.5f) * em;
            float width = 0f;
            foreach (string line in lines)
            {
                string drawn = line.Trim(' ', '\t');
                float lineWidth = 0f;
                foreach (char c in drawn)
                {
                    lineWidth += c == ' ' ? 0.25f * em : c == '\t' ? em : letter;
                }
                width = Math.Max(width, lineWidth);
            }
            float height = shown.Trim().Length == 0 ? 0f : lines.Length * _lineSpacing * em;
            int column = (int)_anchor % 3;
            int row = (int)_anchor / 3;
            float left = column == 0 ? 0f : column == 1 ? -width / 2f : -width;
            float top = row == 0 ? 0f : row == 1 ? height / 2f : height;
            return new Bounds(new Vector3(left + width / 2f, top - height / 2f, 0f), new Vector3(width, height, 0f));
        }
    }
}
