/*
 * Builds and caches, per entity type, a navigation graph over a location's partitions and answers
 * lookups and shortest-path queries on it. GenerateNodeGraphNew asks GenerateLimitedNodeSet for a
 * partition-level graph along the routes in graphData. It turns that into a grid-point adjacency
 * map, splits corridor edges, prunes dead ends with PruneNode, and stores Node<Point> objects in
 * static dictionaries keyed by the type argument. GetNodesNew, GetNodeByPartition and
 * GetPathBetweenNodes read those dictionaries, and the path solver is built lazily from the first
 * node snapshot. ClearAllNodeData must run before a type's graph is generated again, because the
 * stores use Add.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class NodeGameEntity : GameEntity
{
    /// <summary>
    /// Node this entity is tied to; set only through SetLinkedNode and null until then, which
    /// NodeType reports as None.
    /// </summary>
    private Node<Point> linkedNode;

    protected NodeGameEntity()
    {

    }

    /// <summary>
    /// One container GameObject per type, created lazily by GetNodeAnchor and toggled to show or
    /// hide that type's graph.
    /// </summary>
    private static Dictionary<Type, GameObject> nodeGraphAnchors = new Dictionary<Type, GameObject>(ReflectionUtilities.TypeComparer.Comparer);
    /// <summary>
    /// Generated graph per type, keyed by the model grid point each node was built from; filled by
    /// GenerateNodeGraphNew.
    /// </summary>
    private static Dictionary<Type, Dictionary<Point, Node<Point>>> nodesCollection = new Dictionary<Type, Dictionary<Point, Node<Point>>>(ReflectionUtilities.TypeComparer.Comparer);
    /// <summary>
    /// For each type, the first node built for each partition that is neither one cell wide nor one
    /// cell tall, so such a partition can be mapped to its node.
    /// </summary>
    private static Dictionary<Type, Dictionary<PartitionGameEntity, Node<Point>>> nodesByPartition = new Dictionary<Type, Dictionary<PartitionGameEntity, Node<Point>>>(ReflectionUtilities.TypeComparer.Comparer);
    /// <summary>
    /// One solver per type, built from the node set present at the first path query and reused
    /// until ClearAllNodeData.
    /// </summary>
    private static Dictionary<Type, DijkstraSolver<Node<Point>>> cachedSolvers = new Dictionary<Type, DijkstraSolver<Node<Point>>>(ReflectionUtilities.TypeComparer.Comparer);

    /// <summary>
    /// Returns the anchor for T, creating it on first request under the current location's node
    /// anchor. The name drops "GameEntity", so a type named FooGameEntity gives an anchor named
    /// Foo. A new anchor starts inactive, so the graph stays hidden until SetNodeGraphVisibility
    /// turns it on. LocationGameEntity.CurrentLocation must be set when the anchor does not exist
    /// yet.
    /// </summary>
    public static GameObject GetNodeAnchor<T>()
    {
        var type = typeof(T);

        GameObject nodeAnchor = null;
        if (!nodeGraphAnchors.TryGetValue(type, out nodeAnchor))
        {
            nodeAnchor = new GameObject();
            nodeAnchor.name = type.Name.Replace("GameEntity", string.Empty);
            nodeAnchor.transform.parent = LocationGameEntity.CurrentLocation.NodeAnchor.transform;
            nodeAnchor.transform.localPosition = Vector3.zero;

            nodeGraphAnchors.Add(type, nodeAnchor);
            nodeAnchor.SetActive(false);
        }

        return nodeAnchor;
    }

    public Node<Point>.NodeTypes NodeType
    {
        get
        {
            if (LinkedNode == null)
            {
                return Node<Point>.NodeTypes.None;
            }

            return LinkedNode.NodeType;
        }
    }

    /// <summary>
    /// False both when no anchor was made for T and when the stored anchor has been destroyed,
    /// since Unity's overloaded equality reports a destroyed object as null. activeInHierarchy is
    /// also false when a parent is inactive.
    /// </summary>
    public static bool GetNodeGraphVisibility<T>() where T : NodeGameEntity
    {
        GameObject visibilityContainer;
        if (!nodeGraphAnchors.TryGetValue(typeof(T), out visibilityContainer))
        {
            return false;
        }

        if (visibilityContainer == null)
        {
            return false;
        }

        return visibilityContainer.activeInHierarchy;
    }

    public static void SetNodeGraphVisibility<T>(bool visible) where T : NodeGameEntity
    {
        SetNodeGraphVisibility(typeof(T), visible);
    }

    /// <summary>
    /// Does nothing for a type without an anchor and does not create one, so GetNodeAnchor must
    /// have run for the toggle to take effect.
    /// </summary>
    public static void SetNodeGraphVisibility(Type nodeType, bool visible)
    {
        if (nodeGraphAnchors.ContainsKey(nodeType))
        {
            nodeGraphAnchors[nodeType].SetActive(visible);
        }
    }

    /// <summary>
    /// Forgets every cached graph, partition map, anchor and solver. The anchor GameObjects are
    /// only dropped from the dictionary, not destroyed. Needed before regenerating a type's graph,
    /// since GenerateNodeGraphNew adds to the stores and throws on an existing key.
    /// </summary>
    public static void ClearAllNodeData()
    {
        nodesCollection.Clear();
        nodesByPartition.Clear();
        nodeGraphAnchors.Clear();
        cachedSolvers.Clear();
    }

    public static Node<Point>[] GetNodesNew<T>() where T : NodeGameEntity
    {
        return GetNodesNew(typeof(T));
    }

    /// <summary>
    /// Throws when no graph was generated for the type. Each call returns a new array copy of the
    /// nodes.
    /// </summary>
    public static Node<Point>[] GetNodesNew(Type nodeType)
    {
        Dictionary<Point, Node<Point>> nodes;
        if (!nodesCollection.TryGetValue(nodeType, out nodes))
        {
            throw new Exception("Nodes of type" + nodeType.Name + " not found!");
        }

        return nodes.Values.ToArray();
    }

    /// <summary>
    /// Returns null when the type has no graph or the partition got no node, for example a
    /// partition of width or height 1, which never enters pointToPartitionMap.
    /// </summary>
    public static Node<Point> GetNodeByPartition<T>(PartitionGameEntity partition) where T : NodeGameEntity
    {
        var type = typeof(T);

        Dictionary<PartitionGameEntity, Node<Point>> partitionNodeMap;
        if (!nodesByPartition.TryGetValue(type, out partitionNodeMap))
        {
            return null;
        }

        Node<Point> node;
        if (!partitionNodeMap.TryGetValue(partition, out node))
        {
            return null;
        }

        return node;
    }

    public Node<Point> LinkedNode
    {
        get
        {
            return linkedNode;
        }
    }

    /// <summary>
    /// Only stores the reference; the node's Entity property is left unchanged.
    /// </summary>
    public void SetLinkedNode(Node<Point> node)
    {
        linkedNode = node;
    }

    /// <summary>
    /// Uses the cached solver for T, building it on first use from GetNodesNew, which throws if T
    /// has no graph yet. Neighbours come from ChildNodes, and edge cost is world distance times 100
    /// truncated to an int, so nodes 1.234 units apart cost 123. The solver is not rebuilt when the
    /// graph changes, only after ClearAllNodeData. excludedNodes is passed to the solver unchanged.
    /// </summary>
    public static Node<Point>[] GetPathBetweenNodes<T>(Node<Point> startNode, Node<Point> endNode, Node<Point>[] excludedNodes = null) where T : NodeGameEntity
    {
        var type = typeof(T);

        DijkstraSolver<Node<Point>> solver;
        if (!cachedSolvers.TryGetValue(type, out solver))
        {
            solver = new DijkstraSolver<Node<Point>>(GetNodesNew<T>(), x => x.ChildNodes, (x, y) => (int)(Vector3.Distance(x.Position, y.Position) * 100));
            cachedSolvers.Add(type, solver);
        }

        return solver.GetShortestPath(startNode, endNode, excludedNodes);
    }

    /// <summary>
    /// Builds the point graph for T. The keys of graphData are the only partitions that can become
    /// Major nodes, and each key's set lists the partitions it is routed to. dropEndCorridors goes
    /// to the route search, and drawDebugLines draws intermediate and final results for 100
    /// seconds.
    /// </summary>
    public static void GenerateNodeGraphNew<T>(LocationGameEntity location, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graphData, bool dropEndCorridors = false,
        bool drawDebugLines = false) where T : NodeGameEntity
    {
        // Partition-level graph; below, only its thin partitions and their direct neighbours are
        // used.
        var nodesMap = GenerateLimitedNodeSet(location, graphData, dropEndCorridors, drawDebugLines);

        // A partition one cell wide or tall is represented by a pair of points instead of by its
        // centre.
        System.Func<PartitionGameModel, bool> hasWidthOrHeight = x => x.w == 1 || x.h == 1;
        // Makes two points one cell either side of the centre: along Y when the first connection
        // has the same centre X, otherwise along X. With centre (5,5) and a connection at (5,9),
        // both copies start equal, so the else branch runs and gives (5,6) and (5,4). Throws if
        // the partition has no connections.
        System.Func<PartitionGameModel, Point[]> createPointPair = x =>
        {
            var points = new[] { x.centrePoint.ToPoint(), x.centrePoint.ToPoint() };

            var connection = x.connections.First();

            if (connection.centrePoint.x == x.centrePoint.x)
            {
                if (points[0].Y < points[1].Y)
                {
                    points[0].Y--;
                    points[1].Y++;
                }
                else
                {
                    points[0].Y++;
                    points[1].Y--;
                }
            }
            else
            {
                if (points[0].X < points[1].X)
                {
                    points[0].X--;
                    points[1].X++;
                }
                else
                {
                    points[0].X++;
                    points[1].X--;
                }
            }

            return points;
        };

        // Moves the pair endpoint nearer to a connected partition's centre onto that centre's
        // coordinate along the pair's axis; on a tie, point A is moved. With points (5,6) and
        // (5,4) and a connection centred at (5,9), point A is nearer and becomes (5,9). The move
        // is kept only if the partition at the new point is the connection itself; otherwise the
        // pair comes back unchanged.
        System.Func<Point[], PartitionGameModel, Point[]> adjustPointPair = (points, connection) =>
        {
            var pointA = points[0];
            var pointB = points[1];

            var originalDistA = Vector2.Distance(pointA.ToVector(), connection.centrePoint);
            var originalDistB = Vector3.Distance(pointB.ToVector(), connection.centrePoint);

            var validPoint = pointA;
            if (originalDistA > originalDistB)
            {
                validPoint = pointB;
            }

            if (pointA.X == pointB.X)
            {
                // The cast truncates, so a centre coordinate of 9.5 gives 9.
                validPoint.Y = (int)connection.centrePoint.y;
            }
            else if (pointA.Y == pointB.Y)
            {
                validPoint.X = (int)connection.centrePoint.x;
            }

            var connectionPartition = location.GetPartitionByModelPosition(validPoint);
            var connectionModel = connectionPartition.GetGameModel<PartitionGameModel>();

            if (connectionModel != connection)
            {
                return points;
            }

            if (originalDistA > originalDistB)
            {
                pointB = validPoint;
            }
            else
            {
                pointA = validPoint;
            }

            return new[] { pointA, pointB };
        };

        // True only when c lies strictly between a and b on one horizontal or vertical line. For
        // a=(2,3), b=(8,3), c=(5,3) the directions are (-1,0) and (1,0), so it returns true.
        // Diagonal or same-side points give other vectors, and c equal to a or b gives a zero
        // vector and false.
        System.Func<Point, Point, Point, bool> checkPointPairInLine = (a, b, c) =>
        {
            var nAC = (a.ToVector() - c.ToVector()).normalized;
            var nBC = (b.ToVector() - c.ToVector()).normalized;

            if ((nAC.x == 1 && nBC.x == -1 && nAC.y == 0 && nBC.y == 0) ||
            (nAC.x == -1 && nBC.x == 1 && nAC.y == 0 && nBC.y == 0) ||
            (nAC.y == 1 && nBC.y == -1 && nAC.x == 0 && nBC.x == 0) ||
            (nAC.y == -1 && nBC.y == 1 && nAC.x == 0 && nBC.x == 0))
            {
                return true;
            }

            return false;
        };

        // Adjacency map from model point to the points it links to; every link added below is
        // added in both directions.
        var nodes = new Dictionary<Point, HashSet<Point>>();
        // Partitions named as keys in graphData; only these can end up Major.
        var majorNodes = new HashSet<PartitionGameEntity>(graphData.Select(x => location.PartitionsByModel[x.Key]));

        // Centre points of partitions that are not thin; these act as fixed major points that
        // pruning never removes.
        var pointToPartitionMap = new Dictionary<Point, PartitionGameEntity>();

        foreach (var partition in location.Partitions.Values)
        {
            var model = partition.GetGameModel<PartitionGameModel>();
            var centrePoint = model.centrePoint.ToPoint();
            // Every partition centre starts as a point with no links; those still unlinked later
            // are removed. Add throws if two partitions share a centre point.
            nodes.Add(centrePoint, new HashSet<Point>());

            if (!hasWidthOrHeight(model))
            {
                pointToPartitionMap.Add(centrePoint, location.PartitionsByModel[model]);
            }
        }

        // Each thin partition in the route graph becomes a linked pair of points, snapped toward
        // each neighbouring partition in turn. A snapped endpoint that lands on a point already in
        // the map shares its key, which is how pairs and centres join.
        foreach (var pair in nodesMap.Values)
        {
            var partition = pair.Key;
            var model = partition.GetGameModel<PartitionGameModel>();

            if (hasWidthOrHeight(model))
            {
                var points = createPointPair(model);

                foreach (var child in pair.ChildNodes)
                {
                    var connectedPartition = child.Key;
                    var connectedModel = connectedPartition.GetGameModel<PartitionGameModel>();

                    // Adjustments accumulate, so a pair with neighbours at both ends can have both
                    // endpoints moved.
                    points = adjustPointPair(points, connectedModel);
                }

                for (int i = 0; i < points.Length; i++)
                {
                    Point y = points[i];

                    HashSet<Point> set;
                    if (!nodes.TryGetValue(y, out set))
                    {
                        set = new HashSet<Point>();
                        nodes.Add(y, set);
                    }

                    set.Add(i == 1 ? points[0] : points[1]);
                }

            }
        }

        var majorPoints = new HashSet<Point>(pointToPartitionMap.Keys);

        // Iterates a snapshot so that nodes can change inside the loop. The snapshot's values are
        // the same HashSet objects held in nodes, so node.Value sees every link added or removed
        // below.
        var oldNodesArray = nodes.ToArray();

        foreach (var node in oldNodesArray)
        {
            // Skips points that PruneNode removed earlier in this loop.
            if (!nodes.ContainsKey(node.Key))
            {
                continue;
            }

            var worldPosition = location.ModelToWorldPosition(node.Key);

            var partition = location.GetPartitionByModelPosition(node.Key);

            // Only non-major points with at most two links are reworked. A loose endpoint in a
            // non-corridor partition is tied to that partition's centre, and a corridor point is
            // spliced into any straight edge passing over it.
            if (!pointToPartitionMap.ContainsKey(node.Key) && node.Value.Count <= 2)
            {
                if (!partition.IsCorridor && node.Value.Count == 1)
                {
                    var partitionModel = partition.GetGameModel<PartitionGameModel>();
                    var partitionNodePos = partitionModel.centrePoint.ToPoint();

                    // The centre key can be gone after pruning, in which case the endpoint stays
                    // unlinked here.
                    if (nodes.ContainsKey(partitionNodePos))
                    {
                        node.Value.Add(partitionNodePos);
                        nodes[partitionNodePos].Add(node.Key);
                    }
                }
                else if (partition.IsCorridor && node.Value.Count <= 2)
                {
                    // Scans every edge in the graph and splits each one whose ends lie on opposite
                    // sides of this point on a straight line, replacing A–B with A–point and
                    // point–B.
                    foreach (var checkNode in nodes.ToArray())
                    {
                        var checkPoint = checkNode.Key;

                        if (checkPoint == node.Key)
                        {
                            continue;
                        }

                        foreach (var point in checkNode.Value)
                        {
                            if (checkPointPairInLine(checkPoint, point, node.Key))
                            {
                                if (drawDebugLines)
                                {
                                    Debug.DrawLine(location.ModelToWorldPosition(checkPoint) + Vector3.up * 0.1f, location.ModelToWorldPosition(point) + Vector3.up * 0.1f, new Color(0.5f, 0.75f, 0.5f), 100);
                                }

                                nodes[checkPoint].Remove(point);
                                nodes[point].Remove(checkPoint);

                                nodes[checkPoint].Add(node.Key);
                                nodes[point].Add(node.Key);

                                node.Value.Add(checkPoint);
                                node.Value.Add(point);
                                // Stops after one split per checked point. The set being
                                // enumerated was just changed, and continuing the foreach over it
                                // would throw.
                                break;
                            }
                        }
                    }

                    // A corridor point left with a single link is a dead end; it and any chain of
                    // non-major points behind it are removed.
                    if (node.Value.Count == 1)
                    {
                        PruneNode(nodes, node.Key, majorPoints);
                    }

                    if (drawDebugLines)
                    {
                        Debug.DrawLine(worldPosition, worldPosition + Vector3.up * 2, Color.yellow, 100);
                    }
                }
            }
        }

        // Drops points with no links, such as the centres of thin partitions that no endpoint
        // landed on.
        foreach (var node in nodes.ToArray())
        {
            if (node.Value.Count == 0)
            {
                nodes.Remove(node.Key);
            }
        }

        // Turns the point map into Node objects. Each node's world position comes from
        // ModelToWorldPosition, and its key is the model point.
        var worldNodes = new Dictionary<Point, Node<Point>>();
        var partitionNodeMap = new Dictionary<PartitionGameEntity, Node<Point>>();

        foreach (var kvp in nodes)
        {
            PartitionGameEntity partition;
            // Null for points that are not the centre of a non-thin partition; those become
            // Connection nodes.
            pointToPartitionMap.TryGetValue(kvp.Key, out partition);

            Node<Point> sourceNode;
            // The node may already exist because it was created earlier as someone's neighbour.
            if (!worldNodes.TryGetValue(kvp.Key, out sourceNode))
            {
                sourceNode = new Node<Point>(location.ModelToWorldPosition(kvp.Key), kvp.Key);
                sourceNode.NodeType = Node<Point>.NodeTypes.Minor;
                worldNodes.Add(kvp.Key, sourceNode);

                if (partition != null)
                {
                    sourceNode.NodeType = Node<Point>.NodeTypes.Major;
                    if (!partitionNodeMap.ContainsKey(partition))
                    {
                        partitionNodeMap.Add(partition, sourceNode);
                    }
                }
            }

            // Overrides the type set at creation. Major needs a mapped non-corridor partition
            // listed in graphData; other mapped partitions give Minor, and unmapped points give
            // Connection.
            if (partition != null && !partition.IsCorridor && majorNodes.Contains(partition))
            {
                sourceNode.NodeType = Node<Point>.NodeTypes.Major;
            }
            else if (partition != null)
            {
                sourceNode.NodeType = Node<Point>.NodeTypes.Minor;
            }
            else
            {
                sourceNode.NodeType = Node<Point>.NodeTypes.Connection;
            }

            // Adds one direction only; the reverse link is added when the neighbour's own entry is
            // processed.
            foreach (var node in kvp.Value)
            {
                Node<Point> destinationNode;
                if (!worldNodes.TryGetValue(node, out destinationNode))
                {
                    PartitionGameEntity destinationPartition;
                    pointToPartitionMap.TryGetValue(node, out destinationPartition);

                    destinationNode = new Node<Point>(location.ModelToWorldPosition(node), node);
                    worldNodes.Add(node, destinationNode);

                    // The first node made for a partition is kept, whether it was created as a
                    // source or as a neighbour.
                    if (destinationPartition != null && !partitionNodeMap.ContainsKey(destinationPartition))
                    {
                        partitionNodeMap.Add(destinationPartition, destinationNode);
                    }
                }

                sourceNode.AddChild(destinationNode);
            }

        }

        var type = typeof(T);
        // Add throws if T already has a graph.
        nodesCollection.Add(type, worldNodes);
        nodesByPartition.Add(type, partitionNodeMap);

        // Debug view: marker height and colour rise with node type, from magenta (pointing down)
        // for None, through red and green, to blue for Major. Edges from Connection nodes are
        // drawn slightly lowered.
        if (drawDebugLines)
        {
            foreach (var node in worldNodes)
            {
                var worldPosition = node.Value.Position;

                if (node.Value.NodeType == Node<Point>.NodeTypes.None)
                {
                    Debug.DrawLine(worldPosition, worldPosition + Vector3.down * 0.5f, Color.magenta, 100);
                }
                else if (node.Value.NodeType == Node<Point>.NodeTypes.Connection)
                {
                    Debug.DrawLine(worldPosition, worldPosition + Vector3.up * 0.5f, Color.red, 100);
                }
                else if (node.Value.NodeType == Node<Point>.NodeTypes.Minor)
                {
                    Debug.DrawLine(worldPosition, worldPosition + Vector3.up * 1.0f, Color.green, 100);
                }
                else
                {
                    Debug.DrawLine(worldPosition, worldPosition + Vector3.up * 1.5f, Color.blue, 100);
                }

                foreach (var childNode in node.Value.ChildNodes)
                {
                    if (node.Value.NodeType == Node<Point>.NodeTypes.Connection)
                    {
                        Debug.DrawLine(worldPosition + Vector3.down * 0.2f, childNode.Position + Vector3.down * 0.2f, new Color(0.25f, 0.25f, 0.65f), 100);
                    }
                    else
                    {
                        Debug.DrawLine(worldPosition, childNode.Position, new Color(0.5f, 1.0f, 0.0f), 100);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes a dead-end point and walks back along its links, removing each neighbour left with
    /// at most one link unless it is in the major point set passed in. A chain A–B–C hanging off
    /// junction J loses C, then B, then A, and stops at J if J still has two or more links. Draws a
    /// magenta marker at each removed point regardless of drawDebugLines, and needs CurrentLocation
    /// for the position.
    /// </summary>
    static void PruneNode(Dictionary<Point, HashSet<Point>> nodes, Point node, HashSet<Point> majorNodes)
    {
        var parents = nodes[node];
        nodes.Remove(node);

        var worldPos = LocationGameEntity.CurrentLocation.ModelToWorldPosition(node);
        Debug.DrawLine(worldPos, worldPos + Vector3.up * 1.25f, Color.magenta, 100);

        foreach (var parentPoint in parents)
        {
            var parentConnections = nodes[parentPoint];
            parentConnections.Remove(node);

            if (parentConnections.Count <= 1 && !majorNodes.Contains(parentPoint))
            {
                PruneNode(nodes, parentPoint, majorNodes);
            }
        }
    }

    /// <summary>
    /// For each graphData key, walks the partition chain from GetPartitionsBetweenPartitions toward
    /// each listed partition and links consecutive partitions in both directions. Chains shorter
    /// than two are skipped. Node types are reassigned on every visit, so a partition seen both as
    /// a key and inside a chain keeps whichever type was set last.
    /// </summary>
    private static Dictionary<PartitionGameEntity, Node<PartitionGameEntity>> GenerateLimitedNodeSet(LocationGameEntity location, Dictionary<PartitionGameModel, HashSet<PartitionGameModel>> graphData,
        bool dropEndCorridors = false, bool drawDebugLines = false)
    {
        var nodes = new Dictionary<PartitionGameEntity, Node<PartitionGameEntity>>();

        foreach (var edgePair in graphData)
        {
            PartitionGameEntity partition = location.PartitionsByModel[edgePair.Key];

            Node<PartitionGameEntity> partitionNode;
            if (!nodes.TryGetValue(partition, out partitionNode))
            {
                partitionNode = new Node<PartitionGameEntity>(partition.transform.position, partition);

                nodes.Add(partitionNode.Key, partitionNode);
            }

            if (partition.IsCorridor)
            {
                partitionNode.NodeType = Node<PartitionGameEntity>.NodeTypes.Connection;
            }
            else
            {
                partitionNode.NodeType = Node<PartitionGameEntity>.NodeTypes.Major;
            }

            foreach (var edgeModel in edgePair.Value)
            {
                var connectedPartition = location.PartitionsByModel[edgeModel];

                var betweenPartitions = location.GetPartitionsBetweenPartitions(partition, connectedPartition, dropEndCorridors);

                if (betweenPartitions.Count < 2)
                {
                    continue;
                }

                // Linking starts at the key partition's node, and index 0 of the chain is skipped.
                var pivotNode = partitionNode;

                for (int i = 1; i < betweenPartitions.Count; i++)
                {
                    var currentPartition = betweenPartitions[i];
                    var currentPartitionPosition = currentPartition.transform.position;

                    Node<PartitionGameEntity> currentNode;
                    if (!nodes.TryGetValue(currentPartition, out currentNode))
                    {
                        currentNode = new Node<PartitionGameEntity>(currentPartitionPosition, currentPartition);
                        nodes.Add(currentPartition, currentNode);

                    }

                    if (currentPartition.IsCorridor)
                    {
                        currentNode.NodeType = Node<PartitionGameEntity>.NodeTypes.Connection;
                    }
                    else
                    {
                        currentNode.NodeType = Node<PartitionGameEntity>.NodeTypes.Minor;
                    }

                    Node<PartitionGameEntity>.ConnectNodes(pivotNode, currentNode);

                    pivotNode = currentNode;
                }
            }
        }

        return nodes;
    }

    /// <summary>
    /// Graph node keyed by T, holding a world position, an optional owning entity, a type and its
    /// neighbours by key.
    /// </summary>
    public class Node<T>
    {
        private readonly T key;
        private Vector3 position;
        private NodeGameEntity nodeEntity;
        private NodeTypes nodeType;
        private Dictionary<T, Node<T>> childNodes;
        /// <summary>
        /// Cached neighbour array, rebuilt lazily by ChildNodes and cleared by AddChild and
        /// RemoveChild.
        /// </summary>
        private Node<T>[] childNodesCopy;

        public Node(Vector3 nodePosition, T nodeKey)
        {
            position = nodePosition;
            key = nodeKey;
            childNodes = new Dictionary<T, Node<T>>(8);
        }

        /// <summary>
        /// ToDictionary throws if two children share a key.
        /// </summary>
        public Node(Vector3 nodePosition, T nodeKey, IEnumerable<Node<T>> children)
        {
            position = nodePosition;
            key = nodeKey;
            childNodes = children.ToDictionary(x => x.Key, x => x);
        }

        public T Key
        {
            get
            {
                return key;
            }
        }

        public Vector3 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;
            }
        }

        /// <summary>
        /// Once an entity is set, assigning again throws; a node whose entity is still null can be
        /// assigned.
        /// </summary>
        public NodeGameEntity Entity
        {
            get
            {
                return nodeEntity;
            }
            set
            {
                if (nodeEntity != null)
                {
                    throw new Exception("Cannot assign entity to node, already assigned!");
                }

                nodeEntity = value;
            }
        }

        public NodeTypes NodeType
        {
            get
            {
                return nodeType;
            }
            set
            {
                nodeType = value;
            }
        }

        /// <summary>
        /// Returns the same cached array until the children change, so a caller that modifies it
        /// alters what later callers see, including the path solver.
        /// </summary>
        public Node<T>[] ChildNodes
        {
            get
            {
                if (childNodes == null)
                {
                    return new Node<T>[0];
                }

                if (childNodesCopy == null)
                {
                    childNodesCopy = childNodes.Values.ToArray();
                }

                return childNodesCopy;
            }
        }

        public bool Contains(T key)
        {
            if (childNodes == null)
            {
                return false;
            }

            return childNodes.ContainsKey(key);
        }

        public Node<T> GetChildNode(T key)
        {
            Node<T> node;
            if (TryGetValue(key, out node))
            {
                return node;
            }

            return null;
        }

        public bool TryGetValue(T key, out Node<T> value)
        {
            if (childNodes == null)
            {
                value = null;
                return false;
            }

            return childNodes.TryGetValue(key, out value);
        }

        /// <summary>
        /// A child whose key is already present is ignored, but the cache is still cleared.
        /// </summary>
        public void AddChild(Node<T> child)
        {
            if (!childNodes.ContainsKey(child.Key))
            {
                childNodes.Add(child.Key, child);
            }

            childNodesCopy = null;
        }

        public void RemoveChild(Node<T> child)
        {
            childNodes.Remove(child.key);
            childNodesCopy = null;
        }

        /// <summary>
        /// Links both ways; GenerateLimitedNodeSet uses this for its partition graph.
        /// </summary>
        public static void ConnectNodes(Node<T> n1, Node<T> n2)
        {
            n1.AddChild(n2);
            n2.AddChild(n1);
        }

        /// <summary>
        /// GenerateNodeGraphNew draws taller debug markers for higher values.
        /// </summary>
        public enum NodeTypes
        {
            None = 0,
            Connection = 1,
            Minor = 2,
            Major = 3,
        }
    }
}
