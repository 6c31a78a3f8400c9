using System;
using System.Collections.Generic;
using System.Linq;
using Combat;
using UnityEngine;
using Xunit;

/// <summary>
/// One attacker's encounter with one target, through the game's projectiles, hit rolls and damage
/// against the target's Defence.
/// </summary>
public class CombatTests : IClassFixture<FreshTemplatesFixture>
{
	[Fact]
	public void HitsDoDamageByTypeAndPenetrationUntilTheTargetFallsAndAMissDoesNone()
	{
		// Penetration 4 against resistance 2 doubles the damage: base 10 unresisted, heat 6 less a
		// resistance of 4, so (10 + 2) * 2 = 24 a hit.
		Dummy target = new Dummy(new Vector3(1f, 0f, 0f), 100f);
		target.Defence.SetDefenceParameters(2f, 0f);
		target.Defence.AddResistanceProfile(ArtifactTemplateManager.DamageEffects.HEAT, 4f);
		Dummy attacker = new Dummy(Vector3.zero, 100f);
		attacker.Attack = Rifle(1f);

		DefaultEncounter encounter = Fight(attacker, target, 8f, out Encounter.EncounterResolutionStates state);
		// 100, 76, 52, 28, 4: the fifth hit fells it and the encounter ends.
		Assert.Equal(new[] { 24f, 24f, 24f, 24f, 24f }, target.DamageTaken);
		Assert.Equal(Encounter.EncounterResolutionStates.TargetInvalid, state);
		Assert.False(encounter.IsEncounterRunning);
		Assert.Empty(target.Attackers);

		// An attacker that never aims true: the shot flies past and does no harm.
		Dummy untouched = new Dummy(new Vector3(1f, 0f, 0f), 100f);
		Dummy poorShot = new Dummy(Vector3.zero, 100f);
		poorShot.Attack = Rifle(-1f);
		Encounter.Log.Clear();
		Fight(poorShot, untouched, 0.5f, out state);
		Assert.Equal(Encounter.EncounterResolutionStates.Ongoing, state);
		Assert.Empty(untouched.DamageTaken);
		Assert.Equal(100f, untouched.Health);
		Encounter.Log.Record miss = Encounter.Log.Records.First();
		Assert.Equal(0f, miss.Damage);
		Projectile.DestroyAllProjectiles();
	}

	// A rifle of the given accuracy: one bullet a second at 10 units a second, no windup.
	static Attack Rifle(float accuracy)
	{
		BallisticAttack attack = new BallisticAttack();
		attack.SetAttackParameters(() => accuracy, () => 5f, 10f, () => 1f, () => 0f, 4f, false, 1);
		attack.AddDamageProfile(ArtifactTemplateManager.DamageEffects.BASE, 10f);
		attack.AddDamageProfile(ArtifactTemplateManager.DamageEffects.HEAT, 6f);
		return attack;
	}

	// Engages and plays the encounter on each frame, as an agent's activity does, for up to the
	// given seconds or until it ends.
	static DefaultEncounter Fight(Dummy attacker, Dummy target, float seconds, out Encounter.EncounterResolutionStates state)
	{
		DefaultEncounter encounter = new DefaultEncounter();
		encounter.SetCombatants(attacker, target);
		encounter.Engage();
		state = Encounter.EncounterResolutionStates.Ongoing;
		for (int frame = 0; frame < seconds * 60f && state == Encounter.EncounterResolutionStates.Ongoing; frame++)
		{
			EngineLoop.RunFrame();
			encounter.Update(TimeManager.DeltaTime, out state, out Encounter.EncounterActions action);
		}
		return encounter;
	}

	/// <summary>
	/// A combatant standing still in the open, struck when a projectile passes within a tenth of a
	/// unit of it, and out of the fight once its health is gone.
	/// </summary>
	class Dummy : ICombatAttacker, ICombatTarget
	{
		public readonly DefaultDefence Defence = new DefaultDefence();
		public readonly List<float> DamageTaken = new List<float>();
		public Attack Attack;
		readonly List<ICombatAttacker> attackers = new List<ICombatAttacker>();

		public Dummy(Vector3 position, float health)
		{
			Position = position;
			Health = health;
		}

		public Vector3 Position { get; }
		public float Health { get; private set; }
		public bool IsValidTarget => Health > 0f;
		public bool IsValidAttacker => Health > 0f;
		public IEnumerable<ICombatAttacker> Attackers => attackers;
		public AttackerReactionRules CurrentAttackReactionRule { get; set; }
		public bool HasAttackChanged => false;

		public void AddAttacker(ICombatAttacker attacker) => attackers.Add(attacker);
		public void RemoveAttacker(ICombatAttacker attacker) => attackers.Remove(attacker);
		public Defence GetDefence() => Defence;
		public void ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile) { }
		public bool IsHostileToAttacker(ICombatAttacker attacker) => true;

		public void TakeDamage(float damage)
		{
			DamageTaken.Add(damage);
			Health -= damage;
		}

		public bool DoHitCheck(Projectile projectile)
		{
			Vector3 step = projectile.Position - projectile.PreviousPosition;
			float along = step == Vector3.zero ? 0f : Mathf.Clamp01(Dot(Position - projectile.PreviousPosition, step) / Dot(step, step));
			return Vector3.Distance(projectile.PreviousPosition + step * along, Position) <= 0.1f;
		}

		static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

		public Attack GetAttack() => Attack;
		public Attack GetCloseCombatAttack() => null;
		public void AcceptAttackChange() { }
		public bool CanAttack(Attack attack) => true;
		public void OnPostAttack(Attack attack) { }
		public bool HasLineOfSight(ICombatTarget target) => true;
		public bool IsSafeToAttack(ICombatTarget target) => true;
		public float GetThreatAssessment(ICombatTarget target) => 1f;

		public bool IsInRange(ICombatTarget target, out float distance)
		{
			distance = Vector3.Distance(Position, target.Position);
			return distance <= Attack.BaseRange;
		}

		public bool GetCurrentTarget(out ICombatTarget target)
		{
			target = null;
			return false;
		}
	}
}
