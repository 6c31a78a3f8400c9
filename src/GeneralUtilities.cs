using System.Collections.Generic;

public static class GeneralUtilities
{
	public static void Swap<T>(ref T a, ref T b)
	{
		T temp = a;
		a = b;
		b = temp;
	}

	/// <summary>
	/// Copies the sequence into a new set with the default comparer; repeated elements are kept
	/// once. Declared here, in the global namespace, so calls bind to it before System.Linq's.
	/// </summary>
	public static HashSet<T> ToHashSet<T>(this IEnumerable<T> source)
	{
		return new HashSet<T>(source);
	}
}
