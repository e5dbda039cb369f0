// Stand-in for the Unity engine's Font, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>A font known by name; text is measured with fixed proportions of the font size.</summary>
    public class Font : Object
    {
        public Font()
        {
        }

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>The size text takes when a TextMesh's fontSize is 0.</summary>
        public int fontSize { get; set; } = 16;
    }
}
