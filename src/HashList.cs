using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list that holds each element once: Contains is a set lookup, and enumeration follows the
/// order in which elements were added.
/// </summary>
public class HashList<T> : IEnumerable<T>
{
	private readonly List<T> list;
	private readonly HashSet<T> set;

	public HashList()
	{
		list = new List<T>();
		set = new HashSet<T>();
	}

	public HashList(int capacity)
	{
		list = new List<T>(capacity);
		set = new HashSet<T>();
	}

	public int Count
	{
		get { return list.Count; }
	}

	/// <summary>
	/// The element added most recently of those still held. Throws when the list is empty.
	/// </summary>
	public T Last
	{
		get { return list[list.Count - 1]; }
	}

	/// <summary>
	/// Adds the element at the end unless it is already held; returns whether it was added.
	/// </summary>
	public bool Add(T item)
	{
		if (!set.Add(item))
			return false;

		list.Add(item);
		return true;
	}

	public bool Remove(T item)
	{
		if (!set.Remove(item))
			return false;

		list.Remove(item);
		return true;
	}

	public bool Contains(T item)
	{
		return set.Contains(item);
	}

	public void Clear()
	{
		list.Clear();
		set.Clear();
	}

	/// <summary>
	/// Adds each item, and runs the action on what the selector finds for it (e.g. a component of
	/// the item). A null result skips the action; with requireResult the item is then not added
	/// either.
	/// </summary>
	public void PerformActionsAndAddRange<TResult>(IEnumerable<T> items, Func<T, TResult> selector, System.Action<TResult> action, bool requireResult)
	{
		foreach (T item in items)
		{
			TResult result = selector(item);
			if (result != null)
				action(result);
			else if (requireResult)
				continue;

			Add(item);
		}
	}

	/// <summary>
	/// Removes each item, and runs the action on what the selector finds for it. A null result skips
	/// the action; with requireResult the item is then kept.
	/// </summary>
	public void PerformActionsAndRemoveRange<TResult>(IEnumerable<T> items, Func<T, TResult> selector, System.Action<TResult> action, bool requireResult)
	{
		foreach (T item in items)
		{
			TResult result = selector(item);
			if (result != null)
				action(result);
			else if (requireResult)
				continue;

			Remove(item);
		}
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
