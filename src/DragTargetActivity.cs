using Combat;
using System.Linq;
using UnityEngine;

/// <summary>
/// Drags a target along with the dragger towards a point picked on a partition two steps away,
/// alternating a short pull of the target with joint movement along the path.
/// </summary>
public class DragTargetActivity : Activity<AgentGameEntity>
{
    private ICombatTarget target;

    private Vector3 targetPoint;
    private bool haveMovePoint;
    private Vector3 movePoint;

    private PreventMovementActivity preventMoveActivity;

    private float pullStrength;
    private float initialPullStrength;
    private float pullVelocity;

    private bool rampingPull;
    private float pullCooldown;
    private bool isPulling;

    /// <summary>
    /// Starts at -1 so it reads as "no distance measured yet"; nothing shown assigns it.
    /// </summary>
    private float lastDistance = -1f;

    public DragTargetActivity(ICombatTarget dragTarget)
    {
        target = dragTarget;
    }

    public ICombatTarget Target { get { return target; } }

    // Called to set blocking, delay, and startDelay based on certain abilities.
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 0f;
    }

    // Called once after starting this activity.
    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Check whether the location is still valid to pull the target to.
        if (MonoBehaviourBase.IsNullOrDestroyed(target))
        {
            // A null target makes the first OnUpdate return true, so every failed start check ends
            // the activity this way.
            target = null;
            return;
        }

        LocationGameEntity location = LocationGameEntity.CurrentLocation;
        // Dragging is refused when the dragger stands on a blocked position.
        if (location.IsPositionBlocked(activityTarget.transform.position))
        {
            target = null;
            return;
        }

        // Find a point that is not on the dragger's partition.
        PartitionGameEntity partition = activityTarget.OccupiedPartition;
        if (partition == null)
        {
            target = null;
            return;
        }

        // Each drag gets a slightly different peak pull, between 1.1 and 1.2 times the drag speed.
        initialPullStrength = Random.Range(1.1f, 1.2f);

        // Partitions exactly two steps away, with the dragger's own partition excluded, in random
        // order so repeated drags pick different destinations.
        var connectedPartitions = partition.ConnectedPartitions.SelectMany(x => x.ConnectedPartitions.Where(y => y != partition)).Shuffle();
        if (connectedPartitions.Any())
        {

            foreach (PartitionGameEntity connected in connectedPartitions)
            {
                // Only cells reachable from the dragger count, and the farthest one in the first
                // partition that has any is taken.
                var distantPartitionPoints = location.GetAvailableCellsInPartition(connected).Where(x => location.CanReachPositionFromPosition(activityTarget.ModelPosition, x)).OrderByDescending(x => Point.Distance(activityTarget.ModelPosition, x));
                if (distantPartitionPoints.Any())
                {
                    targetPoint = location.ModelToWorldPosition(distantPartitionPoints.First());
                    // The height is kept at the dragger's so that the later position comparisons
                    // against movePoint can become equal.
                    targetPoint.y = activityTarget.transform.position.y;
                    return;
                }
            }
        }

        // Fallback when no neighbour-of-neighbour cell works: the farthest free cell in the
        // dragger's own partition.
        var distancePoints = location.GetAvailableCellsInPartition(partition).OrderByDescending(x => Point.Distance(x, activityTarget.ModelPosition));
        if (distancePoints.Any())
        {
            targetPoint = location.ModelToWorldPosition(distancePoints.First());
            targetPoint.y = activityTarget.transform.position.y;
        }
        else
        {
            target = null;
        }
    }

    // Called every Update() call until the end of the activity is reached. Return true to end the activity immediately.
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (target == null || !target.IsValidTarget)
        {
            return true;
        }

        // If we are dragging an agent, stop when it cannot be dragged, otherwise mark it as the target of a drag.
        AgentGameEntity dragAgent = target as AgentGameEntity;
        if (dragAgent != null)
        {
            if (CastFieldsActivity.IsEntityFielded(dragAgent))
            {
                return true;
            }

            if (dragAgent.Activities.IsPerformingActivity<PreventDragActivity>())
            {
                return true;
            }
            TargetOfDragActivity dragTargetActivity = dragAgent.Activities.GetPerformingActivity<TargetOfDragActivity>();
            if (dragTargetActivity == null)
            {
                // Only the first dragger creates the marker activity; any later dragger joins the
                // one already there.
                dragAgent.Activities.Add(new TargetOfDragActivity(activityTarget as ICombatAttacker), 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
            }
            else
            {
                dragTargetActivity.AddDragger(activityTarget as ICombatAttacker);
            }
        }

        // Closing on an enemy would fight the drag for control of movement, so it is cancelled on
        // every update.
        list.RemoveAllActivitiesOfType<CloseOnEnemyActivity>();

        // While we are dragging, we should prioritise moving over other targets.
        (activityTarget as ICombatAttacker).CurrentAttackReactionRule = AttackerReactionRules.Ignore;

        PreventMovementActivity existingPreventMoveActivity = list.GetPerformingActivity<PreventMovementActivity>();
        // Another movement lock that this activity did not create takes precedence and ends the
        // drag.
        if (existingPreventMoveActivity != null && existingPreventMoveActivity != preventMoveActivity)
        {
            return true;
        }
        else
        {
            // The lock is renewed on each update with UniqueAndOverwrite, so it lasts only while
            // the drag keeps running.
            preventMoveActivity = new PreventMovementActivity(20f);
            list.Add(preventMoveActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }

        LocationGameEntity location = LocationGameEntity.CurrentLocation;

        // Find the optimal point to move to.
        if (!haveMovePoint)
        {
            using (PooledList<Vector3> path = location.GetPathToWorldPositionFromPosition(activityTarget.transform.position, targetPoint, true))
            {
                // A path needs at least the start point and one step, so fewer than 2 points means
                // the target point cannot be reached.
                if (path == null || path.Count < 2)
                {
                    return true;
                }

                // Only the next waypoint is used; once it is reached, a new path is computed from
                // there.
                movePoint = path[1];
                movePoint.y = activityTarget.transform.position.y;
                haveMovePoint = true;
            }
        }

        // Calculate the move speed of the dragger.
        float moveSpeed = activityTarget.MovementSpeed * 0.75f;
        MoveSpeedDebuffActivity moveSpeedDebuff = list.GetPerformingActivity<MoveSpeedDebuffActivity>();
        if (moveSpeedDebuff != null)
        {
            moveSpeed *= moveSpeedDebuff.SpeedReduction;
        }

        const float targetDragSpeed = 0.45f;
        // dragAgent is only assigned when the target is an AgentGameEntity, so a different kind of
        // target fails here.
        float distance = Vector3.Distance(activityTarget.transform.position, dragAgent.transform.position);


        if (isPulling)
        {
            // The pull rate is clamped between 0.15 and 0.45 before pullStrength scales it, so
            // slowed draggers still pull.
            dragAgent.transform.position = Vector3.MoveTowards(dragAgent.transform.position, activityTarget.transform.position, deltaTime * Mathf.Max(0.15f, Mathf.Min(targetDragSpeed, moveSpeed)) * pullStrength);
            if (rampingPull)
            {
                // At 12 units per second the strength goes from 0 to about 1.15 in roughly 0.1 s,
                // then decays towards 0 over about 0.25 s.
                pullStrength = Mathf.MoveTowards(pullStrength, initialPullStrength, 12f * deltaTime);
                if (pullStrength == initialPullStrength)
                {
                    rampingPull = false;
                }
            }
            else
            {
                pullStrength = Mathf.SmoothDamp(pullStrength, 0f, ref pullVelocity, 0.25f);
            }
        }

        // Once the two are more than 0.25 apart the grip is lost and the drag ends.
        if (distance > 0.25f)
        {
            return true;
        }

        // Trigger the pull target movement, i.e. allow the dragger to move away and allow the drag target to move towards them.
        if (!isPulling && (distance >= 0.15f && distance <= 0.25f) && time >= pullCooldown)
        {
            isPulling = true;
            rampingPull = true;
            pullStrength = 0f;
        }
        // Stop the drag target movement if they have gotten close enough.
        else if (distance < 0.15f)
        {
            isPulling = false;
            // Both agents advance together at the same capped speed, so the gap between them stays
            // fixed while they move.
            activityTarget.transform.position = Vector3.MoveTowards(activityTarget.transform.position, movePoint, deltaTime * Mathf.Min(targetDragSpeed, moveSpeed));
            dragAgent.transform.position = Vector3.MoveTowards(dragAgent.transform.position, movePoint, deltaTime * Mathf.Min(targetDragSpeed, moveSpeed));
        }

        if (isPulling && !rampingPull && pullStrength <= 0.01f)
        {
            // A short 0.025 s pause separates one pull from the next.
            pullCooldown = time + 0.025f;
            isPulling = false;
        }

        // Check whether the dragger has reached the movement point.
        if (activityTarget.transform.position == movePoint)
        {
            // Setup the next movement point.
            haveMovePoint = false;
            // Reaching the final point ends the drag; any intermediate waypoint only clears
            // haveMovePoint so the next one is found.
            if (movePoint == targetPoint)
            {
                return true;
            }
        }

        return false;
    }

    // Called once after the end of the activity has been reached.
    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // All cleanup sits in OnRemove, so it runs once whether the drag ends normally or is
        // replaced.
        OnRemove(list, activityTarget);
    }

    // Called even if the activity is removed/ended prematurely, i.e. when removed from the ActivityList.
    // Necessary to implement because Add() COULD replace this entry and prevent OnEnd() from being called.
    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        (activityTarget as ICombatAttacker).CurrentAttackReactionRule = AttackerReactionRules.ShootFirst;

        if (preventMoveActivity != null && !preventMoveActivity.HasFinished)
        {
            // Only a movement lock that is still running is removed, which clears any
            // PreventMovementActivity on the list.
            list.RemoveAllActivitiesOfType<PreventMovementActivity>();
        }

        AgentGameEntity dragAgent = target as AgentGameEntity;
        if (dragAgent != null)
        {
            TargetOfDragActivity dragTargetActivity = dragAgent.Activities.GetPerformingActivity<TargetOfDragActivity>();
            if (dragTargetActivity != null)
            {
                dragTargetActivity.RemoveDragger(activityTarget as ICombatAttacker);
            }
        }
    }
}
