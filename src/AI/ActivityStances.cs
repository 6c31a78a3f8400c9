namespace AI
{
	/// <summary>
	/// How an agent goes about its activities. Normal comes first, so an agent whose stance was
	/// never set moves at its normal speed.
	/// </summary>
	public enum ActivityStances
	{
		Normal,
		Cautious,
		Fast
	}
}
