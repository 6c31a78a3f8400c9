using UnityEngine;

namespace Combat
{
	/// <summary>
	/// The usual fight: while both sides are valid and the target stays in sight and in range, the
	/// attacker fires its attack each time its delay has run out, using its close combat attack on a
	/// target next to it. The first attack waits for the attack's windup.
	/// </summary>
	public class DefaultEncounter : Encounter
	{
		/// <summary>
		/// Seconds left until the attacker may attack again.
		/// </summary>
		private float timeToNextAttack;

		public DefaultEncounter() { }

		protected override void OnEngage()
		{
			Attack attack = attacker.GetAttack();
			timeToNextAttack = attack != null ? attack.Windup : 0f;
		}

		protected override EncounterResolutionStates OnUpdate(float deltaTime, out EncounterActions action)
		{
			action = EncounterActions.None;

			if (!attacker.IsValidAttacker)
			{
				return EncounterResolutionStates.AttackerInvalid;
			}
			if (!target.IsValidTarget)
			{
				return EncounterResolutionStates.TargetInvalid;
			}
			if (!attacker.HasLineOfSight(target))
			{
				return EncounterResolutionStates.LostLineOfSight;
			}

			float distance;
			if (!attacker.IsInRange(target, out distance))
			{
				return EncounterResolutionStates.OutOfAttackRange;
			}

			Attack attack = ChooseAttack(distance);
			if (attack == null)
			{
				return EncounterResolutionStates.NoAttackAvailable;
			}

			// A new weapon has to wind up again before it fires.
			if (attacker.HasAttackChanged)
			{
				attacker.AcceptAttackChange();
				timeToNextAttack = attack.Windup;
			}

			timeToNextAttack -= deltaTime;
			if (timeToNextAttack > 0f)
			{
				return EncounterResolutionStates.Ongoing;
			}

			// An attacker that cannot attack yet (no power), or would hit a friend, holds its fire
			// and tries again on the next update.
			if (!attacker.CanAttack(attack) || !attacker.IsSafeToAttack(target))
			{
				return EncounterResolutionStates.Ongoing;
			}

			Fire(attack);
			attacker.OnPostAttack(attack);
			timeToNextAttack = attack.BaseDelay;

			action = attack.IsMelee ? EncounterActions.DidMeleeAttack : EncounterActions.DidRangedAttack;
			return EncounterResolutionStates.Ongoing;
		}

		/// <summary>
		/// Targets closer than one and a quarter grid cells are fought with the close combat attack,
		/// when the attacker has one.
		/// </summary>
		private Attack ChooseAttack(float distance)
		{
			if (distance <= LocationGameEntity.GetWorldGridIncrement() * 1.25f)
			{
				Attack closeCombatAttack = attacker.GetCloseCombatAttack();
				if (closeCombatAttack != null)
				{
					return closeCombatAttack;
				}
			}
			return attacker.GetAttack();
		}

		/// <summary>
		/// Fires one projectile per projectile of the attack. Each rolls to hit on its own: a hit
		/// flies at the target, a miss at a point beside it, passing the target by.
		/// </summary>
		private void Fire(Attack attack)
		{
			Vector3 origin = attacker.Position;
			for (int i = 0; i < attack.ProjectileCount; i++)
			{
				Vector3 destination = target.Position;
				// Melee attacks always hit
				bool onTarget = attack.IsMelee || attack.RollToHit(target);
				if (!onTarget)
				{
					destination = GetMissedDestination(origin, destination);
				}

				Projectile projectile = new Projectile(attack, attacker, target, origin, destination);
				projectile.UseFixedTarget = !onTarget;
				Projectile.RegisterProjectile(projectile);
			}
		}

		/// <summary>
		/// A point to one side of the target, half to one grid cell away from it across the line of
		/// fire.
		/// </summary>
		private static Vector3 GetMissedDestination(Vector3 origin, Vector3 targetPosition)
		{
			Vector3 lineOfFire = targetPosition - origin;
			lineOfFire.y = 0f;
			// Square to the line of fire on the floor.
			Vector3 side = new Vector3(-lineOfFire.z, 0f, lineOfFire.x).normalized;
			if (side == Vector3.zero)
			{
				side = Vector3.right;
			}

			float offset = LocationGameEntity.GetWorldGridIncrement() * UnityEngine.Random.Range(0.5f, 1f);
			return targetPosition + side * (Coin.Toss() ? offset : -offset);
		}
	}
}
