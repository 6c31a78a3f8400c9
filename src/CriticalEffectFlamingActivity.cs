/*
 * Burns an agent for a set time, dealing fixed damage on each run. The repeat delay is the damage
 * interval, and the end time is fixed on the first update. Each later run first checks that time.
 * The FLAMING indicator is switched on in OnStart and off through OnRemove.
 */
using Combat;
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Damage critical effect - flaming
/// </summary>
public class CriticalEffectFlamingActivity : Activity<AgentGameEntity>
{
    private float flameDuration = 1f;
    private float flameDamagePerTick = 0.5f;
    private float damageInterval = 0.5f;
    /// <summary>
    /// -1 means the end time is not set yet.
    /// </summary>
    private float effectEndTime = -1;

    public CriticalEffectFlamingActivity(float duration, float damagePerTick, float damageIntervalInSeconds)
    {
        flameDuration = duration;
        flameDamagePerTick = damagePerTick;
        damageInterval = damageIntervalInSeconds;
    }

    public float Duration
    {
        get
        {
            return flameDuration;
        }
    }

    public float DamagePerTick
    {
        get
        {
            return flameDamagePerTick;
        }
    }

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        // Runs repeat every damageInterval, so each run is one damage tick.
        delay = damageInterval;
        startDelay = 0f;
    }

    #endregion

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, true);
        }        
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, true);
        }
    }

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (activityTarget.IsDead)
        {
            // A dead agent ends the burn without further damage.
            return true;
        }

        // The first run sets the end time and still deals damage; the end check applies only on
        // later runs. With duration 1 and interval 0.5, if runs come exactly at t, t+0.5 and t+1,
        // damage lands at t and t+0.5 and the run at t+1 ends it, for 2 × 0.5 = 1 damage. A
        // duration of 0 still deals one tick.
        if (effectEndTime == -1)
        {
            //set the end time (so paused activities dont stack extra flames)
            effectEndTime = time + flameDuration;
        }
        else if(time >= effectEndTime)
        {
            //effect has ended
            return true;
        }
        
        //damage this agent - ignore any defensive components as its unavoidable
        ICombatTarget agent = activityTarget as ICombatTarget;
        agent.TakeDamage(flameDamagePerTick);

        return false;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        OnRemove(list, activityTarget);
    }

    #endregion

    #region remove

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, false);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.FLAMING, false);
        }
    }

    #endregion

}
