using System.Collections.Generic;
using UnityEngine;

namespace Combat
{
	/// <summary>
	/// Something that can be attacked: it keeps its attackers, defends with a Defence, is struck by
	/// projectiles that pass its hit check, and takes damage and critical effects from hits.
	/// </summary>
	public interface ICombatTarget
	{
		IEnumerable<ICombatAttacker> Attackers { get; }

		void AddAttacker(ICombatAttacker attacker);

		void RemoveAttacker(ICombatAttacker attacker);

		Defence GetDefence();

		void TakeDamage(float damage);

		/// <summary>
		/// Applies the critical effects rolled for a hit; attack and projectile are null when the
		/// effects have no source.
		/// </summary>
		void ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile);

		/// <summary>
		/// True when the projectile, at its current position or on its way there since its previous
		/// position, strikes this target.
		/// </summary>
		bool DoHitCheck(Projectile projectile);

		bool IsHostileToAttacker(ICombatAttacker attacker);

		bool IsValidTarget { get; }

		float Health { get; }

		Vector3 Position { get; }
	}
}
