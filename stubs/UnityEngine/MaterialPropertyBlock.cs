// Stand-in for the Unity engine: not the engine. A property block keeps the values added to it for a renderer
// or a mesh draw; nothing is drawn with them.
namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderPropertyValues Values = new ShaderPropertyValues();

        public void AddColor(string name, Color value)
        {
            AddColor(Shader.PropertyToID(name), value);
        }

        public void AddColor(int nameID, Color value)
        {
            Values.Colors[nameID] = value;
        }

        public void AddFloat(string name, float value)
        {
            AddFloat(Shader.PropertyToID(name), value);
        }

        public void AddFloat(int nameID, float value)
        {
            Values.Floats[nameID] = value;
        }

        public void AddVector(string name, Vector4 value)
        {
            AddVector(Shader.PropertyToID(name), value);
        }

        public void AddVector(int nameID, Vector4 value)
        {
            Values.Vectors[nameID] = value;
        }

        public void AddMatrix(string name, Matrix4x4 value)
        {
            AddMatrix(Shader.PropertyToID(name), value);
        }

        public void AddMatrix(int nameID, Matrix4x4 value)
        {
            Values.Matrices[nameID] = value;
        }

        public void AddTexture(string name, Texture value)
        {
            AddTexture(Shader.PropertyToID(name), value);
        }

        public void AddTexture(int nameID, Texture value)
        {
            Values.Textures[nameID] = value;
        }

        /// <summary>Removes every value added.</summary>
        public void Clear()
        {
            Values.Clear();
        }
    }
}
