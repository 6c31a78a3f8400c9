/*
 * Marks an agent as confused for a set time and holds the check deciding who it now treats as an
 * enemy. OnStart turns the CONFUSION indicator on for Deadnaut or enemy agents, and OnEnd and
 * OnRemove turn it off. OnUpdate ends the activity on its first run, so its length comes from the
 * start delay.
 */
using Combat;
using UnityEngine;
using System.Diagnostics;
using System;

/// <summary>
/// Damage critical effect - confusion
/// </summary>
public class CriticalEffectConfusionActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// Supplied by the caller; IsNowEnemy just invokes it, so a null delegate throws
    /// NullReferenceException there.
    /// </summary>
    private Func<ICombatTarget, bool> enemyCheckFunction;
    private float duration;

    public CriticalEffectConfusionActivity(float confusionDuration, Func<ICombatTarget, bool> isEnemyCheck)
    {
        enemyCheckFunction = isEnemyCheck;
        duration = confusionDuration;
    }

    public float Duration
    {
        get
        {
            return duration;
        }
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Agents of any other type get no indicator.
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, true);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, true);
        }
    }

    /// <summary>
    /// Depending on allegiances of the infecting agent, we will mix things up
    /// </summary>
    public bool IsNowEnemy(ICombatTarget enemy)
    {
        return enemyCheckFunction.Invoke(enemy);
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        // The confusion duration becomes the start delay, so the single OnUpdate that ends the
        // activity runs only after it.
        startDelay = duration;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Ending runs the same cleanup as removal, so the indicator is cleared either way.
        OnRemove(list, activityTarget);
    }

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, false);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.CONFUSION, false);
        }
    }
}
