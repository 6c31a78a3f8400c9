using UnityEngine;

/// <summary>
/// Marks connectors that belong to network nodes; behaviour comes from NodeConnectorGameEntity.
/// </summary>
public class NetworkNodeConnectorGameEntity : NodeConnectorGameEntity { } // Empty; tagging class only.
