// Stand-in for the Unity engine's MeshFilter, so the game's code runs here.
namespace UnityEngine
{
    /// <summary>Holds the mesh a MeshRenderer draws; mesh gives this filter its own copy on first use, as the engine does.</summary>
    public class MeshFilter : Component
    {
        private Mesh _sharedMesh;
        [NotCloned] private bool _meshInstanced;

        public Mesh sharedMesh
        {
            get { return _sharedMesh; }
            set
            {
                _sharedMesh = value;
                _meshInstanced = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (_sharedMesh == null)
                {
                    _sharedMesh = new Mesh();
                    _meshInstanced = true;
                }
                else if (!_meshInstanced)
                {
                    Mesh copy = (Mesh)Object.Instantiate(_sharedMesh);
                    copy.name = _sharedMesh.name + " Instance";
                    _sharedMesh = copy;
                    _meshInstanced = true;
                }
                return _sharedMesh;
            }
            set
            {
                _sharedMesh = value;
                _meshInstanced = true;
            }
        }
    }
}
