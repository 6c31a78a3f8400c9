/*
 * Keeps a watcher entity patrolling. On each update, unless a WatcherMoveActivity is running or
 * the patrol is suspended, it picks a random patrol node and queues a WatcherMoveActivity to that
 * node in lane 0. Candidate nodes are network nodes inside non-corridor partitions of the current
 * location, minus recent targets and the nodes other watchers are heading to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WatcherPatrolActivity : Activity<WatcherGameEntity>
{
    #region Constants


    /// <summary>
    /// Used as the queue's initial capacity and as the trim threshold.
    /// </summary>
    private const int maxPreviousNodes = 2;

    #endregion


    #region Fields


    /// <summary>
    /// Non-blocking, updated every 0.5 seconds, with the first update 0.1 seconds after it starts.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.5f;
        startDelay = 0.1f;
    }

    private HashSet<NodeGameEntity.Node<Point>> patrolNodes;
    /// <summary>
    /// Recent targets, which are excluded from the next pick.
    /// </summary>
    private Queue<NodeGameEntity.Node<Point>> previousNodes = new Queue<NodeGameEntity.Node<Point>>(maxPreviousNodes);

    private HashSet<NodeGameEntity.Node<Point>> possibleNodes = new HashSet<NodeGameEntity.Node<Point>>();

    private NodeGameEntity.Node<Point> targetNode;

    private float suspendTime = 0.0f;
    private float currentResumeTime;
    private float nextPatrolTime = 0.0f;
    private bool patrolTimeSet = false;

    #endregion


    #region Properties


    public NodeGameEntity.Node<Point> TargetNode
    {
        get { return targetNode; }
    }


    #endregion


    #region Activity CallBacks


    /// <summary>
    /// Rebuilt on every start from the location that is current at that moment.
    /// </summary>
    public override void OnStart(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time,
                                 float deltaTime)
    {
        // Get all nodes that lie within Partitions. Clear old patrol nodes because some nodes may have left the level after the new level loaded

        IEnumerable<NodeGameEntity.Node<Point>> inPartitionNodes =
            NodeGameEntity.GetNodesNew<NetworkNodeGameEntity>().Where(x =>
                LocationGameEntity.CurrentLocation.GetPartitionForModelPoint(x.Key) != null &&
                !LocationGameEntity.CurrentLocation.GetPartitionForModelPoint(x.Key).IsCorridor);

        patrolNodes = new HashSet<NodeGameEntity.Node<Point>>(inPartitionNodes);
    }

    public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time,
                                  float deltaTime)
    {
        // Waits while any enabled move activity exists in any lane of this list.
        if (list.IsPerformingActivity<WatcherMoveActivity>())
        {
            return false;
        }


        if (suspendTime > 0.0f)
        {
            // A pending suspension starts counting at the first update that gets past the move
            // check, so SuspendForSeconds(2) seen at time 5 resumes at 7.
            currentResumeTime = time + suspendTime;
            suspendTime = 0.0f;
            return false;
        }

        if (time < currentResumeTime)
        {
            return false;
        }

        //if the aggressiveness is 0, do a delay before moving
        if (!patrolTimeSet && activityTarget.Aggressiveness == 0)
        {
            // With aggressiveness 0, the watcher idles for a random 1.5 to 3 seconds before each
            // pick; above 0, it picks on every update that gets this far.
            nextPatrolTime = time + UnityEngine.Random.Range(1.5f, 3.0f);
            patrolTimeSet = true;
        }
        else if ((patrolTimeSet && time >= nextPatrolTime) || activityTarget.Aggressiveness > 0)
        {
            patrolTimeSet = false;
            possibleNodes.Clear();
            possibleNodes.UnionWith(patrolNodes);
            possibleNodes.ExceptWith(previousNodes);

            IEnumerable<NodeGameEntity.Node<Point>> usedNodes =
                EntityManager.GetEntitiesOfType<WatcherGameEntity>().Where(x => x != activityTarget)
                             .Select(x => x.Activities.GetPerformingActivity<WatcherPatrolActivity>().TargetNode);
            // Excludes the node that each other watcher's patrol activity is heading to.
            possibleNodes.ExceptWith(usedNodes);

            // Select a node at random


            targetNode = NumericUtilities.Random(possibleNodes);
            // Trims only when there are more than two entries, so the queue holds up to three
            // recent targets: at three, one is dequeued before the new one is added.
            if (previousNodes.Count > maxPreviousNodes)
            {
                previousNodes.Dequeue();
            }
            previousNodes.Enqueue(targetNode);

            WatcherMoveActivity moveActivity = new WatcherMoveActivity(targetNode);
            // UniqueAndOverwrite replaces any existing WatcherMoveActivity in lane 0.
            list.Add(moveActivity, lane: 0, addRule: ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }

        // Always false, so the list never ends this activity; it leaves only through removal.
        return false;
    }

    public void SuspendForSeconds(float seconds)
    {
        suspendTime = seconds;
    }


    #endregion
}
