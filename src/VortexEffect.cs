/*
 * Makes the same distortion call with the same parameters as the twirl effect, but with a default
 * radius of 0.4 instead of 0.3.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu ("Image Effects/Displacement/Vortex")]
public class VortexEffect : ImageEffectBase {
	public Vector2 radius = new Vector2(0.4F, 0.4F);
	public float  angle = 50;
	public Vector2 center = new Vector2(0.5F, 0.5F);
	
	void OnRenderImage (RenderTexture source, RenderTexture destination) {		
		ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
	}
}
