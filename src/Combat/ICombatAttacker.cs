using UnityEngine;

namespace Combat
{
	/// <summary>
	/// Something that attacks: it supplies its ranged and close combat attacks, judges range, line
	/// of sight and safety against a target, and is told when it has attacked.
	/// </summary>
	public interface ICombatAttacker
	{
		Attack GetAttack();

		/// <summary>
		/// The attack used on targets next to the attacker, or null when it has none.
		/// </summary>
		Attack GetCloseCombatAttack();

		/// <summary>
		/// True when the attack returned by GetAttack has changed since AcceptAttackChange.
		/// </summary>
		bool HasAttackChanged { get; }

		void AcceptAttackChange();

		bool CanAttack(Attack attack);

		void OnPostAttack(Attack attack);

		bool HasLineOfSight(ICombatTarget target);

		bool IsInRange(ICombatTarget target, out float distance);

		/// <summary>
		/// False when attacking the target now would put the attacker's friends in the line of fire.
		/// </summary>
		bool IsSafeToAttack(ICombatTarget target);

		float GetThreatAssessment(ICombatTarget target);

		bool GetCurrentTarget(out ICombatTarget target);

		AttackerReactionRules CurrentAttackReactionRule { get; set; }

		bool IsValidAttacker { get; }

		Vector3 Position { get; }
	}
}
