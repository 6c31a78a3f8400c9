// Stand-in for the Unity engine: not the engine. Holds the values set on a material or property block,
// by property number, so they can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class ShaderPropertyValues
    {
        public readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Vector4> Vectors = new Dictionary<int, Vector4>();
        public readonly Dictionary<int, Matrix4x4> Matrices = new Dictionary<int, Matrix4x4>();
        public readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        public void Clear()
        {
            Colors.Clear();
            Floats.Clear();
            Vectors.Clear();
            Matrices.Clear();
            Textures.Clear();
        }

        public void CopyFrom(ShaderPropertyValues source)
        {
            Clear();
            foreach (KeyValuePair<int, Color> pair in source.Colors) Colors.Add(pair.Key, pair.Value);
            foreach (KeyValuePair<int, float> pair in source.Floats) Floats.Add(pair.Key, pair.Value);
            foreach (KeyValuePair<int, Vector4> pair in source.Vectors) Vectors.Add(pair.Key, pair.Value);
            foreach (KeyValuePair<int, Matrix4x4> pair in source.Matrices) Matrices.Add(pair.Key, pair.Value);
            foreach (KeyValuePair<int, Texture> pair in source.Textures) Textures.Add(pair.Key, pair.Value);
        }
    }
}
