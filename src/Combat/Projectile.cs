using System.Collections.Generic;
using UnityEngine;

namespace Combat
{
	/// <summary>
	/// One shot of an attack, flying from its origin to its destination as its attack moves it. Each
	/// game frame it is checked for hits against its intended target, every other target in play
	/// and the world's structure; the first it strikes takes the hit, and the shot is spent.
	/// </summary>
	public class Projectile
	{
		/// <summary>
		/// Projectiles in flight, all moved on together once per frame.
		/// </summary>
		private static List<Projectile> projectiles = new List<Projectile>(64);
		private static List<Projectile> updatingProjectiles = new List<Projectile>(64);
		private static bool updatesSubscribed;
		private static ICombatWorldCollisionProvider worldCollisionProvider;

		private SpecialEffect specialEffect;
		private bool launched;
		private bool finished;
		private bool passedDestination;

		/// <summary>
		/// Targets the projectile started inside of, such as the one a penetrating shot leaves; it
		/// never strikes them.
		/// </summary>
		private HashSet<ICombatTarget> ignoredTargets = new HashSet<ICombatTarget>();

		public Projectile(Attack attack, ICombatAttacker attacker, ICombatTarget intendedTarget, Vector3 origin, Vector3 destination)
		{
			SourceAttack = attack;
			Attacker = attacker;
			IntendedTarget = intendedTarget;
			Origin = origin;
			Destination = destination;
			Position = origin;
			PreviousPosition = origin;
			DestroySpecialEffectOnHit = true;
			// Bullets collide at their tip, half a bullet's length ahead of their centre.
			CollisionPositionOffset = attack is BallisticAttack ? 0.125f : 0f;
			UpdateDirection();
		}

		public Attack SourceAttack { get; private set; }

		public ICombatAttacker Attacker { get; private set; }

		/// <summary>
		/// The target the projectile was fired at; null for a shot aimed at a point.
		/// </summary>
		public ICombatTarget IntendedTarget { get; private set; }

		public Vector3 Origin { get; set; }

		public Vector3 Destination { get; set; }

		public Vector3 Position { get; set; }

		/// <summary>
		/// The position before the last step, so hit checks can cover the distance just travelled.
		/// </summary>
		public Vector3 PreviousPosition { get; private set; }

		public Vector3 Direction { get; private set; }

		/// <summary>
		/// From the projectile's position back the way it came.
		/// </summary>
		public Vector3 ReverseDirection { get; private set; }

		/// <summary>
		/// How far ahead of its position along its direction the projectile collides.
		/// </summary>
		public float CollisionPositionOffset { get; private set; }

		public bool DestroySpecialEffectOnHit { get; set; }

		/// <summary>
		/// Makes the projectile end where it arrives at its destination instead of flying on past
		/// it. Blasts always do, and explode there.
		/// </summary>
		public bool OnHitAtDestination { get; set; }

		/// <summary>
		/// Keeps the projectile on its fixed destination: it does not follow its intended target,
		/// and never strikes it. Set for a shot that missed its target, or one that passed through
		/// it.
		/// </summary>
		public bool UseFixedTarget { get; set; }

		/// <summary>
		/// Seconds the projectile had been flying before its current step.
		/// </summary>
		internal float TimeSinceLaunch { get; private set; }

		/// <summary>
		/// Points the projectile at its destination: from its origin until it is launched, from its
		/// position after.
		/// </summary>
		public void UpdateDirection()
		{
			Vector3 from = launched ? Position : Origin;
			Direction = (Destination - from).normalized;
			ReverseDirection = -Direction;
		}

		/// <summary>
		/// Puts the projectile in flight. It is launched on the next frame, so its origin and
		/// direction may still be changed until then.
		/// </summary>
		public static void RegisterProjectile(Projectile projectile)
		{
			if (!updatesSubscribed)
			{
				UnityEvents.OnUpdateEvent += UpdateProjectiles;
				updatesSubscribed = true;
			}
			projectiles.Add(projectile);
		}

		/// <summary>
		/// Removes every projectile in flight, with its special effect, without any hit.
		/// </summary>
		public static void DestroyAllProjectiles()
		{
			for (int i = 0; i < projectiles.Count; i++)
			{
				projectiles[i].finished = true;
				projectiles[i].DestroySpecialEffect();
			}
			projectiles.Clear();
		}

		/// <summary>
		/// Sets the world projectiles collide with, i.e. the location being played.
		/// </summary>
		public static void UpdateCollisionProvider(ICombatWorldCollisionProvider provider)
		{
			worldCollisionProvider = provider;
		}

		/// <summary>
		/// Projectiles stand still while game time is paused.
		/// </summary>
		private static void UpdateProjectiles()
		{
			if (projectiles.Count == 0)
			{
				return;
			}

			float deltaTime = TimeManager.DeltaTime;
			if (deltaTime <= 0f)
			{
				return;
			}

			// Hits may fire new projectiles or clear them all, so the ones in flight now are updated
			// from a copy; new ones start on the next frame.
			updatingProjectiles.Clear();
			updatingProjectiles.AddRange(projectiles);
			for (int i = 0; i < updatingProjectiles.Count; i++)
			{
				updatingProjectiles[i].Update(deltaTime);
			}
			updatingProjectiles.Clear();

			projectiles.RemoveAll(x => x.finished);
		}

		private void Launch()
		{
			launched = true;
			Position = Origin;
			PreviousPosition = Origin;
			UpdateDirection();

			ICombatTargetsProvider targetsProvider = Singleton<EntityManager>.Instance;
			foreach (ICombatTarget target in targetsProvider.GetAvailableCombatTargets())
			{
				if (target == null || target == IntendedTarget || !target.IsValidTarget)
				{
					continue;
				}
				if (target.DoHitCheck(this))
				{
					ignoredTargets.Add(target);
				}
			}

			SourceAttack.OnProjectileSpawn(this);
			specialEffect = SourceAttack.SpawnProjectileSpecialEffect(this);
			if (specialEffect != null)
			{
				specialEffect.Play();
			}
		}

		private void Update(float deltaTime)
		{
			if (finished)
			{
				return;
			}
			if (!launched)
			{
				Launch();
			}

			PreviousPosition = Position;

			// A shot on target follows the target as it moves, until it passes it.
			if (!UseFixedTarget && !passedDestination && IntendedTarget != null && IntendedTarget.IsValidTarget)
			{
				Destination = IntendedTarget.Position;
				UpdateDirection();
			}

			bool inFlight = SourceAttack.UpdateProjectile(this, deltaTime);
			TimeSinceLaunch += deltaTime;

			Vector3 travelled = PreviousPosition - Position;
			ReverseDirection = travelled != Vector3.zero ? travelled.normalized : -Direction;

			UpdateSpecialEffect();

			if (!inFlight)
			{
				Finish();
				return;
			}

			ICombatTarget struck = FindStruckTarget();
			if (struck != null)
			{
				Strike(struck);
				return;
			}

			if (worldCollisionProvider != null && worldCollisionProvider.CollidesWithWorld(this))
			{
				Finish();
				return;
			}

			// The destination is reached once this step went at least as far as the destination was.
			if (!passedDestination && Vector3.Distance(PreviousPosition, Position) >= Vector3.Distance(PreviousPosition, Destination))
			{
				passedDestination = true;
				if (OnHitAtDestination || SourceAttack is BlastAttack)
				{
					Position = Destination;
					Finish();
				}
			}
		}

		/// <summary>
		/// The intended target is checked first, then every other valid target in play but the
		/// attacker itself.
		/// </summary>
		private ICombatTarget FindStruckTarget()
		{
			if (IntendedTarget != null && !UseFixedTarget && IntendedTarget.IsValidTarget && IntendedTarget.DoHitCheck(this))
			{
				return IntendedTarget;
			}

			ICombatTargetsProvider targetsProvider = Singleton<EntityManager>.Instance;
			foreach (ICombatTarget target in targetsProvider.GetAvailableCombatTargets())
			{
				if (target == null || target == IntendedTarget || ReferenceEquals(target, Attacker) || ignoredTargets.Contains(target))
				{
					continue;
				}
				if (target.IsValidTarget && target.DoHitCheck(this))
				{
					return target;
				}
			}
			return null;
		}

		/// <summary>
		/// The struck target takes the attack's damage, then the critical effects rolled for the
		/// hit if it is still standing.
		/// </summary>
		private void Strike(ICombatTarget target)
		{
			float damage = 0f;
			if (!Attack.DisableDamage)
			{
				damage = SourceAttack.GetDamage(target);
				target.TakeDamage(damage);

				if (target.IsValidTarget)
				{
					List<ArtifactTemplateManager.DamageCriticals> effects = new List<ArtifactTemplateManager.DamageCriticals>(8);
					Attack.GetCriticalHitEffects(effects, Attacker, target, SourceAttack.ModelPenetrations, SourceAttack.ModelDamageTypes);
					target.ApplyAttackEffects(SourceAttack, effects, this);
				}
			}

			Encounter.Log.AddRecord(Attacker, target, damage, true);
			Explode(target);
			End();
		}

		/// <summary>
		/// Ends the flight without striking a target: spent, into the world's structure, or at its
		/// destination.
		/// </summary>
		private void Finish()
		{
			Encounter.Log.AddRecord(Attacker, IntendedTarget, 0f, false);
			Explode(null);
			End();
		}

		/// <summary>
		/// A blast explodes wherever its projectile ends, sparing the target struck directly.
		/// </summary>
		private void Explode(ICombatTarget struck)
		{
			BlastAttack blastAttack = SourceAttack as BlastAttack;
			if (blastAttack == null || Attack.DisableDamage)
			{
				return;
			}

			ExplosionSpecialEffect explosion = new ExplosionSpecialEffect();
			explosion.Origin = Position;
			explosion.Position = Position;
			explosion.Target = Position;
			explosion.SetExplosionParameters(Attacker, struck, this, blastAttack);
			explosion.Play();
		}

		private void End()
		{
			finished = true;
			if (DestroySpecialEffectOnHit)
			{
				DestroySpecialEffect();
			}
		}

		private void DestroySpecialEffect()
		{
			if (specialEffect != null && !specialEffect.IsDestroyed)
			{
				specialEffect.Destroy();
			}
		}

		private void UpdateSpecialEffect()
		{
			if (specialEffect == null || specialEffect.IsDestroyed)
			{
				return;
			}
			specialEffect.Origin = Origin;
			specialEffect.Position = Position;
			specialEffect.Target = Destination;

			BallisticSpecialEffect ballisticEffect = specialEffect as BallisticSpecialEffect;
			if (ballisticEffect != null && Direction != Vector3.zero)
			{
				ballisticEffect.Direction = Direction;
			}
		}
	}
}
