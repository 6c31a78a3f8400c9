/*
 * Builds a patrol route when the activity starts, then walks it stop by stop in a loop, pausing
 * between legs. It drops its own move as soon as the agent turns to combat. Agents whose
 * capabilities ignore collision get one random free cell in each of up to three shuffled
 * partitions. Other agents get three distinct cells in their own partition plus their starting
 * position. OnUpdate returns false on every path, and wasMoving and patrolCooldown carry the
 * walk/pause state from one update to the next.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PatrolActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// Number of random stops drawn; the non-ghost route then adds the starting position, giving
    /// four stops.
    /// </summary>
    private const int patrolPointLimit = 3;

    private List<Vector3> patrolPositions = new List<Vector3>(8);
    private PartitionGameEntity partitionToPatrol;
    /// <summary>
    /// Starts at -1 so that, with non-negative time, the first idle update can issue a move without
    /// waiting.
    /// </summary>
    private float patrolCooldown = -1f;
    /// <summary>
    /// Index of the next stop; it is reset to 0 once it reaches the count, so the route loops.
    /// </summary>
    private int patrolPositionsIndex;
    private bool wasMoving;
    /// <summary>
    /// Only this instance is removed by StopPatrolling, so moves added by other activities are left
    /// alone.
    /// </summary>
    private MoveActivity patrolMoveActivity;
    private bool isGhost;

    public PatrolActivity() : base()
    {

    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.2f;
        startDelay = 1f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // 1. Get patrol points (3 random points in the partition)
        var location = LocationGameEntity.CurrentLocation;
        var enemyCaps = list.GetPerformingActivity<EnemyCapabilitiesActivity>();
        if (enemyCaps != null && enemyCaps[EnemyCapabilitiesActivity.EnemyCapabilities.IgnoresCollision])
        {
            isGhost = true;
            // Keeps accessible partitions other than the starting one that have more than one
            // available cell; if none qualify, nothing is added, and an empty route means OnUpdate
            // issues no moves.
            var partitions = location.Partitions.Values.Where(x => x != location.StartingPartition && x.IsAccessible && location.GetAvailableCellsInPartition(x).Count() > 1);
            var partitionsToVisit = partitions.Shuffle().Take(patrolPointLimit);
            var locationPoints = new List<Point>();
            partitionsToVisit.ForEach(x => locationPoints.Add(location.GetAvailableCellsInPartition(x).Where(p => p != Point.Empty).Random()));
            patrolPositions.AddRange(locationPoints.Select(x => location.ModelToWorldPosition(x)));
        } else
        {
            if (partitionToPatrol == null)
            {
                partitionToPatrol = location.GetPartitionForWorldPosition(activityTarget.transform.position);
            }

            // The route is built only while empty, so a restart keeps the existing stops.
            if (patrolPositions.Count == 0)
            {
                var patrolPoints = new HashSet<Point>(location.GetAvailableCellsInPartition(partitionToPatrol));
                // The agent's own cell is removed first and each pick is removed in turn, so the
                // stops are distinct and none is where the agent stands; e.g. cells A, B, C, D
                // with the agent on A yield B, C and D in random order.
                patrolPoints.Remove(activityTarget.ModelPosition);
                for (int i = 0; i < patrolPointLimit; i++)
                {
                    var point = patrolPoints.Random();
                    patrolPositions.Add(location.ModelToWorldPosition(point));
                    patrolPoints.Remove(point);
                }
                patrolPositions.Add(activityTarget.transform.position);
            }
        }
        
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // 2. If we see something interesting, stop patrolling (we'll investigate or attack instead).
        if (list.IsPerformingActivity<AttackActivity>() ||
            list.IsPerformingActivity<CloseOnEnemyActivity>())
        {
            StopPatrolling(list);
            return false;
        } else
        {
            var reactToEnemiesActivity = list.GetPerformingActivity<ReactToEnemiesActivity>();
            if (reactToEnemiesActivity != null && reactToEnemiesActivity.CurrentAttackActivity != null)
            {
                StopPatrolling(list);
                return false;
            }
        }

        // 3. Even if we're peacefully patrolling we want to stop if we WERE investigating a door.
        // Otherwise this could cause cyclical actions with infinite "door open" loop.
        var investigatePath = list.GetPerformingActivity<InvestigateDoorActivity>();
        if (investigatePath != null && investigatePath.IsInvestigatingDoor)
        {
            return false;
        }

        // 4. Check if we're moving (which one of our activities here is prompting)
        // Or check if we've paused for a while (and should start moving again).
        if (list.IsPerformingActivity<MoveActivity>())
        {
            // Any MoveActivity counts, including ones not added by this patrol.
            wasMoving = true;
            return false;
        } else
        {
            if (wasMoving)
            {
                wasMoving = false;
                // The first idle update after a move starts the pause: at time 10 the next leg may
                // start between 14.5 and 17.5.
                patrolCooldown = time + Random.Range(4.5f, 7.5f);
                return false;
            } else if (time >= patrolCooldown && patrolPositions.Count > 0)
            {
                if (patrolPositionsIndex >= patrolPositions.Count)
                {
                    patrolPositionsIndex = 0;
                }

                var move = new MoveActivity(patrolPositions[patrolPositionsIndex], false, 0.45f, false);
                patrolMoveActivity = move;
                list.Add(move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
                patrolPositionsIndex += 1; 
            }
        }

        return false;
    }

    private void StopPatrolling(ActivityList<AgentGameEntity> list)
    {
        if (patrolMoveActivity != null)
        {
            list.Remove(patrolMoveActivity);
            patrolMoveActivity = null;
        }
    }
}
