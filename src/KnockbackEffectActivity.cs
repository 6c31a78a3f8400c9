/*
 * Pushes an agent a short way along a given direction and eases it to a stop. OnStart checks that
 * a full grid step in that direction can be reached from the agent's position. If it can, OnStart
 * stores a target 0.65 of a step away at floor height. OnUpdate then slides the agent there,
 * slowing as it closes in. A knockback that arrives while the agent is leaping or part of a drag
 * does nothing.
 */
using UnityEngine;

public class KnockbackEffectActivity : Activity<AgentGameEntity>
{
    public KnockbackEffectActivity(Vector3 direction)
    {
        pushDirection = direction;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = 0f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Leaping and drag activities move the agent themselves, so the push is dropped rather
        // than fighting them; hasTargetPosition stays false and the first OnUpdate returns true.
        if (list.IsPerformingActivity<LeapAtEnemyActivity>())
            {
                return;
            }
            if (list.IsPerformingActivity<TargetOfDragActivity>() || list.IsPerformingActivity<DragTargetActivity>())
            {
                return;
            }
            float floorHeight = LocationGameEntity.CurrentLocation.EntityAnchor.transform.position.y;
            LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
            // Reachability is tested against a whole grid step. The agent then travels only 0.65
            // of it, so the stopping point lies inside a span that has already been checked.
            Vector3 fullStepPosition = activityTarget.transform.position + this.pushDirection * LocationGameEntity.GetWorldGridIncrement();
            fullStepPosition.y = floorHeight;
            if (currentLocation.CanReachPositionFromPosition(activityTarget.transform.position, fullStepPosition))
            {
                this.targetPosition = activityTarget.transform.position + this.pushDirection * LocationGameEntity.GetWorldGridIncrement() * 0.65f;
                this.targetPosition.y = floorHeight;
                this.pushSpeed = 1.5f;
                // Measured to the full-step probe, not to targetPosition, so remainingDistance / startDistance
                // starts near 0.65 rather than 1.
                this.startDistance = Vector3.Distance(activityTarget.transform.position, fullStepPosition);
                this.hasTargetPosition = true;
            }
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Set only in OnStart when the step was reachable; otherwise the knockback ends on its
        // first update without moving anything.
        if (!this.hasTargetPosition)
        {
            return true;
        }
        float remainingDistance = Vector3.Distance(activityTarget.transform.position, this.targetPosition);
        // Lerp clamps its factor to 0..1, so speed runs from about 1.045 at the start (0.2 + 0.65
        // × 1.3, when the agent is already at floor height) down to 0.2 near the target.
        float speed = Mathf.Lerp(0.2f, this.pushSpeed, remainingDistance / this.startDistance);
        activityTarget.transform.position = Vector3.MoveTowards(activityTarget.transform.position, this.targetPosition, speed * deltaTime);
        // MoveTowards never overshoots and returns the target exactly once within reach, so exact
        // equality reliably ends the push.
        if (activityTarget.transform.position == this.targetPosition)
            {
                return true;
            }
            return false;
    }

    private Vector3 pushDirection;

    private Vector3 targetPosition;

    private bool hasTargetPosition;

    private float pushSpeed;

    private float startDistance;
}
