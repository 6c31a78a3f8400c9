using System;
using System.Collections.Generic;

/// <summary>
/// An immutable pair compared by value, so it can key dictionaries and sets.
/// </summary>
public class Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
{
	public Tuple(T1 first, T2 second)
	{
		First = first;
		Second = second;
	}

	public T1 First { get; private set; }
	public T2 Second { get; private set; }

	public bool Equals(Tuple<T1, T2> other)
	{
		return other != null
			&& EqualityComparer<T1>.Default.Equals(First, other.First)
			&& EqualityComparer<T2>.Default.Equals(Second, other.Second);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as Tuple<T1, T2>);
	}

	public override int GetHashCode()
	{
		return (EqualityComparer<T1>.Default.GetHashCode(First) * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Second);
	}
}
