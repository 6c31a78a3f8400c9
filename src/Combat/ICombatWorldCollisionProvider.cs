namespace Combat
{
	/// <summary>
	/// Tells whether a projectile has struck the world's structure (walls, floor, ceiling, hull).
	/// </summary>
	public interface ICombatWorldCollisionProvider
	{
		bool CollidesWithWorld(Projectile projectile);
	}
}
