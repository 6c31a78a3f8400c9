using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Combat
{
	/// <summary>
	/// One way of attacking: its damage by damage type, penetration, range, time between attacks,
	/// projectile speed and count. Hits are rolled against the target's Defence, and the subclasses
	/// decide how their projectiles fly and look.
	/// </summary>
	public abstract class Attack
	{
		/// <summary>
		/// Turns off all damage and critical effects from projectiles, e.g. while the ending plays.
		/// </summary>
		public static bool DisableDamage;

		private string attackName;

		/// <summary>
		/// The chance, 0 to 1, that a shot is on target before the target's dodge.
		/// </summary>
		private Func<float> accuracyProvider = () => 1f;
		private Func<float> maximumRangeProvider = () => 0f;
		private Func<float> delayProvider = () => 0f;
		private Func<float> windupProvider = () => 0f;

		/// <summary>
		/// World units a projectile travels per second.
		/// </summary>
		private float projectileSpeed;
		private float penetration;
		private bool isMelee;
		private int projectileCount = 1;

		/// <summary>
		/// Keyed by DamageType subclass Type, like the resistance profiles of Defence.
		/// </summary>
		private Dictionary<Type, DamageProfile> damageProfiles = new Dictionary<Type, DamageProfile>();

		/// <summary>
		/// The same damage as the profiles, by item damage effect, for model damage and criticals.
		/// </summary>
		private Dictionary<ArtifactTemplateManager.DamageEffects, int> damageEffects = new Dictionary<ArtifactTemplateManager.DamageEffects, int>();

		/// <summary>
		/// Penetrations and damage taken from item models, set apart from the profiles; null until
		/// SetAttackPenetrationAndDamage is called.
		/// </summary>
		private Dictionary<ArtifactTemplateManager.DamageMethods, int> modelPenetrations;
		private Dictionary<ArtifactTemplateManager.DamageEffects, int> modelDamageTypes;

		protected Attack() { }

		/// <summary>
		/// Seconds between one attack and the next.
		/// </summary>
		public float BaseDelay
		{
			get { return delayProvider(); }
		}

		/// <summary>
		/// The furthest distance the attack reaches.
		/// </summary>
		public float BaseRange
		{
			get { return maximumRangeProvider(); }
		}

		public bool IsMelee
		{
			get { return isMelee; }
		}

		public int ProjectileCount
		{
			get { return projectileCount; }
		}

		/// <summary>
		/// True once penetrations and damage from item models have been set, so damage is worked out
		/// against the target's model instead of its Defence.
		/// </summary>
		public bool HasSeparateModelAttackData
		{
			get { return modelPenetrations != null; }
		}

		/// <summary>
		/// Penetration by damage method. Without separate model data it is the attack's own
		/// penetration under its damage method.
		/// </summary>
		public Dictionary<ArtifactTemplateManager.DamageMethods, int> ModelPenetrations
		{
			get
			{
				if (modelPenetrations != null)
				{
					return modelPenetrations;
				}
				Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>();
				penetrations.Add(GetDamageMethod(), Mathf.RoundToInt(penetration));
				return penetrations;
			}
		}

		/// <summary>
		/// Damage by damage effect. Without separate model data it is the attack's own damage
		/// profiles.
		/// </summary>
		public Dictionary<ArtifactTemplateManager.DamageEffects, int> ModelDamageTypes
		{
			get
			{
				if (modelDamageTypes != null)
				{
					return modelDamageTypes;
				}
				return new Dictionary<ArtifactTemplateManager.DamageEffects, int>(damageEffects);
			}
		}

		/// <summary>
		/// Seconds before the first attack of an encounter.
		/// </summary>
		internal float Windup
		{
			get { return windupProvider(); }
		}

		public void SetAttackName(string name)
		{
			attackName = name;
		}

		/// <summary>
		/// The providers are read each time they are needed, so they follow changes to the
		/// attacker, such as its accuracy or a slowing critical.
		/// </summary>
		public void SetAttackParameters(Func<float> accuracyProvider, Func<float> maximumRangeProvider, float projectileSpeed, Func<float> delayProvider, Func<float> windupProvider, float penetration, bool melee, int projectiles)
		{
			this.accuracyProvider = accuracyProvider;
			this.maximumRangeProvider = maximumRangeProvider;
			this.projectileSpeed = projectileSpeed;
			this.delayProvider = delayProvider;
			this.windupProvider = windupProvider;
			this.penetration = penetration;
			this.isMelee = melee;
			// Every attack fires at least one projectile.
			this.projectileCount = Mathf.Max(1, projectiles);
		}

		/// <summary>
		/// Copies are kept, so later changes to the item bonus caches do not reach the attack.
		/// </summary>
		public void SetAttackPenetrationAndDamage(Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> damage)
		{
			modelPenetrations = new Dictionary<ArtifactTemplateManager.DamageMethods, int>(penetrations);
			modelDamageTypes = new Dictionary<ArtifactTemplateManager.DamageEffects, int>(damage);
		}

		/// <summary>
		/// Dictionary.Add throws if this damage category already has a profile, so each category can
		/// be added once only.
		/// </summary>
		public void AddDamageProfile(ArtifactTemplateManager.DamageEffects damageEffect, float baseDamage)
		{
			damageProfiles.Add(DamageType.ModelDamageEffectToType(damageEffect), new DamageProfile(baseDamage));
			damageEffects.Add(damageEffect, Mathf.RoundToInt(baseDamage));
		}

		public Dictionary<Type, DamageProfile> GetDamageProfiles()
		{
			// Returns a shallow copy so callers cannot add or remove profiles.
			return new Dictionary<Type, DamageProfile>(damageProfiles);
		}

		/// <summary>
		/// Called once when a projectile of this attack is launched, before its special effect is
		/// spawned.
		/// </summary>
		public virtual void OnProjectileSpawn(Projectile projectile)
		{
		}

		/// <summary>
		/// The effect that shows the projectile in flight, or null for none.
		/// </summary>
		public virtual SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
		{
			return null;
		}

		/// <summary>
		/// Moves the projectile on for one step; false ends its flight without a hit. By default it
		/// flies straight along its direction at the attack's speed, and a shot that misses flies on
		/// past its destination for as far again before it is spent.
		/// </summary>
		public virtual bool UpdateProjectile(Projectile projectile, float timeDelta)
		{
			projectile.Position = projectile.Position + projectile.Direction * (projectileSpeed * timeDelta);

			float flightDistance = Vector3.Distance(projectile.Origin, projectile.Destination) * 2f + LocationGameEntity.GetWorldGridIncrement();
			return Vector3.Distance(projectile.Origin, projectile.Position) <= flightDistance;
		}

		/// <summary>
		/// Rolls whether a shot is on target: the attacker's accuracy first, then the target's dodge,
		/// a whole percentage (25 dodges a quarter of the shots, 100 or more all of them).
		/// </summary>
		internal bool RollToHit(ICombatTarget target)
		{
			bool onTarget = UnityEngine.Random.Range(0f, 1f) <= accuracyProvider();
			if (!onTarget)
			{
				return false;
			}

			Defence defence = target.GetDefence();
			float dodgePercentage = defence == null ? 0f : defence.Dodge / 100f;
			bool failedDodgeRoll = UnityEngine.Random.Range(0f, 1f) > dodgePercentage;
			return failedDodgeRoll;
		}

		/// <summary>
		/// The damage one hit of this attack does to the target, at least 1. With separate model
		/// data it is worked out against the target's model, otherwise from the damage profiles
		/// against the target's Defence.
		/// </summary>
		internal float GetDamage(ICombatTarget target)
		{
			if (HasSeparateModelAttackData)
			{
				return GetDamageUsingModel(modelPenetrations, modelDamageTypes, target);
			}
			return GetDamageAgainstDefence(penetration, damageProfiles.Select(x => new KeyValuePair<Type, float>(x.Key, x.Value.BaseDamage)), target.GetDefence());
		}

		/// <summary>
		/// Damage from item model penetrations and effects: against an agent, its armour and
		/// resistances (and an enemy's life support); against an artifact entity, the artifact's
		/// defensive bonuses; against anything else, its Defence.
		/// </summary>
		public static float GetDamageUsingModel(Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> damageTypes, ICombatTarget target)
		{
			AgentGameEntity agent = target as AgentGameEntity;
			if (agent != null && agent.GetGameModel<AgentGameModel>() != null)
			{
				float lifeSupportModifier = 1f;
				EnemyAgentGameEntity enemy = agent as EnemyAgentGameEntity;
				if (enemy != null)
				{
					lifeSupportModifier = enemy.GetDamageModifierFromLifeSupport();
				}
				return Mathf.Max(1f, AgentGameEntity.GetPenetrationVersusArmourRatio(penetrations, agent) * AgentGameEntity.GetEffectVersusResistance(damageTypes, agent) * lifeSupportModifier);
			}

			GameEntity entity = target as GameEntity;
			if (entity != null && entity.GetGameModel<ArtifactGameModel>() != null)
			{
				return AgentGameEntity.GetDamageDealtModifiedByPenetrationOnArtifact(penetrations, damageTypes, entity);
			}

			return GetDamageAgainstDefence(penetrations.Values.Sum(), damageTypes.Select(x => new KeyValuePair<Type, float>(DamageType.ModelDamageEffectToType(x.Key), x.Value)), target.GetDefence());
		}

		/// <summary>
		/// Adds the critical effects rolled for a hit to the list. Each critical the damage methods
		/// and effects can cause is rolled on its own: the attacker's chance (an agent's skill and
		/// stability raise it) against the target agent's resistance, between 1% and 25%.
		/// </summary>
		public static void GetCriticalHitEffects(List<ArtifactTemplateManager.DamageCriticals> effects, ICombatAttacker attacker, ICombatTarget target, Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> damageTypes)
		{
			Dictionary<ArtifactTemplateManager.DamageCriticals, float> chances;
			AgentGameEntity agentAttacker = attacker as AgentGameEntity;
			if (!MonoBehaviourBase.IsNullOrDestroyed(agentAttacker) && agentAttacker.GetGameModel<AgentGameModel>() != null)
			{
				chances = AgentGameEntity.GetCritChance(agentAttacker, penetrations, damageTypes);
			}
			else
			{
				chances = GetBaseCritChance(penetrations, damageTypes);
			}

			Dictionary<ArtifactTemplateManager.DamageCriticals, float> resists = null;
			AgentGameEntity agentTarget = target as AgentGameEntity;
			if (!MonoBehaviourBase.IsNullOrDestroyed(agentTarget) && agentTarget.GetGameModel<AgentGameModel>() != null)
			{
				resists = agentTarget.GetCritResist();
			}

			foreach (KeyValuePair<ArtifactTemplateManager.DamageCriticals, float> chance in chances)
			{
				float resist = 0f;
				if (resists != null)
				{
					resists.TryGetValue(chance.Key, out resist);
				}

				if (UnityEngine.Random.Range(0f, 1f) < AgentGameEntity.GetCritChanceVersusResist(chance.Value, resist))
				{
					effects.Add(chance.Key);
				}
			}
		}

		/// <summary>
		/// Critical chances for an attacker without skills, such as a sentinel: the same template
		/// sums an agent gets, at the base chance of 10%.
		/// </summary>
		private static Dictionary<ArtifactTemplateManager.DamageCriticals, float> GetBaseCritChance(Dictionary<ArtifactTemplateManager.DamageMethods, int> penetrations, Dictionary<ArtifactTemplateManager.DamageEffects, int> damageTypes)
		{
			const float baseChance = 0.1f;
			Dictionary<ArtifactTemplateManager.DamageCriticals, float> chances = new Dictionary<ArtifactTemplateManager.DamageCriticals, float>();
			Dictionary<ArtifactTemplateManager.DamageMethods, DamageMethod> methodTemplates = RootTemplateManager.Instance.artifacts.damageMethods;
			Dictionary<ArtifactTemplateManager.DamageEffects, DamageEffect> effectTemplates = RootTemplateManager.Instance.artifacts.damageEffects;

			foreach (KeyValuePair<ArtifactTemplateManager.DamageMethods, int> method in penetrations)
			{
				foreach (KeyValuePair<DamageCritical, int> crit in methodTemplates[method.Key].criticalChance)
				{
					if (!chances.ContainsKey(crit.Key.label)) chances.Add(crit.Key.label, 0f);
					chances[crit.Key.label] += method.Value * 0.05f;
				}
			}

			foreach (KeyValuePair<ArtifactTemplateManager.DamageEffects, int> effect in damageTypes)
			{
				foreach (KeyValuePair<DamageCritical, int> crit in effectTemplates[effect.Key].criticalChance)
				{
					if (!chances.ContainsKey(crit.Key.label)) chances.Add(crit.Key.label, 0f);
					chances[crit.Key.label] += effect.Value * 0.05f;
				}
			}

			foreach (ArtifactTemplateManager.DamageCriticals crit in chances.Keys.ToList())
			{
				chances[crit] *= baseChance;
			}

			return chances;
		}

		/// <summary>
		/// Penetration over the Defence's penetration resistance (a resistance of 0 counts as 1),
		/// times the damage each type does above the Defence's resistance to it, and at least 1. An
		/// invincible Defence takes nothing.
		/// </summary>
		private static float GetDamageAgainstDefence(float penetration, IEnumerable<KeyValuePair<Type, float>> damageByType, Defence defence)
		{
			// No Defence at all resists nothing, like a DefaultDefence.
			if (defence == null)
			{
				defence = new DefaultDefence();
			}
			if (defence.IsInvincible)
			{
				return 0f;
			}

			float penetrationResistance = defence.PenetrationResistance;
			if (penetrationResistance == 0)
			{
				penetrationResistance = 1;
			}
			float penetrationRatio = penetration / penetrationResistance;

			Dictionary<Type, Defence.ResistanceProfile> resistances = defence.GetResistanceProfiles();
			float damage = 0f;
			foreach (KeyValuePair<Type, float> kvp in damageByType)
			{
				Defence.ResistanceProfile resistance;
				float resisted = resistances.TryGetValue(kvp.Key, out resistance) ? resistance.BaseResistance : 0f;
				damage += Mathf.Max(0f, kvp.Value - resisted);
			}

			return Mathf.Max(1f, penetrationRatio * damage);
		}

		/// <summary>
		/// The item damage method each kind of attack stands for.
		/// </summary>
		private ArtifactTemplateManager.DamageMethods GetDamageMethod()
		{
			if (this is BallisticAttack) return ArtifactTemplateManager.DamageMethods.BALLISTIC;
			if (this is BeamAttack) return ArtifactTemplateManager.DamageMethods.BEAM;
			if (this is BlastAttack) return ArtifactTemplateManager.DamageMethods.BLAST;
			return ArtifactTemplateManager.DamageMethods.MELEE;
		}

		public class DamageProfile
		{
			public readonly float BaseDamage;
			public DamageProfile(float baseDamage)
			{
				BaseDamage = baseDamage;
			}
		}
	}
}
