using System.Collections.Generic;
using UnityEngine;

public static class MeshUtilities
{
	/// <summary>
	/// Turns a simple polygon (no holes, no crossing edges) into triangles by clipping ears. The
	/// points may be given in either direction.
	/// </summary>
	public class Triangulator
	{
		private readonly Vector2[] points;

		public Triangulator(Vector2[] points)
		{
			this.points = points;
		}

		/// <summary>
		/// Indices into the points, three per triangle: n points give n - 2 triangles. Each triangle
		/// is wound clockwise with x to the right and y up, the side Unity draws when points taken
		/// from the XZ plane are seen from above. Fewer than three points give none.
		/// </summary>
		public int[] Triangulate()
		{
			var triangles = new List<int>();
			int count = points.Length;
			if (count < 3)
				return triangles.ToArray();

			// Work counter-clockwise, so a convex corner always turns left.
			var remaining = new List<int>(count);
			bool counterClockwise = SignedArea() > 0f;
			for (int i = 0; i < count; i++)
			{
				remaining.Add(counterClockwise ? i : count - 1 - i);
			}

			while (remaining.Count > 3)
			{
				bool clipped = false;
				for (int i = 0; i < remaining.Count; i++)
				{
					int previous = remaining[(i + remaining.Count - 1) % remaining.Count];
					int current = remaining[i];
					int next = remaining[(i + 1) % remaining.Count];
					if (!IsEar(previous, current, next, remaining))
						continue;

					AddClockwise(triangles, previous, current, next);
					remaining.RemoveAt(i);
					clipped = true;
					break;
				}

				// Only a polygon that crosses itself or is flat has no ear left; stop with what is
				// done rather than loop for ever.
				if (!clipped)
					return triangles.ToArray();
			}

			AddClockwise(triangles, remaining[0], remaining[1], remaining[2]);
			return triangles.ToArray();
		}

		private static void AddClockwise(List<int> triangles, int a, int b, int c)
		{
			// a, b, c run counter-clockwise, so they are added in the reverse order.
			triangles.Add(c);
			triangles.Add(b);
			triangles.Add(a);
		}

		private float SignedArea()
		{
			float area = 0f;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
			{
				area += points[j].x * points[i].y - points[i].x * points[j].y;
			}
			return area * 0.5f;
		}

		private bool IsEar(int previous, int current, int next, List<int> remaining)
		{
			Vector2 a = points[previous];
			Vector2 b = points[current];
			Vector2 c = points[next];
			// A reflex or flat corner is no ear.
			if (Cross(a, b, c) <= 0f)
				return false;

			foreach (int other in remaining)
			{
				if (other == previous || other == current || other == next)
					continue;

				if (IsInsideTriangle(points[other], a, b, c))
					return false;
			}
			return true;
		}

		private static float Cross(Vector2 a, Vector2 b, Vector2 c)
		{
			return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
		}

		private static bool IsInsideTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
		{
			// On the edge counts as inside, so an ear never touches another vertex.
			return Cross(a, b, p) >= 0f && Cross(b, c, p) >= 0f && Cross(c, a, p) >= 0f;
		}
	}

	/// <summary>
	/// Scales the mesh's vertices evenly on all three axes. See the Vector3 overload.
	/// </summary>
	public static void ScaleMesh(ref Mesh mesh, Vector3[] baseVertices = null, float scale = 1f)
	{
		ScaleMesh(ref mesh, baseVertices, new Vector3(scale, scale, scale));
	}

	/// <summary>
	/// Sets the mesh's vertices to baseVertices scaled per axis and refreshes its bounds. With
	/// baseVertices the result is the same on every call; without them the mesh's current
	/// vertices are scaled, so repeated calls compound. The mesh itself is changed, not copied.
	/// </summary>
	public static void ScaleMesh(ref Mesh mesh, Vector3[] baseVertices, Vector3 scale)
	{
		Vector3[] source = baseVertices ?? mesh.vertices;
		var scaled = new Vector3[source.Length];
		for (int i = 0; i < source.Length; i++)
		{
			scaled[i] = Vector3.Scale(source[i], scale);
		}
		mesh.vertices = scaled;
		mesh.RecalculateBounds();
	}
}
