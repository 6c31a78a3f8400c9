// Stand-in for the Unity engine: not the engine. LayerMask: the names of the 32 object layers.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // The engine's built-in layers. The project's own layer names (set in the editor) are
        // given the next free user layer (8 to 31) the first time they are asked for.
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
        };

        private static int nextUserLayer = 8;

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            lock (layers)
            {
                int layer;
                if (layers.TryGetValue(layerName, out layer))
                    return layer;
                if (nextUserLayer > 31)
                    return -1;
                layer = nextUserLayer++;
                layers[layerName] = layer;
                return layer;
            }
        }
    }
}
