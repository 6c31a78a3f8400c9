namespace Combat
{
	/// <summary>
	/// Blasts: a slow pulsing projectile that explodes where it strikes, or at its destination,
	/// hurting every target within the blast as it spreads.
	/// </summary>
	public class BlastAttack : Attack
	{
		/// <summary>
		/// A horror's blast, drawn with its own ring and spreading more slowly.
		/// </summary>
		public bool IsHorrorBlastAttack;

		public BlastAttack() {}

		public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
		{
			BlastSpecialEffect effect = new BlastSpecialEffect();
			effect.Origin = projectile.Origin;
			effect.Position = projectile.Position;
			effect.Target = projectile.Destination;
			return effect;
		}
	}
}
