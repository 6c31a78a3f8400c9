/*
 * Sends the agent, once, to a random corner of its current partition that no enemy stands on, then
 * ends. Each failed condition (already moving or attacking, no partition, no corners, all corners
 * occupied) also ends it without moving.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HideInCornerActivity : Activity<AgentGameEntity>
{
    public HideInCornerActivity()
    {
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 1f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (list.IsPerformingActivity<MoveActivity>())
        {
            return true;
        }

        if(list.IsPerformingActivity<AttackActivity>())
        {
            return true;
        }

        PartitionGameEntity partition = activityTarget.OccupiedPartition;
        if (partition == null)
        {
            return true;
        }

        IEnumerable<Point> cornerPoints = LocationGameEntity.CurrentLocation.GetCornersInPartition(partition.PartitionIdentifier);
        if (cornerPoints.Count() == 0)
        {
            return true;
        }

        // Enemy positions are compared as grid points, so a corner counts as taken only when an
        // enemy's cell equals it exactly.
        IEnumerable<Point> enemyPoints = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>().Select(x => x.ModelPosition);

        IEnumerable<Point> unlockedCornerPoints = cornerPoints.Where(x => !enemyPoints.Contains(x));
        if (unlockedCornerPoints.Count() == 0)
        {
            return true;
        }

        // The pick among free corners is left to NumericUtilities.Random; the move replaces a
        // matching lane-0 move under UniqueAndOverwrite.
        MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(NumericUtilities.Random(unlockedCornerPoints)), false, 1f, false);
        list.Add(moveActivity, lane: 0, addRule: ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        return true;
    }
}
