/*
 * Runs a caller-supplied action once the agent stands on a required grid cell. The world position
 * is converted to a cell at construction, using the location that is current at that moment.
 */
using UnityEngine;

public class GenericInteractionActivity : Activity<AgentGameEntity>
{
    private IGameEntityInteractable targetEntity;
    private Point targetPoint;
    private System.Action targetInteraction;

    public GenericInteractionActivity(IGameEntityInteractable target, Vector3 requiredPosition, System.Action interaction)
    {
        targetEntity = target;
        targetPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(requiredPosition);

        targetInteraction = interaction;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Waits while any movement runs; once it stops, the action fires only if the agent ended
        // on the cell, and the activity ends either way.
        if(list.IsPerformingActivity<MoveActivity>())
        {
            return false;
        }

        if (activityTarget.ModelPosition == targetPoint)
        {
            targetInteraction.Invoke();
            return true;
        }

        return true;
    }
}
