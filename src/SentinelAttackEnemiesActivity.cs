/*
 * Turns the sentinel's turret toward the target picked by the SentinelScanActivity in the same
 * activity list, and fires projectiles once the turret is lined up. Without a scan activity or a
 * current target, an update does nothing. Shots alternate between the left and right barrels, and
 * both turn speed and fire rate grow with the sentinel's scaled strength.
 */
using UnityEngine;

public class SentinelAttackEnemiesActivity : Activity<SentinelGameEntity>
{
    /// <summary>
    /// The next time they can attack.
    /// </summary>
    private float nextAttackTime;

    /// <summary>
    /// Whether the next shot is fired from the left gun barrel.
    /// </summary>
    private bool alternateFirePoint = false;

    /// <summary>
    /// Creates a new SentinelAttackEnemiesActivity.
    /// </summary>
    public SentinelAttackEnemiesActivity() { }

    /// <summary>
    /// Initialises the SentinelAttackEnemiesActivity.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 0.1f;
    }

    /// <summary>
    /// Updates the SentinelAttackEnemiesActivity.
    /// </summary>
    public override bool OnUpdate(ActivityList<SentinelGameEntity> list, SentinelGameEntity activityTarget, float time, float deltaTime)
    {
        var scanActivity = list.GetPerformingActivity<SentinelScanActivity>();

        if (scanActivity == null)
        {
            return false;
        }

        var target = scanActivity.CurrentTarget;

        if (target == null)
        {
            return false;
        }

        var ui = activityTarget.GetUserInterfaceObject<SentinelUserInterfaceObject>();
        var turret = ui.Turret;

        var direction = (target.transform.position - turret.transform.position);
        direction.y = 0;
        var targetRotation = Quaternion.LookRotation(direction);
        // Turn speed is Mathf.Max(2.5, Lerp(0.75, 5, strength)) per second, so it stays at 2.5 for
        // any strength below about 0.41; at strength 1 it is 5, and with deltaTime 0.1 each update
        // covers half the remaining angle.
        turret.transform.rotation = Quaternion.Slerp(turret.transform.rotation, targetRotation, Mathf.Max(2.5f, Mathf.Lerp(0.75f, 5f, activityTarget.SentinelStrengthScaled)) * deltaTime);

        // Fires only when the turret is within 7.5 degrees of facing the target on the flat plane,
        // because y was zeroed.
        if (Quaternion.Angle(turret.transform.rotation, targetRotation) <= 7.5f)
        {
            // A zero nextAttackTime means no shot has been fired yet, so the first aligned update
            // fires at once.
            if (nextAttackTime == 0 || time >= nextAttackTime)
            {
                Combat.ICombatAttacker attacker = activityTarget;
                Combat.Attack attack = attacker.GetAttack();

                if (alternateFirePoint)
                {
                    // The scan activity only records targets that are Combat.ICombatTarget, so
                    // this cast yields a target. The projectile is built from the attacker's
                    // position; Origin is then moved to the barrel and UpdateDirection is called
                    // again for the new start point.
                    Combat.Projectile projectile = new Combat.Projectile(attack, attacker, target as Combat.ICombatTarget, attacker.Position, (target as Combat.ICombatTarget).Position);
                    Combat.Projectile.RegisterProjectile(projectile);
                    projectile.Origin = ui.LeftGun.position;
                    projectile.UpdateDirection();
                }
                else
                {
                    Combat.Projectile projectile = new Combat.Projectile(attack, attacker, target as Combat.ICombatTarget, attacker.Position, (target as Combat.ICombatTarget).Position);
                    Combat.Projectile.RegisterProjectile(projectile);
                    projectile.Origin = ui.RightGun.position;
                    projectile.UpdateDirection();
                }

                alternateFirePoint = !alternateFirePoint;

                AgentGameEntity.PlaySoundEffectForAttack(activityTarget, attack);

                // Example: at strength 0.5 the gap between shots is Lerp(2, 0.25, 0.5) = 1.125
                // seconds; at strength 0 it is 2 seconds, at 1 it is 0.25.
                var timeBetweenTurretShots = Mathf.Lerp(2f, 0.25f, activityTarget.SentinelStrengthScaled);
                nextAttackTime = time + timeBetweenTurretShots;
            }
        }

        return false;
    }
}
