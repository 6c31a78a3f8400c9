/*
 * Moves a watcher along a computed path of network nodes to a target node. OnStart asks
 * GetPathBetweenNodes for the route from the watcher's current node. OnUpdate then steps the
 * transform toward each node at the watcher's speed while keeping the watcher's own height. On
 * reaching a node it records that node and weakens any firewall there. If WeakenFirewall returns
 * false, it queues a move back to the previous node. At major nodes it feeds a burst dampen
 * activity, and it starts reset pulses for hacked entities in that node's partition. OnUpdate
 * returns false while still moving and true when it has finished or queued a retreat.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The WatcherMoveActivity contains the logic to for the watcher to move elsewhere.
/// </summary>
public class WatcherMoveActivity : Activity<WatcherGameEntity>
{
    /// <summary>
    /// originNode is the watcher's node when OnStart ran. previousNode is the last node reached,
    /// and it is the target if a firewall forces a retreat.
    /// </summary>
    private NodeGameEntity.Node<Point> originNode;
    private NodeGameEntity.Node<Point> previousNode;
    private NodeGameEntity.Node<Point> targetNode;
    private NodeGameEntity.Node<Point> movingToNode;
    /// <summary>
    /// movePosition is movingToNode's position with y replaced by the watcher's height, so movement
    /// stays on the watcher's plane.
    /// </summary>
    private Vector3 movePosition;

    /// <summary>
    /// Holds the nodes still to visit after movingToNode; each one is removed as it becomes the
    /// move target.
    /// </summary>
    private List<NodeGameEntity.Node<Point>> path = new List<NodeGameEntity.Node<Point>>(16);

    public WatcherMoveActivity(NodeGameEntity.Node<Point> destinationNode)
    {
        this.targetNode = destinationNode;
    }

    public WatcherMoveActivity(PartitionGameEntity destinationPartition)
    {
        // Resolves the partition to its network node, which becomes the destination.
        this.targetNode = NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(destinationPartition);
    }

    public NodeGameEntity.Node<Point> CurrentMovingToNode
    {
        get { return this.movingToNode; }
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        // Blocking, with no delay and no start delay.
        blocking = true;
        delay = 0.0f;
        startDelay = 0.0f;
    }

    public override void OnStart(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
    {
        this.originNode = activityTarget.CurrentNode;
        NodeGameEntity.Node<Point> currentNode = this.originNode;

        this.path.Clear();
        this.path.AddRange(NodeGameEntity.GetPathBetweenNodes<NetworkNodeGameEntity>(currentNode, this.targetNode, null));

        if (this.path.Count > 0)
        {
            this.previousNode = this.originNode;
            this.movingToNode = this.path[0];
            this.movePosition = this.movingToNode.Position;
            this.movePosition.y = activityTarget.transform.position.y;
            // The first node is now the move target, so it leaves the pending list.
            this.path.RemoveAt(0);
        }
        else
        {
            // A null path tells OnUpdate to finish at once.
            this.path = null;
        }
    }

    public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
    {
        if (this.path == null)
        {
            return true;
        }

        float movingSpeed = activityTarget.Speed;
        // MoveTowards never overshoots. With speed 2 and deltaTime 0.5, the watcher moves at most
        // 1 unit and stops exactly on movePosition.
        activityTarget.transform.position = Vector3.MoveTowards(activityTarget.transform.position, this.movePosition, movingSpeed * deltaTime);

        // Arrival is only detected once the watcher sits on movePosition, which the clamped
        // MoveTowards makes reachable.
        if (activityTarget.transform.position == this.movePosition)
        {
            activityTarget.SetCurrentNode(this.movingToNode);

            NetworkNodeGameEntity movingToNetworkNode = NetworkNodeGameEntity.GetNetworkNodeForNode(this.movingToNode);

            if (movingToNetworkNode.IsFirewalled == true)
            {
                // Lerp clamps WatcherPower to 0..1. A power of 0 gives 5, 1 gives 30, and 0.5
                // gives 17.5.
                float powerAmount = Mathf.Lerp(5f, 30f, activityTarget.WatcherPower);
                activityTarget.AggravateWatcher(0.01f);

                if (movingToNetworkNode.WeakenFirewall(powerAmount) == false)
                {
                    // Pause the patrol and escape to the previous node.
                    WatcherPatrolActivity patrol = list.GetPerformingActivity<WatcherPatrolActivity>();
                    if (patrol != null)
                    {
                        patrol.SuspendForSeconds(1.0f);
                    }

                    // The retreat targets previousNode, even though the current node was already
                    // set to the firewalled node. UniqueAndOverwrite is passed when it is added,
                    // and this activity returns true.
                    WatcherMoveActivity moveAway = new WatcherMoveActivity(this.previousNode);
                    list.Add(moveAway, 0, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);
                    return true;
                }
            }

            if (this.movingToNode.NodeType == NodeGameEntity.Node<Point>.NodeTypes.Major)
            {
                WatcherBurstDampenSignalActivity burstDampenActivity = list.GetPerformingActivity<WatcherBurstDampenSignalActivity>();
                if (burstDampenActivity != null)
                {
                    // Count the number of deadnaughts in this location
                    PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(this.movingToNode.Position);

                    // Corridor partitions and positions with no partition add no dampen burst;
                    // otherwise the burst strength is the Deadnaut agent count.
                    if (partition != null && partition.IsCorridor == false)
                    {
                        HashSet<GameEntity> entities = partition.GetEntitiesInPartition(typeof(DeadnautAgentGameEntity));

                        // Video is the fallback when the primary signal matches none of the three
                        // factors.
                        GlitchManager.SignalTypes signalType = GlitchManager.SignalTypes.Video;
                        if (partition.PrimarySignal == PlacesTemplateManager.SignalFactors.AUDIO)
                        {
                            signalType = GlitchManager.SignalTypes.Audio;
                        }
                        else if (partition.PrimarySignal == PlacesTemplateManager.SignalFactors.DATA)
                        {
                            signalType = GlitchManager.SignalTypes.Data;
                        }
                        else if (partition.PrimarySignal == PlacesTemplateManager.SignalFactors.VIDEO)
                        {
                            signalType = GlitchManager.SignalTypes.Video;
                        }

                        burstDampenActivity.AddDampenBurst(signalType, entities.Count);
                    }
                }
            }

            // This lookup uses the node's model key, while the dampen check above used its world
            // position.
            PartitionGameEntity currentPartition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(this.movingToNode.Key);

            // Trigger hacked objects
            IEnumerable<GameEntity> entitiesToCheck = EntityManager.GetEntitiesOfType(typeof(GameEntity));

            // Every GameEntity is scanned on each node arrival; destroyed and non-hackable ones
            // are skipped.
            foreach (GameEntity entity in entitiesToCheck)
            {
                if (entity.IsNullOrDestroyed() == true)
                {
                    continue;
                }

                IGameEntityHackable hackable = entity as IGameEntityHackable;

                if (hackable == null)
                {
                    continue;
                }

                PartitionGameEntity entityPartition = null;
                
                if (hackable != null)
                {
                    entityPartition = hackable.OccupiedPartition;
                }

                // Only hacked entities whose occupied partition is the arrival partition get a
                // reset pulse.
                if (entityPartition != null && entityPartition == currentPartition && hackable.IsHacked == true)
                {
                    NetworkNodeUserInterfaceObject.StartResetPulse(hackable);
                }
            }

            // With no nodes left, the destination has been reached.
            if (this.path.Count == 0)
            {
                return true;
            }

            // Advances to the next node, keeping the node just reached as the retreat point.
            this.previousNode = this.movingToNode;
            this.movingToNode = this.path[0];
            this.movePosition = this.movingToNode.Position;
            this.movePosition.y = activityTarget.transform.position.y;
            this.path.RemoveAt(0);
        }

        // Still travelling toward movePosition.
        return false;
    }
}
