/// <summary>
/// Builds tuples with the element types taken from the arguments, e.g. Tuple.New(a, 1).
/// </summary>
public static class Tuple
{
	public static Tuple<T1, T2> New<T1, T2>(T1 first, T2 second)
	{
		return new Tuple<T1, T2>(first, second);
	}

	public static Tuple<T1, T2, T3> New<T1, T2, T3>(T1 first, T2 second, T3 third)
	{
		return new Tuple<T1, T2, T3>(first, second, third);
	}
}
