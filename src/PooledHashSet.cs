using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A set whose storage comes from a shared pool and goes back to it on Dispose, like PooledList.
/// After Dispose the set must not be used again.
/// </summary>
public class PooledHashSet<T> : IEnumerable<T>, IDisposable
{
	private static readonly Stack<HashSet<T>> pool = new Stack<HashSet<T>>();

	private HashSet<T> set;

	public PooledHashSet()
	{
		set = Take();
	}

	public PooledHashSet(IEnumerable<T> collection)
	{
		set = Take();
		set.UnionWith(collection);
	}

	private static HashSet<T> Take()
	{
		lock (pool)
		{
			return pool.Count > 0 ? pool.Pop() : new HashSet<T>();
		}
	}

	/// <summary>
	/// Empties the storage and returns it to the pool. A second call does nothing.
	/// </summary>
	public void Dispose()
	{
		if (set == null)
			return;

		set.Clear();
		lock (pool)
		{
			pool.Push(set);
		}
		set = null;
	}

	public void UnionWith(IEnumerable<T> other)
	{
		set.UnionWith(other);
	}

	public bool Remove(T item)
	{
		return set.Remove(item);
	}

	public HashSet<T>.Enumerator GetEnumerator()
	{
		return set.GetEnumerator();
	}

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		return set.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return set.GetEnumerator();
	}
}
