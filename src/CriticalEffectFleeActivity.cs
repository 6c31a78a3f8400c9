/*
 * Makes an agent run to a given point for a set time while lane 0 is paused. OnStart disables lane
 * 0 and queues a MoveActivity to the flee point. The repeat delay equals the duration, so the
 * first update only sets a flag and the second, one duration later, ends the flee. OnRemove
 * re-enables lane 0 as well, so an early removal does not leave it off.
 */
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Damage critical effect - panic
/// </summary>
public class CriticalEffectFleeActivity : Activity<AgentGameEntity>
{
    private Vector3 moveTarget;
    private float duration;
    private bool ticked;

    public CriticalEffectFleeActivity(Vector3 target, float fleeDuration)
    {
        moveTarget = target;
        duration = fleeDuration;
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

        MoveActivity moveActivity = new MoveActivity(moveTarget, false, 1.2f);
        list.Add(moveActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, true);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, true);
        }
    }

    #endregion

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (!ticked)
        {
            ticked = true;
            // Returning false on the first run keeps the flee alive until the next run.
            return false;
        }

        // Clearing lane 0 drops whatever was queued there during the flee before the lane is
        // turned back on.
        list.ClearLane(0);
        // All moves go, including the flee move, even if it has not reached the point.
        list.RemoveAllActivitiesOfType<MoveActivity>();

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
        list.SetLaneState(0, true);
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, false);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.PANIC, false);
        }
    }

    #endregion
}
