/*
 * Builds the visible graph for one node type. Each node returned for T gets a hidden entity under
 * that type's anchor, and each parent-child link gets one hidden X connector, rotated and
 * stretched to join the two nodes at the anchor's height. The two dictionaries carry state across
 * the loop, so a node met again or a pair reached from either end still yields only one entity or
 * connector. A later call only logs a warning, because isGenerated is set at the end of a run that
 * found nodes; a run with no nodes leaves it unset.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class NodeGraphUserInterfaceBuilder<T, X>
    where T : NodeGameEntity
    where X : NodeConnectorGameEntity
{
    private bool isGenerated = false;

    /// <summary>
    /// Symmetric adjacency: Connect adds each node to the other's set, so a link stored once can be
    /// found from either end.
    /// </summary>
    private Dictionary<NodeGameEntity.Node<Point>, HashSet<NodeGameEntity.Node<Point>>> connectedNodePairs 
        = new Dictionary<NodeGameEntity.Node<Point>, HashSet<NodeGameEntity.Node<Point>>>();

    /// <summary>
    /// Maps each graph node to the entity spawned for it, so a node listed twice reuses its entity
    /// instead of spawning another.
    /// </summary>
    private Dictionary<NodeGameEntity.Node<Point>, T> processedNodes = new Dictionary<NodeGameEntity.Node<Point>, T>();

    public NodeGraphUserInterfaceBuilder()
    {

    }

    public void GenerateVisualNodeGraph(Vector3 nodeAnchorOffset = default(Vector3), int renderQueueModifier = 0){
        if(isGenerated){
            Debug.LogWarning("Generation has already been run!");
            return;
        }

        NodeGameEntity.Node<Point>[] allNodes = NodeGameEntity.GetNodesNew<T>();

        if(allNodes == null || allNodes.Length == 0){
            return;
        }

        GameObject anchor = NodeGameEntity.GetNodeAnchor<T>();
        // The offset is added to the anchor's own position, so anything already parented to it
        // moves too. It also sets the height that every node and connector below is flattened to.
        anchor.transform.position += nodeAnchorOffset;
        
            // With a modifier of 0 the flag starts true and no material is touched. Otherwise only
            // the first connector created changes the render queue of its shared material, for
            // example modifier 5 gives 3005, which affects every renderer sharing that material.
            bool renderQueueSet = renderQueueModifier == 0;

        foreach (var node in allNodes)
        {
            T entity;

            Vector3 position = node.Position;
            // Flattening both ends to the anchor's y keeps the graph in one horizontal plane, so
            // the distance below is purely horizontal.
            position.y = anchor.transform.position.y;

            if (!processedNodes.TryGetValue(node, out entity))
            {
                entity = EntityManager.GetNewGameEntityForWorld<T>(anchor.transform, position);
                
                entity.SetLinkedNode(node);

                node.Entity = entity;
                node.Entity.GetUserInterfaceObject().Renderer.enabled = false;

                processedNodes.Add(node, entity);
            }

            for (int i = 0; i < node.ChildNodes.Length; i++)
            {
                var childNode = node.ChildNodes[i];

                if (!AlreadyConnected(node, childNode))
                {
                    Vector3 realChildPosition = childNode.Position;
                    realChildPosition.y = anchor.transform.position.y;

                    float distanceBetweenNodes = Vector3.Distance(position, realChildPosition);

                    X connectorObjectEntity = EntityManager.GetNewGameEntityForWorld<X>(anchor.transform, position);
                    // LookAt points the connector's forward z axis at the child. The -90 degree
                    // yaw then turns its local x axis, which is the axis Length is measured along,
                    // toward the child.
                    connectorObjectEntity.transform.LookAt(realChildPosition);
                    connectorObjectEntity.transform.Rotate(0, -90, 0);

                    NodeConnectorUserInterfaceObject nodeConnectionEntity = connectorObjectEntity.GetUserInterfaceObject<NodeConnectorUserInterfaceObject>();

                    nodeConnectionEntity.Length = distanceBetweenNodes + 0.025f; //Because of origin location is wrong.

                    // Connectors after the first one from the same node have their start anchor
                    // shifted 0.025 along the connector.
                    if(i > 0){
                        nodeConnectionEntity.AdjustStart(0.025f);
                    }

                    if(!renderQueueSet){
                        renderQueueSet = true;
                        Material m = nodeConnectionEntity.Renderer.sharedMaterial;
                        m.renderQueue = 3000 + renderQueueModifier;
                    }

                    nodeConnectionEntity.Renderer.enabled = false;

                    Connect(node, childNode);

                    // The connector is registered with the partitions at both ends; when both
                    // nodes lie in one partition, the same partition is passed twice.
                    var n1Partition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(node.Key);
                    var n2Partition = LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(childNode.Key);

                    connectorObjectEntity.AssignConnectorToPartition(n1Partition);
                    connectorObjectEntity.AssignConnectorToPartition(n2Partition);



                }
            }
        }

        isGenerated = true;
    }

    /// <summary>
    /// Looks up a set under n1, falling back to n2's set only when n1 has none, and returns true if
    /// that set holds either node. Connect fills both sets, so a pair linked as (a, b) is also
    /// found when checked later as (b, a).
    /// </summary>
    private bool AlreadyConnected(NodeGameEntity.Node<Point> n1, NodeGameEntity.Node<Point> n2)
    {
        HashSet<NodeGameEntity.Node<Point>> nodes;

        if (!connectedNodePairs.TryGetValue(n1, out nodes))
        {
            connectedNodePairs.TryGetValue(n2, out nodes);
        }

        if (nodes == null){
            return false;
        }
            
        if(nodes.Contains(n2) || nodes.Contains(n1)){
            return true;
        }

        return false;
    }

    /// <summary>
    /// Creates a missing set for either node on demand and records the link in both directions;
    /// HashSet ignores a repeated add.
    /// </summary>
    private void Connect(NodeGameEntity.Node<Point> n1, NodeGameEntity.Node<Point> n2)
    {
        HashSet<NodeGameEntity.Node<Point>> nodes;

        if (!connectedNodePairs.TryGetValue(n1, out nodes))
        {
            nodes = new HashSet<NodeGameEntity.Node<Point>>();
            connectedNodePairs.Add(n1, nodes);
        }

        HashSet<NodeGameEntity.Node<Point>> otherNodes;

        if (!connectedNodePairs.TryGetValue(n2, out otherNodes))
        {
            otherNodes = new HashSet<NodeGameEntity.Node<Point>>();
            connectedNodePairs.Add(n2, otherNodes);
        }

        nodes.Add(n2);
        otherNodes.Add(n1);
    }
}
