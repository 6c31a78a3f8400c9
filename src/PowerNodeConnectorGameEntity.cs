/// <summary>
/// Adds no members, so it behaves exactly as NodeConnectorGameEntity.
/// </summary>
public class PowerNodeConnectorGameEntity : NodeConnectorGameEntity
{
}
