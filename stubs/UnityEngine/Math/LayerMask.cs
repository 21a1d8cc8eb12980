// Stand-in for the Unity engine (UnityEngine): LayerMask, a 32-bit layer mask, and the layer-name table.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask mask; mask.m_Mask = intVal; return mask; }

        // The project's layer settings are not here: Unity's built-in layers keep their indices and any
        // other name takes the next free index from 8 the first time it is asked for, stable for the process.
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };
        static int nextFreeLayer = 8;

        public static int NameToLayer(string layerName)
        {
            lock (layers) {
                int layer;
                if (!layers.TryGetValue(layerName, out layer)) {
                    if (nextFreeLayer > 31) return -1;
                    layer = nextFreeLayer++;
                    layers.Add(layerName, layer);
                }
                return layer;
            }
        }
    }
}
