using UnityEngine;

/// <summary>
/// Textured quad sized in Width and Height steps. The quad is this control's own copy of the base
/// mesh, scaled from the unscaled vertices so repeated resizes do not compound.
/// </summary>
public class TextureViewControl : ViewControl
{
	[SerializeField]
	private Mesh baseQuadMesh;

	[SerializeField]
	private Texture2D texture;

	[HideInInspector]
	[SerializeField]
	private Mesh textureMesh;

	[HideInInspector]
	[SerializeField]
	private Vector3[] meshVerticies;

	public override void OnViewControlStart()
	{
		if (textureMesh == null)
		{
			RegenerateMesh();
		}
		else
		{
			UpdateSize();
		}

		UpdateTexture();
	}

	public override void OnViewControlValidate()
	{
		if (!IsGamePlaying)
		{
			UpdateSize();
			UpdateTexture();
		}
	}

	/// <summary>
	/// Gives the control a fresh copy of the quad, so a control cloned from another stops sharing
	/// its mesh.
	/// </summary>
	public void RegenerateMesh()
	{
		if (baseQuadMesh != null)
		{
			textureMesh = UnityEngine.Object.Instantiate(baseQuadMesh);
		}
		else
		{
			textureMesh = SpecialEffectsManager.GetQuadMesh();
		}

		meshVerticies = textureMesh.vertices;

		MeshFilter filter = GetComponent<MeshFilter>();
		if (filter != null)
		{
			filter.sharedMesh = textureMesh;
		}

		UpdateSize();
	}

	/// <summary>
	/// Scales the quad and the collider to the current Width and Height, or to the parent's size
	/// under a fill mode.
	/// </summary>
	public void UpdateSize()
	{
		if (textureMesh == null)
		{
			RegenerateMesh();
			return;
		}

		RecalculateViewBounds();
		MeshUtilities.ScaleMesh(ref textureMesh, meshVerticies, new Vector3(viewBounds.size.x, viewBounds.size.y, 1f));
		RecalculateCollider(viewBounds);
	}

	/// <summary>
	/// A control with no texture keeps whatever its material shows.
	/// </summary>
	private void UpdateTexture()
	{
		if (texture != null)
		{
			ApplyPerMaterialProperty("_MainTex", texture);
		}
	}

	/// <summary>
	/// A texture from the data is shown when it changes; no texture hides the quad until one comes.
	/// </summary>
	public override void OnRegisterWorldControlDataProvider(string dataName, IDataDelegateHandler worldControl)
	{
		worldControl.RegisterViewControlForData<Texture2D>(dataName, (x) =>
		{
			if (Renderer != null)
			{
				Renderer.enabled = x != null;
			}

			if (x != texture)
			{
				texture = x;
				UpdateTexture();
			}
		});
	}
}
