/*
 * Small array helpers: fill, text dump, and transpose of two-dimensional arrays, plus path
 * measurement over Vector3 arrays. Lerp builds on Distance, first measuring the whole path and
 * then walking its segments.
 */
namespace System.Collections.Generic
{
    public static class ArrayExtensions
    {
        public static void Fill<T>(this T[] array, T filler)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = filler;
            }
        }

        /// <summary>
        /// Each row becomes one line with its elements joined with no separator. Every element must
        /// be non-null, since ToString is called on it.
        /// </summary>
        public static string ConvertToString<T>(this T[,] array)
        {
            Text.StringBuilder b = new Text.StringBuilder();
            for (int i = 0; i < array.GetLength(0); i++)
            {
                for (int j = 0; j < array.GetLength(1); j++)
                {
                    b.Append(array[i, j].ToString());
                }
                b.AppendLine();
            }
            return b.ToString();
        }

        /// <summary>
        /// Element [i, j] moves to [j, i], so a 2x3 array becomes 3x2. This mirrors across the main
        /// diagonal rather than turning the array by 90 degrees.
        /// </summary>
        public static T[,] Rotate<T>(this T[,] array)
        {
            int rows = array.GetLength(0);
            int columns = array.GetLength(1);
            var transposed = new T[columns, rows];
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    transposed[j, i] = array[i, j];
                }
            }
            return transposed;
        }

        /// <summary>
        /// The length of the path through the first count points.
        /// </summary>
        public static float Distance(this UnityEngine.Vector3[] points, int count)
        {
            float length = 0f;
            // Bounded by both count and the array length. A count of 0 or 1 gives 0.
            for (int i = 1; i < count && i < points.Length; i++)
            {
                length += UnityEngine.Vector3.Distance(points[i - 1], points[i]);
            }
            return length;
        }

        /// <summary>
        /// The point a fraction t (0 to 1) of the way along the path through the first count points.
        /// </summary>
        public static UnityEngine.Vector3 Lerp(this UnityEngine.Vector3[] points, int count, float t)
        {
            // t is clamped to 0..1 and turned into a distance along the path.
            float remaining = points.Distance(count) * UnityEngine.Mathf.Clamp01(t);
            for (int i = 1; i < count && i < points.Length; i++)
            {
                float segment = UnityEngine.Vector3.Distance(points[i - 1], points[i]);
                // Zero-length segments are skipped so the division below cannot be by zero. For
                // points (0,0,0), (1,0,0), (3,0,0) and t 0.5, remaining is 1.5; the first segment
                // leaves 0.5, and the second gives 0.5/2, which is (1.5,0,0).
                if (remaining <= segment && segment > 0f)
                {
                    return UnityEngine.Vector3.Lerp(points[i - 1], points[i], remaining / segment);
                }
                remaining -= segment;
            }
            // Reached when rounding leaves distance past the last segment; needs count of at least
            // 1 and a non-empty array, or the index is -1.
            return points[Math.Min(count, points.Length) - 1];
        }
    }
}
