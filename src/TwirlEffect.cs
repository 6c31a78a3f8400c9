/*
 * Distorts each rendered frame with ImageEffects.RenderDistortion using these angle, centre and
 * radius fields; defaults centre it at (0.5, 0.5) with radius 0.3.
 */
using UnityEngine;

[AddComponentMenu ("Image Effects/Displacement/Twirl")]
[ExecuteInEditMode]
public class TwirlEffect : ImageEffectBase {
	public Vector2 radius = new Vector2(0.3F, 0.3F);
	public float  angle = 50;
	public Vector2 center = new Vector2(0.5F, 0.5F);

	void OnRenderImage (RenderTexture source, RenderTexture destination) {		
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);		
    }
}
