using System;
using UnityEngine;

/// <summary>
/// Renders a location's hull mesh from straight above into a texture, for the screens that show
/// the locations of a campaign.
/// </summary>
public sealed class LocationSnapshotGenerator : Singleton<LocationSnapshotGenerator>
{
	/// <summary>
	/// Width and height of a snapshot in pixels.
	/// </summary>
	private const int SnapshotSize = 256;
	/// <summary>
	/// Room left around the hull, as a share of its size.
	/// </summary>
	private const float SnapshotMargin = 0.05f;

	private Camera snapshotCamera;

	/// <summary>
	/// Raised with each snapshot taken and the location it shows.
	/// </summary>
	public static event Action<Texture2D, LocationGameModel> OnSnapshotTaken;

	/// <summary>
	/// Draws the mesh with the material at the world position, seen from above with the top of
	/// the image towards +z and a clear background, and raises OnSnapshotTaken with the result
	/// before returning.
	/// </summary>
	public static void TakeLocationSnapshot(Mesh mesh, Material material, Vector3 position, LocationGameModel location)
	{
		if (mesh == null || material == null)
		{
			Debug.LogWarning("A location snapshot needs a mesh and a material.");
			return;
		}
		Camera camera = Instance.GetSnapshotCamera();
		int layer = LayerMask.NameToLayer("Hull");
		if (layer < 0)
		{
			layer = 0;
		}

		Bounds bounds = mesh.bounds;
		Vector3 centre = position + bounds.center;
		Vector3 extents = bounds.extents;
		camera.orthographic = true;
		camera.orthographicSize = Mathf.Max(Mathf.Max(extents.x, extents.z), 0.01f) * (1f + SnapshotMargin);
		camera.transform.position = centre + Vector3.up * (extents.y + 10f);
		camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);

		RenderTexture previousActive = RenderTexture.active;
		RenderTexture renderTexture = RenderTexture.GetTemporary(SnapshotSize, SnapshotSize);
		camera.targetTexture = renderTexture;
		RenderTexture.active = renderTexture;
		// Cleared to transparent so only the hull shows in the snapshot.
		GL.Clear(true, true, Color.clear);
		Graphics.DrawMesh(mesh, position, Quaternion.identity, material, layer, camera);
		camera.Render();

		Texture2D snapshot = new Texture2D(SnapshotSize, SnapshotSize, TextureFormat.ARGB32, false);
		snapshot.wrapMode = TextureWrapMode.Clamp;
		snapshot.ReadPixels(new Rect(0f, 0f, SnapshotSize, SnapshotSize), 0, 0);
		snapshot.Apply();

		camera.targetTexture = null;
		RenderTexture.active = previousActive;
		RenderTexture.ReleaseTemporary(renderTexture);

		if (OnSnapshotTaken != null)
		{
			OnSnapshotTaken(snapshot, location);
		}
	}

	/// <summary>
	/// The camera is kept switched off, so it renders only when a snapshot is taken.
	/// </summary>
	private Camera GetSnapshotCamera()
	{
		if (snapshotCamera == null)
		{
			GameObject holder = new GameObject("Location Snapshot Camera");
			holder.transform.parent = transform;
			snapshotCamera = holder.AddComponent<Camera>();
			snapshotCamera.enabled = false;
		}
		return snapshotCamera;
	}
}
