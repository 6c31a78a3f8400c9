using System.Collections.Generic;

/// <summary>
/// A cached list of results that can be marked stale. Invalidate only flags it, so the old values
/// stay readable until AddRange refills it with fresh ones.
/// </summary>
public class CacheList<T>
{
	private readonly List<T> list;
	private bool isInvalid;

	public CacheList(IEnumerable<T> collection)
	{
		list = new List<T>(collection);
	}

	public int Count
	{
		get { return list.Count; }
	}

	public bool IsInvalid
	{
		get { return isInvalid; }
	}

	public void Invalidate()
	{
		isInvalid = true;
	}

	/// <summary>
	/// Refills the cache: the given values replace the held ones, and the list is valid again.
	/// </summary>
	public void AddRange(IEnumerable<T> collection)
	{
		list.Clear();
		list.AddRange(collection);
		isInvalid = false;
	}
}
