/*
 * Walks an agent toward a destination, one waypoint at a time. OnStart picks a route: a direct
 * line in shift mode or when the enemy ignores collision, otherwise a path from the location. If
 * no path exists, it routes to the accessible cell next to the destination. OnUpdate pauses or
 * ends the move when other activities intervene and can stop for a door an enemy is opening. It
 * also cuts the route short at a blocked cell and pops waypoints until the last is reached. The
 * pooled waypoint list is released in OnRemove, which OnEnd also calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Combat;
using UnityEngine;

public class MoveActivity : Activity<AgentGameEntity>
{
    public MoveActivity(Vector3 destinationPoint, bool useRawPositionAsFinalPosition = false, float moveSpeedModifier = 1f, bool shift = false)
    {
        this.destination = destinationPoint;
        this.useRawPositionAsFinal = useRawPositionAsFinalPosition;
        this.speedModifier = moveSpeedModifier;
        this.isShift = shift;
    }

    private static HashSet<Point> pointsToSearch = new HashSet<Point>();

    public void SetStartDelay(float delay)
    {
        this.manualStartDelay = delay;
    }

    public void SetOriginalDestination(Vector3 position)
    {
        this.originalDestination = position;
        this.hasOriginalDestination = true;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = this.manualStartDelay;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Every move starts with the agent snapped to the location's floor height.
        Vector3 anchorPosition = LocationGameEntity.CurrentLocation.EntityAnchor.transform.position;
        Vector3 groundedPosition = activityTarget.transform.position;
        groundedPosition.y = anchorPosition.y;
        activityTarget.transform.position = groundedPosition;
        // Shift moves go straight to the destination with an empty waypoint list and skip
        // pathfinding and the ignoreCollision check.
        if (this.isShift)
        {
            this.movingPoints = new PooledList<Vector3>();
            this.movingPoint = new Vector3(this.destination.x, activityTarget.transform.position.y, this.destination.z);
            this.moving = true;
            return;
        }
        Vector3 startPosition = activityTarget.transform.position;
        EnemyCapabilitiesActivity capabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>();
        this.ignoreCollision = (capabilities != null && capabilities[EnemyCapabilitiesActivity.EnemyCapabilities.IgnoresCollision]);
        LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
        if (this.ignoreCollision)
        {
            this.movingPoints = new PooledList<Vector3>
            {
                this.destination
            };
            this.movingPoint = this.movingPoints[0];
            this.movingPoint.y = activityTarget.transform.position.y;
            this.movingPoints.RemoveAt(0);
            this.moving = true;
        }
        else
        {
            PooledList<Vector3> path = currentLocation.GetPathToWorldPositionFromPosition(startPosition, this.destination, false, false, false);
            // Appends the exact destination after the cell path, so the agent ends on the raw
            // point instead of a cell centre.
            if (this.useRawPositionAsFinal)
            {
                if (path == null)
                {
                    path = new PooledList<Vector3>();
                }
                path.Add(new Vector3(this.destination.x, activityTarget.transform.position.y, this.destination.z));
            }
            // With no path, head for the accessible cell next to the destination and keep the
            // requested point as originalDestination. If none is found, closestPoint stays Empty and
            // moving stays false.
            if (path == null || path.Count == 0)
            {
                Point closestPoint = Point.Empty;
                if (path != null)
                {
                    path.Dispose();
                    path = null;
                }
                if (currentLocation.GetClosestAccessiblePointNextToPointFromPoint(currentLocation.WorldToModelPosition(startPosition), currentLocation.WorldToModelPosition(this.destination), out closestPoint))
                {
                    path = currentLocation.GetPathToWorldPositionFromPosition(startPosition, currentLocation.ModelToWorldPosition(closestPoint), false, false, false);
                }
                this.originalDestination = this.destination;
                this.hasOriginalDestination = true;
                this.destination = currentLocation.ModelToWorldPosition(closestPoint);
            }
            // The first waypoint becomes movingPoint at the agent's height and is removed from the
            // list, which then holds only later waypoints.
            if (path != null && path.Count > 0)
            {
                this.movingPoints = path;
                this.movingPoint = this.movingPoints[0];
                this.movingPoint.y = activityTarget.transform.position.y;
                this.movingPoints.RemoveAt(0);
                this.moving = true;
            }
            this.endPositionCheckTimer = time + 0.1f;
        }
    }

    private bool GetFreePointAroundPoint(Point point, HashSet<Point> exclude, out Point freePoint)
    {
        IOrderedEnumerable<Vector2> freePoints = from x in LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(point, false, true) 
        where !exclude.Contains(x)
        select x into x
        select x.ToVector() into x
        orderby Vector2.Distance(x, point.ToVector())
        select x;
        if (freePoints.Any<Vector2>())
        {
            freePoint = freePoints.First<Vector2>().ToPoint();
            return true;
        }
        freePoint = Point.Empty;
        return false;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Starts false if OnStart found no route, so such a move ends on its first update.
        if (!this.moving)
        {
            return true;
        }
        // Being dragged or leaping ends the move, while PreventMovementActivity only pauses it by
        // returning false.
        if (list.IsPerformingActivity<TargetOfDragActivity>() || list.IsPerformingActivity<DragTargetActivity>())
        {
            return true;
        }
        if (list.IsPerformingActivity<PreventMovementActivity>())
        {
            return false;
        }
        if (list.IsPerformingActivity<LeapAtEnemyActivity>())
        {
            return true;
        }
        // While an enemy waits for a door it opened, the agent stays put until the door reports
        // Open.
        if (this.waitingForDoor != null)
        {
            if (this.waitingForDoor.DoorState == DoorGameEntity.DoorStates.Open)
            {
                this.waitingForDoor = null;
            }
            else
            {
                return false;
            }
        }
        this.movingPoint.y = activityTarget.transform.position.y;
        float movementSpeed = activityTarget.MovementSpeed;
        MoveSpeedDebuffActivity speedDebuff = list.GetPerformingActivity<MoveSpeedDebuffActivity>();
        if (speedDebuff != null)
        {
            movementSpeed *= speedDebuff.SpeedReduction;
        }
        LocationGameEntity currentLocation = LocationGameEntity.CurrentLocation;
        Point currentPoint = currentLocation.WorldToModelPosition(activityTarget.transform.position);
        // Step length is capped at MaximumSpeed. Movement speed 0.4 with a 0.5 debuff gives 0.2
        // per second, while speed 0.8 with modifier 1 is capped at 0.5.
        Vector3 newPosition = Vector3.MoveTowards(activityTarget.transform.position, this.movingPoint, deltaTime * Mathf.Min(MaximumSpeed, movementSpeed * this.speedModifier));
        newPosition.y = activityTarget.transform.position.y;
        Point newPoint = currentLocation.WorldToModelPosition(newPosition);
        if (!this.ignoreCollision)
        {
            Vector3 direction = (newPosition - activityTarget.transform.position).normalized;
            // aheadPoint is the cell one grid step ahead along the direction of this step.
            Point aheadPoint = currentLocation.WorldToModelPosition(activityTarget.transform.position + direction * LocationGameEntity.GetWorldGridIncrement());
            EnemyAgentGameEntity enemyAgentGameEntity = activityTarget as EnemyAgentGameEntity;
            if (enemyAgentGameEntity != null)
            {
                // Enemies able to open doors also look 1.25 steps ahead, so a door can be
                // triggered before the agent reaches its cell.
                Point farAheadPoint = currentLocation.WorldToModelPosition(activityTarget.transform.position + direction * LocationGameEntity.GetWorldGridIncrement() * 1.25f);
                EnemyCapabilitiesActivity capabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>();
                bool canOpenDoors = capabilities != null && capabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CanOpenDoors];
                if (canOpenDoors)
                {
                    DoorGameEntity door = currentLocation.GetGameEntityAtPosition<DoorGameEntity>(aheadPoint, null);
                    if (door == null)
                    {
                        door = currentLocation.GetGameEntityAtPosition<DoorGameEntity>(farAheadPoint, null);
                    }
                    if (door != null)
                    {
                        DoorUserInterfaceObject userInterfaceObject = door.GetUserInterfaceObject<DoorUserInterfaceObject>();
                        // A door is only triggered when it is closed, not being hacked and not
                        // mid-animation, so an opening door is not switched back.
                        if (door != null && door.DoorState == DoorGameEntity.DoorStates.Closed && !door.IsBeingManuallyHacked && !userInterfaceObject.IsAnimating)
                        {
                            this.waitingForDoor = door;
                            userInterfaceObject.SwitchDoorState(false);
                            return false;
                        }
                    }
                }
            }
            // Blocking is checked only when this step crosses into a new cell.
            if (newPoint != currentPoint)
            {
                bool blocked = currentLocation.IsPointBlocked(aheadPoint);
                if (blocked)
                {
                    // On a blocked cell ahead, the target becomes the centre of the current cell
                    // and the remaining waypoints are cleared, so the move ends there.
                    this.movingPoint = currentLocation.ModelToWorldPosition(currentPoint);
                    this.movingPoint.y = activityTarget.transform.position.y;
                    this.destination = this.movingPoint;
                    this.movingPoints.Clear();
                }
            }
        }
        activityTarget.transform.position = newPosition;
        // Exact equality works because MoveTowards returns the target itself once within reach.
        if (activityTarget.transform.position == this.movingPoint)
        {
            if (this.movingPoints.Count > 0)
            {
                this.movingPoint = this.movingPoints[0];
                this.movingPoint.y = activityTarget.transform.position.y;
                this.movingPoints.RemoveAt(0);
            }
            else
            {
                DeadnautAgentGameEntity deadnautAgentGameEntity = activityTarget as DeadnautAgentGameEntity;
                if (deadnautAgentGameEntity != null)
                {
                    // Deadnauts get a DESTINATION_REACHED reaction only when the final waypoint is
                    // reached, not when the move is cut short by another activity.
                    deadnautAgentGameEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.DESTINATION_REACHED, deadnautAgentGameEntity.OccupiedPartition);
                }
                activityTarget.transform.position = this.movingPoint;
                this.moving = false;
                return true;
            }
        }
        return false;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        this.OnRemove(list, activityTarget);
        if (activityTarget is DeadnautAgentGameEntity)
        {
            // A finished Deadnaut move is followed by PreventPileUpActivity at the agent's cell.
            list.Add(new PreventPileUpActivity(activityTarget.ModelPosition), 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
        }
    }

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        if (this.movingPoints != null)
        {
            this.movingPoints.Dispose();
        }
    }

    public const float MaximumSpeed = 0.5f;

    public float speedModifier = 1f;

    private Vector3 destination;

    private bool hasOriginalDestination;

    private Vector3 originalDestination;

    private Vector3 movingPoint;

    private PooledList<Vector3> movingPoints;

    private bool moving;

    private bool useRawPositionAsFinal;

    private bool isShift;

    private float manualStartDelay;

    private bool ignoreCollision;

    private float endPositionCheckTimer = -1f;

    private DoorGameEntity waitingForDoor;
}
