using UnityEngine;

/// <summary>
/// A fair coin. It draws from Unity's shared random state, so seeding Random also fixes the tosses.
/// </summary>
public static class Coin
{
	public static bool Toss()
	{
		// Unity's int Range excludes the upper bound, so the draw is 0 or 1 with equal odds.
		return Random.Range(0, 2) == 1;
	}
}
