using System;

namespace UnityEngine
{
	/// <summary>
	/// A cell of the integer model grid. It is a value type compared by X and Y, so it can key
	/// dictionaries and sets. Empty is (0, 0), the same as new Point().
	/// </summary>
	public struct Point : IEquatable<Point>
	{
		public static readonly Point Empty = new Point();

		public int X;
		public int Y;

		public Point(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Straight-line distance between the two cells, e.g. (0, 0) to (3, 4) is 5.
		/// </summary>
		public static float Distance(Point a, Point b)
		{
			int dx = a.X - b.X;
			int dy = a.Y - b.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		public Vector2 ToVector()
		{
			return new Vector2(X, Y);
		}

		public static Point operator +(Point a, Point b)
		{
			return new Point(a.X + b.X, a.Y + b.Y);
		}

		public static Point operator -(Point a, Point b)
		{
			return new Point(a.X - b.X, a.Y - b.Y);
		}

		public static Point operator *(Point a, int scale)
		{
			return new Point(a.X * scale, a.Y * scale);
		}

		public static bool operator ==(Point a, Point b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(Point a, Point b)
		{
			return !(a == b);
		}

		public bool Equals(Point other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is Point && this == (Point)obj;
		}

		public override int GetHashCode()
		{
			return (X * 397) ^ Y;
		}

		public override string ToString()
		{
			return "{X=" + X + ",Y=" + Y + "}";
		}
	}
}
