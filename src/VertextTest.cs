using System;
using UnityEngine;

/// <summary>
/// Each frame, moves the vertices of a child skinned mesh downward at one unit per second when
/// their first bone's name contains "Bottom", then writes them back to the shared mesh.
/// </summary>
public class VertextTest: MonoBehaviour
{
	enum Corners
	{
		TopLeft 	= 0x00,
		TopRight 	= 0x01,
		BottomLeft 	= 0x02,
		BottomRight = 0x03
	}

	Vector3[] vertices;

	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update()
	{
		SkinnedMeshRenderer mesh = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
		if (vertices == null)
		{
			// Vertices are read once and then changed in place, so the movement builds up from
			// frame to frame.
			vertices = mesh.sharedMesh.vertices;
		}

		var boneWeights = mesh.sharedMesh.boneWeights;
		var boneLookup = new System.Collections.Generic.Dictionary<int, string>();
		var bones = mesh.bones;
		for (int i = 0; i < bones.Length; i++)
		{
			boneLookup.Add(i, bones[i].name);
		}

		for (int i = 0; i < vertices.Length; i++)
		{
			if (boneLookup[boneWeights[i].boneIndex0].Contains("Bottom"))
			{
				vertices[i].y -= 1f * Time.deltaTime;
			}
		}

		// sharedMesh is the mesh asset itself, so every renderer using it sees the change.
		mesh.sharedMesh.vertices = vertices;
	}
}
