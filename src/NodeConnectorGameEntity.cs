/*
 * Keeps a static registry from each partition to the node connectors assigned to it.
 * AssignConnectorToPartition creates a partition's set on first use and ignores repeats.
 * GetConnectorsForPartition returns a fresh array, empty for an unknown partition, so callers
 * cannot alter the registry.
 */
using System.Linq;
using System.Collections.Generic;

public class NodeConnectorGameEntity : GameEntity {
    private static Dictionary<PartitionGameEntity, HashSet<NodeConnectorGameEntity>> partitionsToNodeConnectors = new Dictionary<PartitionGameEntity, HashSet<NodeConnectorGameEntity>>();

    public static NodeConnectorGameEntity[] GetConnectorsForPartition(PartitionGameEntity partition) {
        if (!partitionsToNodeConnectors.TryGetValue(partition, out HashSet<NodeConnectorGameEntity> nodes)) {
            return new NodeConnectorGameEntity[0];
        }

        return nodes.ToArray();
    }

    public void AssignConnectorToPartition(PartitionGameEntity partition) {
        if (!partitionsToNodeConnectors.TryGetValue(partition, out HashSet<NodeConnectorGameEntity> nodeConnectors)) {
            nodeConnectors = new HashSet<NodeConnectorGameEntity>();
            partitionsToNodeConnectors.Add(partition, nodeConnectors);
        }

        nodeConnectors.Add(this);
    }
}
