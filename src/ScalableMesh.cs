using UnityEngine;

/// <summary>
/// A mesh that keeps its starting vertices, so Scale always works from the original shape and
/// repeated calls never compound.
/// </summary>
public class ScalableMesh
{
	private Mesh mesh;
	private readonly Vector3[] baseVertices;

	/// <summary>
	/// With copy set the scalable mesh scales its own copy, so the given mesh (e.g. a pooled quad)
	/// stays untouched and may be released at once. Without it the given mesh itself is scaled.
	/// </summary>
	public ScalableMesh(Mesh source, bool copy = false)
	{
		mesh = copy ? Object.Instantiate(source) : source;
		baseVertices = mesh.vertices;
	}

	public Mesh Mesh
	{
		get { return mesh; }
	}

	public void Scale(float scale)
	{
		MeshUtilities.ScaleMesh(ref mesh, baseVertices, scale);
	}
}
