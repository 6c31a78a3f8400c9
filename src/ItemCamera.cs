/*
 * Renders the attached camera once, on demand, into a square offscreen texture and writes it as a
 * PNG named from assetPath and assetName. Start turns the camera off and deactivates the object,
 * so images come only from TakeSnapshot, which calls Render itself.
 */
using System;
using System.IO;
using UnityEngine;

public class ItemCamera : MonoBehaviourBase
{
	[SerializeField]
	private Transform anchorObject;

	[SerializeField]
	[HideInInspector]
	private string assetPath = string.Empty;

	[SerializeField]
	private string assetName = "snapshot";

	private void Start()
	{
		base.camera.enabled = false;
		base.gameObject.SetActive(false);
	}

	public void TakeSnapshot()
	{
		Camera camera = base.camera;
		camera.ResetAspect();
		// The anchor is moved in x and y onto the world point at the view centre, keeping its own
		// z, so it sits centred in the image.
		if (this.anchorObject != null)
		{
			Vector3 viewCentre = camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 0f));
			Vector3 anchorPosition = this.anchorObject.position;
			anchorPosition.x = viewCentre.x;
			anchorPosition.y = viewCentre.y;
			this.anchorObject.position = anchorPosition;
		}
		RenderTexture previousActive = RenderTexture.active;
		// The side is the next power of two of the larger pixel dimension; for example, a 300×200
		// camera gives 512.
		int textureSize = Mathf.NextPowerOfTwo(Mathf.Max(camera.pixelWidth, camera.pixelHeight));
		RenderTexture renderTexture = RenderTexture.GetTemporary(textureSize, textureSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default, 8);
		renderTexture.filterMode = FilterMode.Trilinear;
		renderTexture.anisoLevel = 9;
		// ReadPixels reads from RenderTexture.active, so the target must be active here, and the
		// previous target is restored afterwards.
		RenderTexture.active = renderTexture;
		camera.targetTexture = renderTexture;
		GL.Clear(false, true, Color.clear);
		camera.Render();
		Texture2D texture2D = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
		texture2D.filterMode = FilterMode.Trilinear;
		texture2D.anisoLevel = 9;
		Color32[] clearPixels = new Color32[texture2D.width * texture2D.height];
		for (int i = 0; i < clearPixels.Length; i++)
		{
			clearPixels[i] = Color.clear;
		}
		texture2D.SetPixels32(clearPixels);
		// The render texture is textureSize square, so both offsets are zero and the whole image is
		// copied.
		texture2D.ReadPixels(new Rect(0f, 0f, renderTexture.width, renderTexture.height), textureSize / 2 - renderTexture.width / 2, textureSize / 2 - renderTexture.height / 2);
		texture2D.Apply();
		camera.targetTexture = null;
		RenderTexture.ReleaseTemporary(renderTexture);
		RenderTexture.active = previousActive;
		byte[] bytes = texture2D.EncodeToPNG();
		string path = this.assetPath + "/" + this.assetName + ".png";
		File.WriteAllBytes(path, bytes);
		// A Texture2D isn't freed by garbage collection, so it is destroyed once its bytes are
		// encoded.
		UnityEngine.Object.DestroyImmediate(texture2D);
	}
}
