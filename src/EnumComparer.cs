using System;
using System.Collections.Generic;

/// <summary>
/// Equality comparer for enum keys of dictionaries and sets, compared and hashed by value without
/// boxing. One shared instance per enum type.
/// </summary>
public sealed class EnumComparer<T> : IEqualityComparer<T>
	where T : struct, Enum
{
	public static readonly EnumComparer<T> Comparer = new EnumComparer<T>();

	private EnumComparer()
	{
	}

	public bool Equals(T x, T y)
	{
		// The runtime's default comparer for an enum compares the underlying values directly.
		return EqualityComparer<T>.Default.Equals(x, y);
	}

	public int GetHashCode(T obj)
	{
		return EqualityComparer<T>.Default.GetHashCode(obj);
	}
}
