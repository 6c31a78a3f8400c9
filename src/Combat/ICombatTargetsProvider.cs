using System.Collections.Generic;

namespace Combat
{
	/// <summary>
	/// Supplies every target in play, for projectiles to check hits against.
	/// </summary>
	public interface ICombatTargetsProvider
	{
		IEnumerable<ICombatTarget> GetAvailableCombatTargets();
	}
}
