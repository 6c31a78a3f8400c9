using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Extension helpers for sequences and lists. Declared in the global namespace, so calls bind to
/// these before any System.Linq method of the same name (such as Shuffle).
/// </summary>
public static class IEnumerableExtensions
{
	/// <summary>
	/// Returns the elements in a random order, drawn from Unity's shared random state. The result
	/// is a new list made at once, so it keeps one order however often it is read, and the source
	/// is left as it was.
	/// </summary>
	public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> source)
	{
		List<T> shuffled = source.ToList();
		// Fisher-Yates: each slot from the end swaps with a random slot at or before it.
		for (int i = shuffled.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T temp = shuffled[i];
			shuffled[i] = shuffled[j];
			shuffled[j] = temp;
		}
		return shuffled;
	}

	public static void ForEach<T>(this IEnumerable<T> source, System.Action<T> action)
	{
		foreach (T item in source)
		{
			action(item);
		}
	}

	/// <summary>
	/// Joins sets that share a member, directly or through a chain, e.g. {a,b}, {b,c} and {d} give
	/// {a,b,c} and {d}. The result holds new sets in a list made at once, so the given sets are not
	/// changed and may be reused or pooled afterwards.
	/// </summary>
	public static List<HashSet<T>> MergeSetsAndUnion<T>(this IEnumerable<HashSet<T>> sets)
	{
		var merged = new List<HashSet<T>>();
		foreach (HashSet<T> set in sets)
		{
			var group = new HashSet<T>(set);
			// The groups kept so far never overlap each other, so folding every one that overlaps
			// the new set keeps that true.
			for (int i = merged.Count - 1; i >= 0; i--)
			{
				if (merged[i].Overlaps(group))
				{
					group.UnionWith(merged[i]);
					merged.RemoveAt(i);
				}
			}
			merged.Add(group);
		}
		return merged;
	}

	/// <summary>
	/// Groups the elements by their exact runtime type; a subclass gets its own key, not its base
	/// class's. Order within each list follows the source.
	/// </summary>
	public static Dictionary<Type, List<T>> SplitByType<T>(this IEnumerable<T> source)
	{
		var byType = new Dictionary<Type, List<T>>(ReflectionUtilities.TypeComparer.Comparer);
		foreach (T item in source)
		{
			Type type = item.GetType();
			List<T> list;
			if (!byType.TryGetValue(type, out list))
			{
				list = new List<T>();
				byType.Add(type, list);
			}
			list.Add(item);
		}
		return byType;
	}

	/// <summary>
	/// How often each distinct element occurs, e.g. a, b, a gives {a:2, b:1}.
	/// </summary>
	public static Dictionary<T, int> CountByElement<T>(this IEnumerable<T> source)
	{
		var counts = new Dictionary<T, int>();
		foreach (T item in source)
		{
			int count;
			counts.TryGetValue(item, out count);
			counts[item] = count + 1;
		}
		return counts;
	}

	/// <summary>
	/// Population standard deviation of the selected values (divided by the count, not count - 1),
	/// so one value gives 0. An empty sequence gives 0 as well.
	/// </summary>
	public static double StdDev<T>(this IEnumerable<T> source, Func<T, double> selector)
	{
		List<double> values = source.Select(selector).ToList();
		if (values.Count == 0)
			return 0;

		double mean = values.Average();
		double sumOfSquares = values.Sum(v => (v - mean) * (v - mean));
		return Math.Sqrt(sumOfSquares / values.Count);
	}

	/// <summary>
	/// Reverses the list in place by swapping from both ends, with no copy.
	/// </summary>
	public static void SlimReverse<T>(this IList<T> list)
	{
		for (int i = 0, j = list.Count - 1; i < j; i++, j--)
		{
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	/// <summary>
	/// Deals the list into as many groups as the step, each taking every step-th element from its
	/// own start, in order; e.g. 7 elements by 3 give groups of 0,3,6 and 1,4 and 2,5.
	/// </summary>
	public static List<List<T>> Partition<T>(this IList<T> list, int step)
	{
		var groups = new List<List<T>>();
		for (int i = 0; i < step && i < list.Count; i++)
		{
			var group = new List<T>();
			for (int j = i; j < list.Count; j += step)
			{
				group.Add(list[j]);
			}
			groups.Add(group);
		}
		return groups;
	}
}
