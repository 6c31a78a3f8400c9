using UnityEngine;

public static class PhysicsUtilities
{
	/// <summary>
	/// Where a ray from origin along direction meets the world plane y = 0, e.g. from (0, 10, 0)
	/// along (1, -1, 0) it is (10, 0, 0). A ray parallel to the plane never meets it, and origin is
	/// returned as it is.
	/// </summary>
	public static Vector3 GetWorldPlaneIntersection(Vector3 origin, Vector3 direction)
	{
		if (direction.y == 0f)
			return origin;

		float distance = -origin.y / direction.y;
		return origin + direction * distance;
	}
}
