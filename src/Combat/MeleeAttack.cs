/*
 * Reuses the projectile path for melee: the projectile gets a MeleeSpecialEffect, keeps it after a
 * hit, and is snapped onto the target.
 */
using UnityEngine;

namespace Combat
{
	public class MeleeAttack : Attack
	{
		public MeleeAttack() {}
		
	    public override SpecialEffect SpawnProjectileSpecialEffect(Projectile projectile)
	    {
	        return new MeleeSpecialEffect(projectile.Attacker, projectile.IntendedTarget);
	    }
	    
	    public override void OnProjectileSpawn(Projectile projectile)
	    {
	        // Clearing this flag keeps the melee effect alive after the hit.
	        projectile.DestroySpecialEffectOnHit = false;
	    }

	    public override bool UpdateProjectile(Projectile projectile, float timeDelta)
	    {
	        if (!projectile.IntendedTarget.IsValidTarget)
	        {
	            return false;
	        }
	        
	        // Melee attacks always hit
	        projectile.Destination = projectile.IntendedTarget.Position;
	        // Destination is set first, so both end at the target's position on each call.
	        projectile.Position = projectile.Destination;
	        
	        return true;
	    }
	}
}
