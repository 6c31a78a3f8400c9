using UnityEngine;

/// <summary>
/// Die rolls from Unity's shared random state. A die with n sides gives 1 to n, never 0.
/// </summary>
public static class Dice
{
	/// <summary>
	/// Rolls one die with the given number of sides, e.g. Roll(3) gives 1, 2 or 3.
	/// </summary>
	public static int Roll(int sides)
	{
		// Unity's int Range excludes the upper bound, hence the + 1.
		return Random.Range(1, sides + 1);
	}

	public static int RollD6()
	{
		return Roll(6);
	}

	public static int RollD12()
	{
		return Roll(12);
	}
}
