using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Renders every playing special effect each frame on the game clock, and hands out what the
/// effects draw with: pooled quad meshes, one shared cube mesh, materials loaded by name and one
/// shared property block.
/// </summary>
public sealed class SpecialEffectsManager : Singleton<SpecialEffectsManager>
{
	/// <summary>
	/// Materials are loaded from Resources under this folder.
	/// </summary>
	private const string MaterialsFolder = "Materials/";

	private readonly List<SpecialEffect> specialEffects = new List<SpecialEffect>();
	/// <summary>
	/// The effects rendered this frame, copied so an effect may end itself or start another while
	/// it renders.
	/// </summary>
	private readonly List<SpecialEffect> renderingEffects = new List<SpecialEffect>();
	private readonly Dictionary<string, Material> sharedMaterials = new Dictionary<string, Material>();
	/// <summary>
	/// Released quad meshes, handed out again before new ones are made.
	/// </summary>
	private readonly Stack<Mesh> releasedQuadMeshes = new Stack<Mesh>();
	private readonly HashSet<Mesh> releasedQuadMeshSet = new HashSet<Mesh>();
	private Mesh cubeMesh;
	private MaterialPropertyBlock sharedMaterialBlock;

	/// <summary>
	/// The unit quad: in the xy plane, centred, facing -z like the engine's quad, so drawing it
	/// turned 90 degrees about x lays it face up on the map.
	/// </summary>
	private static readonly Vector3[] QuadVertices = new Vector3[]
	{
		new Vector3(-0.5f, -0.5f, 0f),
		new Vector3(0.5f, -0.5f, 0f),
		new Vector3(-0.5f, 0.5f, 0f),
		new Vector3(0.5f, 0.5f, 0f)
	};
	private static readonly Vector2[] QuadUVs = new Vector2[]
	{
		new Vector2(0f, 0f),
		new Vector2(1f, 0f),
		new Vector2(0f, 1f),
		new Vector2(1f, 1f)
	};
	private static readonly int[] QuadTriangles = new int[] { 0, 3, 1, 3, 0, 2 };

	/// <summary>
	/// One block shared by every user; each clears and refills it before drawing with it.
	/// </summary>
	public static MaterialPropertyBlock SharedMaterialBlock
	{
		get
		{
			SpecialEffectsManager manager = Instance;
			if (manager.sharedMaterialBlock == null)
			{
				manager.sharedMaterialBlock = new MaterialPropertyBlock();
			}
			return manager.sharedMaterialBlock;
		}
	}

	/// <summary>
	/// Called by SpecialEffect.Play; the effect is rendered every frame from then on.
	/// </summary>
	public static void RegisterSFX(SpecialEffect specialEffect)
	{
		SpecialEffectsManager manager = Instance;
		if (!manager.specialEffects.Contains(specialEffect))
		{
			manager.specialEffects.Add(specialEffect);
		}
	}

	/// <summary>
	/// Called by SpecialEffect.Destroy; the effect is no longer rendered.
	/// </summary>
	public static void DestroySFX(SpecialEffect specialEffect)
	{
		Instance.specialEffects.Remove(specialEffect);
	}

	/// <summary>
	/// Destroys every playing effect, so each cleans up and gives back its meshes.
	/// </summary>
	public static void DestroyAllSpecialEffects()
	{
		SpecialEffectsManager manager = Instance;
		SpecialEffect[] playing = manager.specialEffects.ToArray();
		foreach (SpecialEffect specialEffect in playing)
		{
			specialEffect.Destroy();
		}
		manager.specialEffects.Clear();
	}

	/// <summary>
	/// A unit quad for the caller alone, which may scale its vertices. Give it back with
	/// ReleaseQuadMesh when done; a released quad is handed out again at its unit size.
	/// </summary>
	public static Mesh GetQuadMesh()
	{
		SpecialEffectsManager manager = Instance;
		Mesh mesh;
		if (manager.releasedQuadMeshes.Count > 0)
		{
			mesh = manager.releasedQuadMeshes.Pop();
			manager.releasedQuadMeshSet.Remove(mesh);
		}
		else
		{
			mesh = new Mesh();
			mesh.name = "Special Effect Quad";
		}
		mesh.vertices = (Vector3[])QuadVertices.Clone();
		mesh.uv = (Vector2[])QuadUVs.Clone();
		mesh.triangles = (int[])QuadTriangles.Clone();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	public static void ReleaseQuadMesh(Mesh mesh)
	{
		SpecialEffectsManager manager = Instance;
		// A mesh given back twice is pooled once.
		if (mesh != null && manager.releasedQuadMeshSet.Add(mesh))
		{
			manager.releasedQuadMeshes.Push(mesh);
		}
	}

	/// <summary>
	/// The unit cube, centred, shared by every caller.
	/// </summary>
	public static Mesh GetCubeMesh()
	{
		SpecialEffectsManager manager = Instance;
		if (manager.cubeMesh == null)
		{
			manager.cubeMesh = MakeCubeMesh();
		}
		return manager.cubeMesh;
	}

	public static Material GetMaterial(string materialName)
	{
		return GetMaterial(materialName, false);
	}

	/// <summary>
	/// The material of that name. Without createInstance every caller gets the same shared
	/// material; with it the caller gets its own copy, to change and destroy as it likes.
	/// </summary>
	public static Material GetMaterial(string materialName, bool createInstance)
	{
		SpecialEffectsManager manager = Instance;
		Material material;
		if (!manager.sharedMaterials.TryGetValue(materialName, out material) || material == null)
		{
			material = Resources.Load<Material>(MaterialsFolder + materialName);
			if (material == null)
			{
				Debug.LogWarning("Special effect material " + materialName + " could not be loaded; a plain one stands in.");
				material = new Material((Shader)null);
				material.name = materialName;
			}
			manager.sharedMaterials[materialName] = material;
		}
		if (createInstance)
		{
			return UnityEngine.Object.Instantiate(material);
		}
		return material;
	}

	private void Update()
	{
		if (specialEffects.Count == 0)
		{
			return;
		}
		// Effects run on the game clock, so they stand still while time is paused.
		float deltaTime = TimeManager.DeltaTime;
		renderingEffects.Clear();
		renderingEffects.AddRange(specialEffects);
		foreach (SpecialEffect specialEffect in renderingEffects)
		{
			if (!specialEffect.IsDestroyed)
			{
				specialEffect.Render(deltaTime);
			}
		}
		renderingEffects.Clear();
	}

	private static Mesh MakeCubeMesh()
	{
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> uvs = new List<Vector2>();
		List<int> triangles = new List<int>();
		AddCubeFace(vertices, uvs, triangles, Vector3.forward, Vector3.up, -Vector3.right);
		AddCubeFace(vertices, uvs, triangles, -Vector3.forward, Vector3.up, Vector3.right);
		AddCubeFace(vertices, uvs, triangles, Vector3.right, Vector3.up, Vector3.forward);
		AddCubeFace(vertices, uvs, triangles, -Vector3.right, Vector3.up, -Vector3.forward);
		AddCubeFace(vertices, uvs, triangles, Vector3.up, Vector3.forward, Vector3.right);
		AddCubeFace(vertices, uvs, triangles, Vector3.down, Vector3.forward, -Vector3.right);

		Mesh mesh = new Mesh();
		mesh.name = "Special Effect Cube";
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		return mesh;
	}

	/// <summary>
	/// Adds the face of the unit cube on the side the normal points to, laid out as the quad is
	/// with up and right as seen from outside, so it winds clockwise towards the viewer.
	/// </summary>
	private static void AddCubeFace(List<Vector3> vertices, List<Vector2> uvs, List<int> triangles, Vector3 normal, Vector3 up, Vector3 right)
	{
		int first = vertices.Count;
		for (int i = 0; i < QuadVertices.Length; i++)
		{
			Vector3 corner = QuadVertices[i];
			vertices.Add(normal * 0.5f + right * corner.x + up * corner.y);
			uvs.Add(QuadUVs[i]);
		}
		foreach (int index in QuadTriangles)
		{
			triangles.Add(first + index);
		}
	}
}
