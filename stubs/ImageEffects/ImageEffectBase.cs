// Stand-in for the Unity engine's standard image effects: not the engine. The base of a full-screen effect:
// it holds the effect's shader and makes the material drawn with it; nothing is drawn here.
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ImageEffectBase : MonoBehaviour
{
    /// <summary>The shader the effect draws with.</summary>
    public Shader shader;

    private Material effectMaterial;

    /// <summary>A material of the effect's shader, made on first use and kept out of the scene.</summary>
    protected Material material
    {
        get
        {
            if (effectMaterial == null)
            {
                effectMaterial = new Material(shader);
                effectMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return effectMaterial;
        }
    }

    /// <summary>An effect without a shader cannot draw, so it turns itself off.</summary>
    protected virtual void Start()
    {
        if (shader == null)
        {
            enabled = false;
        }
    }

    /// <summary>The material is made again the next time it is needed.</summary>
    protected virtual void OnDisable()
    {
        if (effectMaterial != null)
        {
            Object.DestroyImmediate(effectMaterial);
        }
    }
}
