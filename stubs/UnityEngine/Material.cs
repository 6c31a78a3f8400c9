// Stand-in for the Unity engine: not the engine. A material keeps the colours, numbers, vectors, textures and
// keywords set on it by property name, so what the game sets it can read back; nothing is drawn with them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private static readonly int colorId = Shader.PropertyToID("_Color");
        private static readonly int mainTextureId = Shader.PropertyToID("_MainTex");

        private ShaderPropertyValues values = new ShaderPropertyValues();
        private HashSet<string> keywords = new HashSet<string>(StringComparer.Ordinal);

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>Makes a copy of a material, with its shader and all its values.</summary>
        public Material(Material source)
        {
            name = source.name;
            CopyFrom(source);
        }

        public Shader shader { get; set; }

        /// <summary>Order of drawing; 2000 is the engine's queue for solid geometry.</summary>
        public int renderQueue { get; set; } = 2000;

        /// <summary>The "_Color" property.</summary>
        public Color color
        {
            get { return GetColor(colorId); }
            set { SetColor(colorId, value); }
        }

        /// <summary>The "_MainTex" property.</summary>
        public Texture mainTexture
        {
            get { return values.Textures.TryGetValue(mainTextureId, out Texture texture) ? texture : null; }
            set { SetTexture(mainTextureId, value); }
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            values.Colors[nameID] = value;
        }

        /// <summary>The colour last set under the name; clear (all zero) when none was set.</summary>
        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            return values.Colors.TryGetValue(nameID, out Color value) ? value : default(Color);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            values.Floats[nameID] = value;
        }

        /// <summary>The number last set under the name; 0 when none was set.</summary>
        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            return values.Floats.TryGetValue(nameID, out float value) ? value : 0f;
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            values.Vectors[nameID] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            values.Textures[nameID] = value;
        }

        /// <summary>
        /// Whether the material has the property. No shader says which properties there are, so
        /// a material has those a value was set for.
        /// </summary>
        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        public bool HasProperty(int nameID)
        {
            return values.Colors.ContainsKey(nameID) || values.Floats.ContainsKey(nameID) || values.Vectors.ContainsKey(nameID)
                || values.Textures.ContainsKey(nameID);
        }

        /// <summary>Readies a pass of the shader for drawing by hand in the engine; here there is nothing to ready, so it always succeeds.</summary>
        public bool SetPass(int pass)
        {
            return true;
        }

        public void EnableKeyword(string keyword)
        {
            keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            keywords.Remove(keyword);
        }

        /// <summary>Takes over the shader, queue, values and keywords of another material, each kept apart from it.</summary>
        internal void CopyFrom(Material source)
        {
            shader = source.shader;
            renderQueue = source.renderQueue;
            values = new ShaderPropertyValues();
            values.CopyFrom(source.values);
            keywords = new HashSet<string>(source.keywords, StringComparer.Ordinal);
        }
    }
}
