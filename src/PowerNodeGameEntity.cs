using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Major nodes sample their partition's power on a timer and push the scaled value down their child
/// node graph; other nodes only receive values.
/// </summary>
public class PowerNodeGameEntity : NodeGameEntity
{

    // Reference to current partition power level, set when they query themselves in OnStart()...
    private float powerLevel = 0.1f;
    
    /// <summary>
    /// Shared across all instances and built lazily on first propagation; it holds entities from
    /// the level that built it until cleared.
    /// </summary>
    private static Dictionary<Node<Point>, PowerNodeGameEntity> nodeToEntity = null;
    
    /// <summary>
    /// Level switch from save/loading, the power node data needs to be reset so entities are
    /// recollected for the next level.
    /// </summary>
    public static void ClearAllPowerNodeData()
    {
        // Must run on level change, or the lookup keeps entities from the previous level and child
        // lookups fail or hit stale entities.
        nodeToEntity = null;
    }
    
    // Power is expressed 0 to 1.
    public float PowerLevel {
        get {
            return powerLevel;
        }
    }
    
    // Set a checked output on our power resource level...
    public void SetPowerLevel(float level)
    {
        // Every write is clamped, so PowerLevel always stays within 0 to 1 whatever the caller
        // passes.
        powerLevel = Mathf.Clamp01(level);
    }

    protected override void OnStart()
    {
        // Query what sort of entity we are, and start checking our power level based on our partition...
        StartSelfEnablingCoroutine(CheckPowerLevels());
    }

    // Queries on interval what the current power capacity of the partition we occupy is.
    private System.Collections.IEnumerator CheckPowerLevels()
    {
        // Only major nodes run the loop; for any other node type the coroutine ends at once.
        if (LinkedNode.NodeType == Node<Point>.NodeTypes.Major)
        {
            // Small wait interval 0.1, so 10 times a second.
            WaitForSeconds wfs = new WaitForSeconds(0.1f);
            // The partition and maximum output are read once, so later changes to either are not
            // picked up by this loop.
            PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(LinkedNode.Key);

            // We apply recursively to all child nodes
            HashSet<NodeGameEntity.Node<Point>> processedNodes = new HashSet<NodeGameEntity.Node<Point>>();

            // Raw partition power is divided by this; for example 30 out of a maximum of 120 gives
            // 0.25.
            float max = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().MaxPossibleCoreOutput;
            while (true)
            {
                float power = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>().GetPowerInPartition(partition.GetGameModel<PartitionGameModel>());
                // Clamped because power above the maximum would otherwise exceed 1; a zero maximum
                // makes the division infinite or NaN.
                float scaledPower = Mathf.Clamp01(power / max);
                SetPowerLevel(scaledPower);
                
                // Recursively pass the capacity to all child nodes
                processedNodes.Clear();
                // The processed set is cleared each tick so every child gets the fresh value
                // again.
                DoRecursivePowerUpdate(LinkedNode, processedNodes, scaledPower);
                
                yield return wfs;
            }
        }
    }

    // Return true if damage to partition means we have no power...
    public bool IsDamaged
    {
        get
        {
            if (!LocationGameEntity.IsLocationLoaded) { return false; }
            // Checked before LinkedNode is touched, since the entity may already be destroyed
            // while a mission is wrapping up.
            if (MonoBehaviourBase.IsNullOrDestroyed(this)) { return false; }    // Error check - crash condition on "wrapping up" missions when each node gets destroyed one by one...
            PartitionGameEntity part = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(LinkedNode.Key);
            if (part == null) { return false; }
            return LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(part);
        }
    }

    // Set the power on all the child nodes of this node, recursively.
    private void DoRecursivePowerUpdate(Node<Point> node, HashSet<Node<Point>> processed, float power) {

        // Any child node without a PowerNodeGameEntity makes the indexer below throw, and
        // duplicate linked nodes make ToDictionary throw.
        if (nodeToEntity == null) {
            // Build a dictionary of all the power node entities in the loaded level, keyed by their linked node...
            nodeToEntity = EntityManager.GetEntitiesOfType<PowerNodeGameEntity>().ToDictionary(x => x.LinkedNode, x => x);
        }

        // Logical ref on this node processed...
        processed.Add(node);

        // Forwards to...
        foreach (Node<Point> childNode in node.ChildNodes)   // (childNode is NOT a GameEntity, we need this fetch table...
        {

            // Grab the actual game entity from the table...
            PowerNodeGameEntity childGameEntity = nodeToEntity[childNode];

            // Assign the power level to the node entity... !
            childGameEntity.SetPowerLevel(power);

            // Trawl it only if we haven't processed it yet, to stop infinite recursion
            if (!processed.Contains(childNode))
            {
                // A child already visited still gets its power set before the check, so nodes
                // reachable by several paths are written more than once but recursed only once.
                DoRecursivePowerUpdate(childNode, processed, power);
            }
        }
    }
}
