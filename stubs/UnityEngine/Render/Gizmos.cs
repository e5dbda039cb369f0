// Stand-in for the Unity engine's Gizmos, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Editor-only debug drawing: nothing is drawn here; the colour is kept.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }
}
