/*
 * Copies each rendered frame to the destination through the material supplied by ImageEffectBase,
 * applying its shader unchanged.
 */
using UnityEngine;

[AddComponentMenu ("Image Effects/Color Adjustments/Sepia Tone")]
[ExecuteInEditMode]
public class SepiaToneEffect : ImageEffectBase {
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		Graphics.Blit (source, destination, material);
	}
}
