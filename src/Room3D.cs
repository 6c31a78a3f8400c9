/*
 * Draws the same kind of white wireframe box as the corridor, but 1 by 1 on x and z and 0.25 high,
 * with its floor at y 0.
 */
using UnityEngine;
using Vectrosity;

public class Room3D : MonoBehaviour
{	
	public Material lineMaterial;
	
	void Start ()
	{	
		// Pairs of points are edges; the back and bottom group holds five of the 12 edges, since
		// front and top hold four and three.
		Vector3[] points = new Vector3[] {
		    // Front
		    new Vector3( 0.5f, 0,	    0.5f),
			new Vector3( 0.5f, 0,		-0.5f),

			new Vector3( 0.5f, 0,		-0.5f),
			new Vector3( 0.5f, 0.25f, -0.5f),

			new Vector3( 0.5f, 0.25f, -0.5f),
			new Vector3( 0.5f, 0.25f,	 0.5f),
		
			new Vector3( 0.5f, 0.25f,	 0.5f),
			new Vector3( 0.5f, 0,	     0.5f),
		
		    // Top
			new Vector3( 0.5f, 0.25f, -0.5f),
			new Vector3(-0.5f, 0.25f, -0.5f),

			new Vector3(-0.5f, 0.25f, -0.5f),
			new Vector3(-0.5f, 0.25f,  0.5f),

			new Vector3(-0.5f, 0.25f,  0.5f),
			new Vector3( 0.5f, 0.25f,  0.5f),

		    // Back and bottom
			new Vector3(-0.5f, 0.25f,	-0.5f),
			new Vector3(-0.5f, 0,	    -0.5f),

			new Vector3( 0.5f, 0,		-0.5f),
			new Vector3(-0.5f, 0,	    -0.5f),

			new Vector3(-0.5f, 0,		-0.5f),
			new Vector3(-0.5f, 0,		 0.5f),

   		    new Vector3(-0.5f, 0,		 0.5f),
			new Vector3(-0.5f, 0.25f,  0.5f),
		
			new Vector3( 0.5f, 0,	     0.5f),
			new Vector3(-0.5f, 0,		 0.5f)
		};
		
		VectorLine line = new VectorLine ("Cube", points, Color.white, lineMaterial, 3.0f);
		
		// Set before ObjectSetup, and shared by all vector lines since it is a static field.
		VectorManager.useDraw3D = true;	
		VectorManager.ObjectSetup (gameObject, line, Visibility.Static, Brightness.None, false);
		line.vectorObject.hideFlags = HideFlags.HideInHierarchy;
	}
}
