/*
 * Marks an agent as slowed for a set time and carries the slow magnitude. It only switches the
 * SLOW indicator on in OnStart and off through OnRemove, which OnEnd also calls. This class
 * applies no slowing itself; Magnitude just exposes the value.
 */
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Damage critical effect - slow
/// </summary>
public class CriticalEffectSlowActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// Both defaults are always replaced by the only constructor.
    /// </summary>
    private float slowDuration = 1f;
    private float slowMagnitude = 0.5f;

    public CriticalEffectSlowActivity(float duration, float magnitude)
    {
        slowDuration = duration;
        slowMagnitude = magnitude;
    }

    public float Duration
    {
        get
        {
            return slowDuration;
        }
    }

    public float Magnitude
    {
        get
        {
            return slowMagnitude;
        }
    }

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        // The duration is spent in the start delay; the OnUpdate that follows returns true, ending
        // the effect.
        startDelay = slowDuration; //we do it all within one cycle        
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Only Deadnaut and enemy agents have an indicator to switch; any other agent type gets
        // none.
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, true);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, true);
        }
    }

    #endregion

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // The normal end and an early removal share one cleanup path.
        OnRemove(list, activityTarget);
    }

    #endregion

    #region remove

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, false);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.SLOW, false);
        }
    }

    #endregion
}
