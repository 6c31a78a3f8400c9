using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Random picks and small numeric helpers. Every draw uses Unity's shared random state unless a
/// generator is passed in, so seeding Random repeats the picks.
/// </summary>
public static class NumericUtilities
{
	/// <summary>
	/// Inclusive at both ends, unlike Unity's int Range: Random(1, 3) gives 1, 2 or 3.
	/// </summary>
	public static int Random(int min, int max)
	{
		return UnityEngine.Random.Range(min, max + 1);
	}

	/// <summary>
	/// Picks one element with equal odds. An empty sequence gives default(T), e.g. null for
	/// classes, so callers can test the pick instead of the source.
	/// </summary>
	public static T Random<T>(this IEnumerable<T> source)
	{
		// Lists and arrays are indexed directly; other sequences are copied once so they are
		// enumerated only once.
		IList<T> list = source as IList<T> ?? source.ToList();
		if (list.Count == 0)
			return default(T);

		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Picks one of the listed values, e.g. Random("a", "b", "c"). Two values at least, so a single
	/// collection argument always goes to the sequence overload.
	/// </summary>
	public static T Random<T>(T first, T second, params T[] more)
	{
		int index = UnityEngine.Random.Range(0, 2 + more.Length);
		if (index == 0)
			return first;
		if (index == 1)
			return second;
		return more[index - 2];
	}

	/// <summary>
	/// Same as Random but draws from the given generator, so a separately seeded source can repeat
	/// its picks without touching Unity's shared state.
	/// </summary>
	public static T RandomUsing<T>(this IList<T> list, System.Random random)
	{
		if (list.Count == 0)
			return default(T);

		return list[random.Next(list.Count)];
	}

	/// <summary>
	/// Picks one element with odds in proportion to its weight, e.g. weights 1 and 3 give the
	/// second element three times in four. Elements of zero or negative weight are never picked
	/// while any weight is positive; with none, every element has equal odds. An empty sequence
	/// gives default(T). The sequence is enumerated twice, so a lazy query must give the same
	/// elements both times.
	/// </summary>
	public static T RandomElementByWeight<T>(this IEnumerable<T> sequence, Func<T, double> weightSelector)
	{
		double totalWeight = 0;
		foreach (T item in sequence)
		{
			double weight = weightSelector(item);
			if (weight > 0)
				totalWeight += weight;
		}
		if (totalWeight <= 0)
			return sequence.Random();

		double itemWeightIndex = UnityEngine.Random.value * totalWeight;
		double currentWeightIndex = 0;
		T chosen = default(T);
		foreach (T item in sequence)
		{
			double weight = weightSelector(item);
			if (weight <= 0)
				continue;

			// Unity's value can reach 1, so the draw can equal the total; the last weighted element
			// is then kept.
			chosen = item;
			currentWeightIndex += weight;
			if (currentWeightIndex > itemWeightIndex)
				break;
		}
		return chosen;
	}

	/// <summary>
	/// Cosine of the angle between two value vectors keyed alike, from -1 to 1; 1 means the same
	/// proportions. A key missing from one side counts as 0 there, and an all-zero side gives 0.
	/// </summary>
	public static float CosineSimilarity<T>(Dictionary<T, int> a, Dictionary<T, int> b)
	{
		double dot = 0;
		double lengthA = 0;
		double lengthB = 0;
		foreach (var kvp in a)
		{
			lengthA += (double)kvp.Value * kvp.Value;
			int other;
			if (b.TryGetValue(kvp.Key, out other))
				dot += (double)kvp.Value * other;
		}
		foreach (var kvp in b)
		{
			lengthB += (double)kvp.Value * kvp.Value;
		}

		if (lengthA == 0 || lengthB == 0)
			return 0f;

		return (float)(dot / (Math.Sqrt(lengthA) * Math.Sqrt(lengthB)));
	}

	/// <summary>
	/// Every route from origin to destination that visits no node twice, each listed from origin
	/// to destination with both ends included, e.g. A-B-C gives [A, B, C]. No route gives an empty
	/// list; a node without a graph entry has no way onwards. The count grows fast with the number
	/// of loops in the graph.
	/// </summary>
	public static List<List<T>> GetPaths<T>(Dictionary<T, List<T>> graph, T origin, T destination)
	{
		var paths = new List<List<T>>();
		var comparer = EqualityComparer<T>.Default;
		var routes = new Stack<List<T>>();
		routes.Push(new List<T> { origin });

		while (routes.Count > 0)
		{
			List<T> route = routes.Pop();
			T last = route[route.Count - 1];
			if (comparer.Equals(last, destination))
			{
				paths.Add(route);
				continue;
			}

			List<T> neighbours;
			if (!graph.TryGetValue(last, out neighbours))
				continue;

			foreach (T next in neighbours)
			{
				// A node already on the route is skipped, so self links and loops end there.
				if (route.Contains(next))
					continue;

				var longer = new List<T>(route);
				longer.Add(next);
				routes.Push(longer);
			}
		}
		return paths;
	}
}
