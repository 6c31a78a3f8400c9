using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A grabbed agent is held until it breaks free, its draggers are gone, or a random 2 to 4 seconds
/// pass.
/// </summary>
public class TargetOfDragActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// The time at which the drag ends.
    /// </summary>
    private float dragTimer;

    /// <summary>
    /// Enemies dragging the target.
    /// </summary>
    private HashSet<Combat.ICombatAttacker> draggers = new HashSet<Combat.ICombatAttacker>();

    /// <summary>
    /// Creates a new TargetOfDragActivity.
    /// </summary>
    public TargetOfDragActivity(Combat.ICombatAttacker draggingEntity)
    {
        draggers.Add(draggingEntity);
    }

    /// <summary>
    /// Adds another dragger to the drag list.
    /// </summary>
    /// <param name="dragger">The dragger to enter into the activity.</param>
    public void AddDragger(Combat.ICombatAttacker dragger)
    {
        draggers.Add(dragger);
    }

    /// <summary>
    /// Removes a dragger from the drag list.
    /// </summary>
    /// <param name="dragger">The dragger to remove from the activity.</param>
    public void RemoveDragger(Combat.ICombatAttacker dragger)
    {
        draggers.Remove(dragger);
    }

    /// <summary>
    /// Initialises the TargetOfDragActivity.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.2f;
        startDelay = 0;
    }

    /// <summary>
    /// Starts the TargetOfDragActivity.
    /// </summary>
    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        var deadnaut = activityTarget as DeadnautAgentGameEntity;
        if (deadnaut != null)
        {
            deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.DRAG_STARTED, null);
        }

        dragTimer = time + UnityEngine.Random.Range(2f, 4f);
    }

    /// <summary>
    /// Updates the TargetOfDragActivity.
    /// </summary>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // The loop iterates over a copy so that removing draggers inside it is allowed. Draggers
        // that are not agents are dropped too.
        foreach (var dragger in draggers.ToArray())
        {
            var draggerEntity = dragger as AgentGameEntity;
            if (draggerEntity == null || draggerEntity.IsDead)
            {
                draggers.Remove(dragger);
            }
        }

        //Can the target twist free by saving against the strength of the enemies?
        int savingThrow = Mathf.Max(0, activityTarget.GetGameModel<AgentGameModel>().GetVAWG(AgentTemplate.Attributes.GRIT) - draggers.Count);
        if (UnityEngine.Random.Range(1, 101) <= savingThrow)
        {
            return true;
        }

        if (draggers.Count == 0)
        {
            return true;
        }

        if (time >= dragTimer)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Ends the TargetOfDragActivity.
    /// </summary>
    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        OnRemove(list, activityTarget);
    }

    /// <summary>
    /// Removes the activity and prevents the drag activity from being triggered again.
    /// </summary>
    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget))
        {
            return;
        }

        if (activityTarget.IsDead)
        {
            return;
        }

        // Survivors get a PreventDragActivity, and an existing one is kept rather than replaced.
        list.Add(new PreventDragActivity(), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueDontOverwrite);
    }
}
