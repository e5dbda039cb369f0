// Stand-in for the Unity engine's MeshRenderer, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Draws the mesh of the object's MeshFilter, or the text of its TextMesh.</summary>
    public class MeshRenderer : Renderer
    {
        internal override bool TryGetLocalBounds(out Bounds local)
        {
            GameObject go = gameObject;
            TextMesh text = go != null ? go.GetComponent<TextMesh>() : null;
            if (text != null)
            {
                local = text.LocalBounds();
                return true;
            }
            MeshFilter filter = go != null ? go.GetComponent<MeshFilter>() : null;
            if (filter != null && filter.sharedMesh != null)
            {
                local = filter.sharedMesh.bounds;
                return true;
            }
            local = default(Bounds);
            return false;
        }
    }
}
