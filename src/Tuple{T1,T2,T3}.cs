/*
 * Keeps three values fixed after construction and compares them element by element with each
 * type's default comparer. Equals and GetHashCode use the same comparers, so equal triples hash
 * alike.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// An immutable triple compared by value, so it can key dictionaries and sets.
/// </summary>
public class Tuple<T1, T2, T3> : IEquatable<Tuple<T1, T2, T3>>
{
	public Tuple(T1 first, T2 second, T3 third)
	{
		First = first;
		Second = second;
		Third = third;
	}

	public T1 First { get; private set; }
	public T2 Second { get; private set; }
	public T3 Third { get; private set; }

	public bool Equals(Tuple<T1, T2, T3> other)
	{
		// A null argument gives false, as does the object overload's failed cast. The first
		// element that differs ends the check.
		return other != null
			&& EqualityComparer<T1>.Default.Equals(First, other.First)
			&& EqualityComparer<T2>.Default.Equals(Second, other.Second)
			&& EqualityComparer<T3>.Default.Equals(Third, other.Third);
	}

	public override bool Equals(object obj)
	{
		return Equals(obj as Tuple<T1, T2, T3>);
	}

	public override int GetHashCode()
	{
		int hash = EqualityComparer<T1>.Default.GetHashCode(First);
		// Multiplying by 397 before each XOR makes order count, so (a, b, c) and (b, a, c) usually
		// hash differently.
		hash = (hash * 397) ^ EqualityComparer<T2>.Default.GetHashCode(Second);
		return (hash * 397) ^ EqualityComparer<T3>.Default.GetHashCode(Third);
	}
}
