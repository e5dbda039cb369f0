// Stand-in for the Unity engine's Renderer, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps its materials and sorting; bounds are the drawn shape's local bounds carried into the world by the
    /// transform; isVisible tells whether an enabled camera's view takes them in.
    /// </summary>
    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material[] _materials = new Material[0];
        [NotCloned] private bool _materialsInstanced;
        private int _sortingOrder;
        private string _sortingLayerName = "Default";

        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        public int sortingOrder { get { return _sortingOrder; } set { _sortingOrder = value; } }

        public string sortingLayerName { get { return _sortingLayerName; } set { _sortingLayerName = value ?? "Default"; } }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                Material[] updated = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
                updated[0] = value;
                _materials = updated;
                _materialsInstanced = false;
            }
        }

        /// <summary>A copy of the material array; changing its items does not change the renderer.</summary>
        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set
            {
                _materials = value != null ? (Material[])value.Clone() : new Material[0];
                _materialsInstanced = false;
            }
        }

        /// <summary>This renderer's own copy of its first material, made on first use as the engine does.</summary>
        public Material material
        {
            get
            {
                InstanceMaterials();
                return _materials[0];
            }
            set
            {
                sharedMaterial = value;
                _materialsInstanced = true;
            }
        }

        public Material[] materials
        {
            get
            {
                InstanceMaterials();
                return (Material[])_materials.Clone();
            }
            set
            {
                sharedMaterials = value;
                _materialsInstanced = true;
            }
        }

        public Bounds bounds
        {
            get
            {
                Bounds local;
                Transform t = transform;
                if (t == null)
                {
                    return default(Bounds);
                }
                if (!TryGetLocalBounds(out local))
                {
                    return new Bounds(t.position, Vector3.zero);
                }
                return ToWorld(t, local);
            }
        }

        public bool isVisible
        {
            get
            {
                if (!_enabled || gameObject == null || !gameObject.activeInHierarchy)
                {
                    return false;
                }
                Bounds world = bounds;
                foreach (Camera camera in Camera.allCameras)
                {
                    if ((camera.cullingMask & (1 << gameObject.layer)) != 0 && camera.Sees(world))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The drawn shape's bounds in the object's own space; false when there is nothing to draw.</summary>
        internal virtual bool TryGetLocalBounds(out Bounds local)
        {
            local = default(Bounds);
            return false;
        }

        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 min = local.min;
            Vector3 max = local.max;
            Vector3 first = t.TransformPoint(min);
            Bounds world = new Bounds(first, Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                world.Encapsulate(t.TransformPoint(corner));
            }
            return world;
        }

        private void InstanceMaterials()
        {
            if (_materialsInstanced && _materials.Length > 0)
            {
                return;
            }
            if (_materials.Length == 0)
            {
                // A renderer with no material still draws with the engine's default one.
                Material fallback = new Material(Shader.Find("Standard"));
                fallback.name = "Default-Material";
                _materials = new Material[] { fallback };
            }
            Material[] instances = new Material[_materials.Length];
            for (int i = 0; i < _materials.Length; i++)
            {
                Material source = _materials[i];
                if (source == null)
                {
                    continue;
                }
                instances[i] = new Material(source);
                instances[i].name = source.name.EndsWith(" (Instance)", StringComparison.Ordinal) ? source.name : source.name + " (Instance)";
            }
            _materials = instances;
            _materialsInstanced = true;
        }
    }
}
