// Stand-in for the Unity engine's standard image effects: not the engine. Shared steps of the image effects.
using UnityEngine;

public static class ImageEffects
{
    /// <summary>
    /// Gives the twirl or vortex material its centre, radius and angle and draws the source
    /// through it. No shader runs here, so the destination receives the source unchanged.
    /// </summary>
    public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
    {
        material.SetVector("_CenterRadius", new Vector4(center.x, center.y, radius.x, radius.y));
        material.SetFloat("_Angle", angle * Mathf.Deg2Rad);
        Graphics.Blit(source, destination, material);
    }
}
