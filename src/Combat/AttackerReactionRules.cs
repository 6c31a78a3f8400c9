namespace Combat
{
	/// <summary>
	/// How an attacker reacts to hostile targets it sees. The first three keep the values the
	/// reaction rule buttons send (0, 1 and 2).
	/// </summary>
	public enum AttackerReactionRules
	{
		/// <summary>
		/// Opens fire on nobody; an enemy may still close in on a target out of reach.
		/// </summary>
		Ignore = 0,
		/// <summary>
		/// Fires only on targets that are attacking it.
		/// </summary>
		ReturnFire = 1,
		/// <summary>
		/// Fires on the first hostile target in range.
		/// </summary>
		ShootFirst = 2,
		/// <summary>
		/// Takes no part in combat at all.
		/// </summary>
		Passive = 3
	}
}
