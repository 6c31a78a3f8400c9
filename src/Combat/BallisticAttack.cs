using UnityEngine;

namespace Combat
{
	/// <summary>
	/// Bullets: each projectile flies straight at the attack's speed, drawn as a bullet along its
	/// direction of flight.
	/// </summary>
	public class BallisticAttack : Attack
	{
		public BallisticAttack() {}

		public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
		{
			BallisticSpecialEffect effect = new BallisticSpecialEffect();
			effect.Origin = projectile.Origin;
			effect.Position = projectile.Position;
			effect.Target = projectile.Destination;
			// A projectile fired at its own origin has no direction; the bullet then faces forward.
			effect.Direction = projectile.Direction != Vector3.zero ? projectile.Direction : Vector3.forward;
			return effect;
		}
	}
}
