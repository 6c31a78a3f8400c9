namespace UnityEngine
{
	public static class PointExtensions
	{
		/// <summary>
		/// The grid cell nearest to the vector, each axis rounded to the nearest whole number, so a
		/// unit direction such as (0.7, 0.7) becomes the step (1, 1).
		/// </summary>
		public static Point ToPoint(this Vector2 vector)
		{
			return new Point(Mathf.RoundToInt(vector.x), Mathf.RoundToInt(vector.y));
		}
	}
}
