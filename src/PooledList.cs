using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list whose storage comes from a shared pool and goes back to it on Dispose, so short-lived
/// lists made every frame reuse the same backing arrays. After Dispose the list must not be used
/// again; copy out anything that has to outlive it.
/// </summary>
public class PooledList<T> : IList<T>, IDisposable
{
	private static readonly Stack<List<T>> pool = new Stack<List<T>>();

	private List<T> list;

	public PooledList()
	{
		list = Take();
	}

	public PooledList(int capacity)
	{
		list = Take();
		if (list.Capacity < capacity)
			list.Capacity = capacity;
	}

	public PooledList(IEnumerable<T> collection)
	{
		list = Take();
		list.AddRange(collection);
	}

	private static List<T> Take()
	{
		lock (pool)
		{
			return pool.Count > 0 ? pool.Pop() : new List<T>();
		}
	}

	/// <summary>
	/// Empties the storage and returns it to the pool. A second call does nothing.
	/// </summary>
	public void Dispose()
	{
		if (list == null)
			return;

		// Cleared first so pooled storage keeps no references alive.
		list.Clear();
		lock (pool)
		{
			pool.Push(list);
		}
		list = null;
	}

	public T this[int index]
	{
		get { return list[index]; }
		set { list[index] = value; }
	}

	public int Count
	{
		get { return list.Count; }
	}

	bool ICollection<T>.IsReadOnly
	{
		get { return false; }
	}

	public void Add(T item)
	{
		list.Add(item);
	}

	public void AddRange(IEnumerable<T> collection)
	{
		list.AddRange(collection);
	}

	public void Clear()
	{
		list.Clear();
	}

	public bool Contains(T item)
	{
		return list.Contains(item);
	}

	public int IndexOf(T item)
	{
		return list.IndexOf(item);
	}

	public void Insert(int index, T item)
	{
		list.Insert(index, item);
	}

	public bool Remove(T item)
	{
		return list.Remove(item);
	}

	public void RemoveAt(int index)
	{
		list.RemoveAt(index);
	}

	public void CopyTo(T[] array, int arrayIndex)
	{
		list.CopyTo(array, arrayIndex);
	}

	public List<T>.Enumerator GetEnumerator()
	{
		return list.GetEnumerator();
	}

	IEnumerator<T> IEnumerable<T>.GetEnumerator()
	{
		return list.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return list.GetEnumerator();
	}
}
