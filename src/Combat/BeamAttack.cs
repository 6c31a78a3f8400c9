using UnityEngine;

namespace Combat
{
	/// <summary>
	/// Beams reach their destination at once and stay there for the beam's lifetime. The beam is
	/// drawn from the attacker, following it as it moves unless it keeps its starting origin.
	/// </summary>
	public class BeamAttack : Attack
	{
		/// <summary>
		/// Seconds the beam stays at its destination, able to strike.
		/// </summary>
		public float BeamLifetime;

		/// <summary>
		/// Keeps the beam's origin where it was fired from, such as a sentinel's gun barrel, rather
		/// than on the attacker's position.
		/// </summary>
		public bool UseStartingOrigin;

		public BeamAttack() {}

		/// <summary>
		/// The beam fades out by itself, so it is not cut off when it strikes.
		/// </summary>
		public override void OnProjectileSpawn(Projectile projectile)
		{
			projectile.DestroySpecialEffectOnHit = false;
		}

		public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
		{
			BeamSpecialEffect effect = new BeamSpecialEffect();
			effect.Origin = projectile.Origin;
			effect.Position = projectile.Destination;
			effect.Target = projectile.Destination;
			// Drawn while either end of the beam lies outside the shroud.
			effect.AssignVisibilityCheck(beam =>
			{
				if (!LocationGameEntity.IsLocationLoaded)
				{
					return false;
				}
				LocationGameEntity location = LocationGameEntity.CurrentLocation;
				LocationUserInterfaceObject locationUI = location.GetUserInterfaceObject<LocationUserInterfaceObject>();
				return !locationUI.IsPointShrouded(location.WorldToModelPosition(beam.Origin)) || !locationUI.IsPointShrouded(location.WorldToModelPosition(beam.Target));
			});
			return effect;
		}

		public override bool UpdateProjectile(Projectile projectile, float timeDelta)
		{
			if (!UseStartingOrigin && projectile.Attacker != null && projectile.Attacker.IsValidAttacker)
			{
				projectile.Origin = projectile.Attacker.Position;
			}

			projectile.Position = projectile.Destination;

			return projectile.TimeSinceLaunch <= BeamLifetime;
		}
	}
}
