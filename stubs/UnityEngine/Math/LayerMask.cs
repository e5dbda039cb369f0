// Stand-in for the Unity engine's LayerMask, so the game's code runs here.
using System;

namespace UnityEngine
{
    /// <summary>Layer names come from a fixed table: the engine's built-in layers and the game's own from index 8 on.</summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] _layerNames = CreateLayerNames();

        private int _mask;

        public int value { get { return _mask; } set { _mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask._mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = default(LayerMask);
            mask._mask = intVal;
            return mask;
        }

        public static string LayerToName(int layer)
        {
            if (layer < 0 || layer >= _layerNames.Length)
            {
                return string.Empty;
            }
            return _layerNames[layer] ?? string.Empty;
        }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
            {
                return -1;
            }
            return Array.IndexOf(_layerNames, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                if (layer != -1)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }

        private static string[] CreateLayerNames()
        {
            string[] names = new string[32];
            names[0] = "Default";
            names[1] = "TransparentFX";
            names[2] = "Ignore Raycast";
            names[4] = "Water";
            names[5] = "UI";
            names[8] = "GUI_MENU";
            names[9] = "PROJECTILE";
            names[10] = "TERRAIN";
            names[11] = "ROOM_TILE";
            names[12] = "ROOM_DECORS";
            return names;
        }
    }
}
