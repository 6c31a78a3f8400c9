/*
 * Moves a stationary agent off a cell when another stationary, non-alien agent occupies it.
 * OnUpdate returns true on every path. If a free accessible neighbour of pointToUse exists, a move
 * to a random one is added. If every neighbour is occupied, the neighbour with the most accessible
 * neighbours becomes the new point and tryNewPoint is set, so OnEnd queues a fresh
 * PreventPileUpActivity for that point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PreventPileUpActivity : Activity<AgentGameEntity>
{
    private Point pointToUse;
    private bool tryNewPoint;

    public PreventPileUpActivity(Point pileUpPoint) : base()
    {
        pointToUse = pileUpPoint;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // While any move is running, the update returns without checking occupancy.
        if (list.IsPerformingActivity<MoveActivity>())
        {
            return true;
        }

        // Other agents count only when they are not aliens and not moving; the agent itself is
        // excluded.
        var nonAlienAgents = EntityManager.GetEntitiesOfType(typeof(AgentGameEntity)).Where(x => x != activityTarget && !(x is AlienAgentGameEntity) && !(x as AgentGameEntity).Activities.IsPerformingActivity<MoveActivity>());
        var agentPoints = new HashSet<Point>(nonAlienAgents.Select(x => (x as AgentGameEntity).ModelPosition).Distinct());
        var location = LocationGameEntity.CurrentLocation;

        // Nothing happens unless another agent's model position equals pointToUse.
        if (agentPoints.Contains(pointToUse))
        {
            var nonOccupiedSpaces = location.GetAccessiblePointsAroundPoint(pointToUse);
            var actualAvailableSpaces = nonOccupiedSpaces.Where(x => !agentPoints.Contains(x));
            if (actualAvailableSpaces.Count() > 0)
            {
                var move = new MoveActivity(location.ModelToWorldPosition(actualAvailableSpaces.Random()), false, 1f, false);
                list.Add(move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

            } else
            {
                // Every neighbour is taken, so neighbours are ranked by how many accessible points
                // surround them, highest first.
                var availableSpacesWithAvailableSurroundings = nonOccupiedSpaces.OrderByDescending(x => location.GetAccessiblePointsAroundPoint(x).Count());
                if (availableSpacesWithAvailableSurroundings.Count() > 0)
                {
                    pointToUse = availableSpacesWithAvailableSurroundings.First();
                    tryNewPoint = true;
                } else
                {
                    Debug.LogWarning("Can't find point to spread to!");
                }
            }
        }
        return true;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Set only when all neighbours were occupied; the replacement activity retries from the
        // chosen neighbour.
        if (tryNewPoint)
        {
            PreventPileUpActivity preventAgain = new PreventPileUpActivity(pointToUse);
            list.Add(preventAgain, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
        }
    }
}
