/*
 * Stuns an agent by disabling activity lane 0 for a set time. The repeat delay equals the
 * duration, so the first update only sets ticked and the second, one duration later, clears lane 0
 * and re-enables it. The STUN indicator goes on in OnStart and off through OnRemove, which also
 * re-enables the lane if the stun is removed early.
 */
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Damage critical effect - stun
/// </summary>
public class CriticalEffectStunActivity : Activity<AgentGameEntity>
{
    private bool ticked;
    /// <summary>
    /// The default is always replaced by the only constructor.
    /// </summary>
    private float duration = 2f;

    public CriticalEffectStunActivity(float stunDuration)
    {
        duration = stunDuration;
    }

    public float Duration
    {
        get
        {
            return duration;
        }
    }

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = duration;
        startDelay = 0.0f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        list.SetLaneState(0, false);

        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, true);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, true);
        }
    }

    #endregion

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(!ticked)
        {
            ticked = true;
            // Returning false on the first run keeps the stun alive until the next run.
            return false;
        }

        // Anything queued on lane 0 during the stun is dropped before the lane is turned back on.
        list.ClearLane(0);
        list.SetLaneState(0, true);

        return true;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        OnRemove(list, activityTarget);
    }

    #endregion

    #region remove

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        // Re-enabling here covers removal before the second update runs.
        list.SetLaneState(0, true);
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, false);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.STUN, false);
        }
    }

    #endregion
}
