// Stand-in for the Unity engine's Mesh, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>A mesh known by its bounds, which is all the game reads of one.</summary>
    public class Mesh : Object
    {
        private Bounds _bounds;

        public Mesh()
        {
        }

        public Bounds bounds { get { return _bounds; } set { _bounds = value; } }
    }
}
