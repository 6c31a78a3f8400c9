using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class DictionaryExtensions
{
	public static Dictionary<T1, int> MergeAndSum<T1>(this Dictionary<T1, int> dict, Dictionary<T1, int> otherDict)
    {
        // Keys from both dictionaries are kept and shared keys add up, e.g. {a:1,b:2} with {a:3}
        // gives {a:4,b:2}. Neither input is changed.
        return dict.Concat(otherDict)
            .GroupBy(kvp => kvp.Key, kvp => kvp)
            .Select(g => new { g.Key, Value = g.Sum(kvp => kvp.Value) })
            .ToDictionary(newKvp => newKvp.Key, newKvp => newKvp.Value);
    }

    public static Dictionary<T1, float> MergeAndSum<T1>(this Dictionary<T1, float> dict, Dictionary<T1, float> otherDict)
    {
        return dict.Concat(otherDict)
            .GroupBy(kvp => kvp.Key, kvp => kvp)
            .Select(g => new { g.Key, Value = g.Sum(kvp => kvp.Value) })
            .ToDictionary(newKvp => newKvp.Key, newKvp => newKvp.Value);
    }

	/// <summary>
	/// Only a lower clamp; no upper limit.
	/// </summary>
	public static Dictionary<T1, int> MergeAndSum<T1>(this Dictionary<T1, int> dict, Dictionary<T1, int> otherDict, int? min)
	{
        return dict.MergeAndSum(otherDict, min: min, max: null);
	}

	public static Dictionary<T1, int> MergeAndSum<T1>(this Dictionary<T1, int> dict, Dictionary<T1, int> otherDict, int? min, int? max)
	{
		var newDict = new Dictionary<T1, int>();
		foreach (KeyValuePair<T1, int> kvp in dict.Concat(otherDict))
		{
			if (!newDict.ContainsKey(kvp.Key))
				newDict.Add(kvp.Key, 0);

			newDict[kvp.Key] += kvp.Value;
		}

		// Clamping runs on the summed values, per key. Max is applied after min, so if min > max
		// every value ends at max.
		if (min.HasValue || max.HasValue)
		{
			// The keys are copied first because writing through the indexer while enumerating Keys
			// invalidates the enumerator.
			foreach (T1 key in newDict.Keys.ToList())
			{
				if (min.HasValue)
					newDict[key] = Mathf.Max(min.Value, newDict[key]);

				if (max.HasValue)
					newDict[key] = Mathf.Min(max.Value, newDict[key]);
			}
		}

		return newDict;
	}

	/// <summary>
	/// Only keys of dict appear. A key missing from otherDict keeps its own value, and absolute is
	/// not applied to it. E.g. {a:2,b:-5} against {a:7} with absolute gives {a:5,b:-5}.
	/// </summary>
	public static Dictionary<T,int> MergeAndDiff<T>(this Dictionary<T, int> dict, Dictionary<T, int> otherDict, bool absolute = false)
    {
        Dictionary<T, int> newDict = new Dictionary<T, int>();
        foreach (KeyValuePair<T, int> kvp in dict)
        {
            T key = kvp.Key;
            int value = kvp.Value;

            int otherValue = 0;
            if (otherDict.TryGetValue(key, out otherValue))
                newDict.Add(key, absolute ? Mathf.Abs(value - otherValue) : value - otherValue);
            else newDict.Add(key, value);
        }

        return newDict;
	}

    public static Dictionary<T, float> MergeAndRatio<T>(this Dictionary<T, int> dict, Dictionary<T, int> otherDict)
    {
        Dictionary<T, float> newDict = new Dictionary<T, float>();
        foreach (KeyValuePair<T, int> kvp in dict)
        {
            T key = kvp.Key;
            int value = kvp.Value;

            int otherValue = 0;
            if (otherDict.TryGetValue(key, out otherValue))
            {
                // A zero divisor counts as 1, so the value passes through instead of becoming
                // infinity or NaN. E.g. {a:6} over {a:4} gives 1.5.
                if (otherValue == 0) otherValue = 1;
                newDict.Add(key, value / (float)otherValue);
            }
            else newDict.Add(key, value);
        }

        return newDict;
    }

	/// <summary>
	/// Overwrites every value so that they sum to exactly upToTotal, each within minVal..maxVal.
	/// </summary>
	public static void RandomlyDistributeValues<T>(this Dictionary<T, int> dict, int minVal, int maxVal, int upToTotal)
	{
		if (minVal < 0)
			throw new Exception("Cannot only distribute values: 0 < minVal < maxVal < upToTotal");

		var keysCount = dict.Keys.Count;
		// The total must be reachable. E.g. with 3 keys, min 1 and max 5, upToTotal must be 3..15.
		if (minVal * keysCount > upToTotal || maxVal * keysCount < upToTotal)
			throw new Exception("Cannot randomly distribute " + keysCount + " values between " + minVal + " and " + maxVal + " up to " + upToTotal);

		// A separate pool, so keys can leave it without being removed from dict.
		var uniqueKeys = dict.Keys.ToHashSet();
        foreach (var key in uniqueKeys)
            dict[key] = minVal;

        var leftovers = upToTotal - minVal * keysCount;

        // counting down, lets us more easily track when we've hit our limit.
        for (var i = leftovers; i > 0; i--)
        {
            var randomKey = uniqueKeys.Random();
            dict[randomKey]++;
            // A key that reaches maxVal leaves the pool, so no value goes past it.
            if (dict[randomKey] == maxVal)
                uniqueKeys.Remove(randomKey);
        }
    }

	/// <summary>
	/// Moves up to |amount| units one at a time between key and the other keys, so the overall sum
	/// is kept. A rise takes from the largest other value above lowerBound, and a fall gives to the
	/// smallest other value below upperBound. It stops early at a bound or when no partner is left.
	/// </summary>
	public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount, int lowerBound, int upperBound, IEnumerable<T> exclusions)
	{
		if (amount == 0)
			return;

		// A missing key throws; excluded keys are never touched.
		if (!dict.ContainsKey(key))
			throw new Exception("Cannot adjust proportions, key not found.");

		int direction = amount > 0 ? 1 : -1;

		// The random shuffle comes before the stable value sorts below, so ties between equal
		// values are broken randomly.
		var otherKeys = dict
			.Where(kvp => !kvp.Key.Equals(key) && (exclusions == null || !exclusions.Contains(kvp.Key)))
			.OrderBy(kvp => Guid.NewGuid())
			.Select(kvp => kvp.Key)
			.ToList();

		int diff = Mathf.Abs(amount);
		for(int i = 0; i < diff; i++)
		{
			var adjusted = false;
			if (direction > 0 && dict[key] == upperBound)
				break;

			if (direction < 0 && dict[key] == lowerBound)
				break;

			T matchingKey = default(T);

			if (direction > 0)
			{
				foreach(var otherKey in otherKeys.OrderByDescending(k => dict[k]))
				{
					if(dict[otherKey] > lowerBound)
					{
						matchingKey = otherKey;
						adjusted = true;
						break;
					}
				}
			}
			else
			{
				foreach (var otherKey in otherKeys.OrderBy(k => dict[k]))
				{
					if (dict[otherKey] < upperBound)
					{
						matchingKey = otherKey;
						adjusted = true;
						break;
					}
				}
			}

			if (adjusted)
			{
				dict[matchingKey] -= direction;
				dict[key] += direction;
			}
			else
				break;
		}
	}

	public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount, IEnumerable<T> exclusions)
	{
		// The upper bound is the current total, so key can absorb everything until the others
		// reach 0.
		dict.AdjustValuesProportionally(key, amount, 0, dict.Values.Sum(), exclusions);
	}

	public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount)
	{
		dict.AdjustValuesProportionally(key, amount, 0, dict.Values.Sum(), null);
	}

	public static void AdjustValuesProportionally<T>(this Dictionary<T, int> dict, T key, int amount, int lowerBound, int upperBound)
	{
		dict.AdjustValuesProportionally(key, amount, lowerBound, upperBound, null);
	}
}
