/*
 * Holds one preferred combat target, which ReactToEnemiesActivity puts first in its target order.
 * Each update ends early by returning true when the target is invalid, when the agent cannot
 * attack, or when the agent itself is invalid. It does the same for Deadnaut agents when no
 * Deadnaut has line of sight to the target. Otherwise, if the target is out of range, it adds a
 * CloseOnEnemyActivity unless one is already running. OnEnd clears the target.
 */
using System.Linq;
using Combat;
using UnityEngine;

public class RememberPreferredCombatTargetActivity : Activity<AgentGameEntity>
{
    private ICombatTarget preferredTarget;

    public ICombatTarget PreferredTarget => preferredTarget;

    public RememberPreferredCombatTargetActivity(ICombatTarget target)
    {
        preferredTarget = target;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (!preferredTarget.IsValidTarget)
        {
            return true;
        }

        var activityTargetAsAttacker = activityTarget as ICombatAttacker;
        if (activityTargetAsAttacker == null)
        {
            return true;
        }

        var activityTargetAsTarget = activityTarget as ICombatTarget;
        if (activityTargetAsTarget != null && !activityTargetAsTarget.IsValidTarget)
        {
            return true;
        }

        // Specific AI.
        if (activityTarget is DeadnautAgentGameEntity)
        {
            // Line of sight from any Deadnaut agent, including this one, keeps the preference
            // alive.
            var enemyAttackers = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>().Cast<ICombatAttacker>();
            var someoneHasLineOfSight = enemyAttackers.Any(x => x.HasLineOfSight(preferredTarget));
            if (!someoneHasLineOfSight)
            {
                return true;
            }
        }

        var currentTargetDistance = 0f;
        if (!activityTargetAsAttacker.IsInRange(preferredTarget, out currentTargetDistance))
        {
            // An existing close-on activity, whatever its target, is left running instead of being
            // replaced.
            if (!list.IsPerformingActivity<CloseOnEnemyActivity>())
            {
                var closeOn = new CloseOnEnemyActivity(preferredTarget, true);
                list.Add(closeOn, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
            }
        }

        return false;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // After this, PreferredTarget is null, so ReactToEnemiesActivity treats the agent as
        // having no preferred target.
        preferredTarget = null;
    }
}
