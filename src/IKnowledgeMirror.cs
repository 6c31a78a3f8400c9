/// <summary>
/// Marks a mirror: what the player knows of a model or template. AgentTemplate.Knowledge holds
/// an alien or an enemy species mirror through it.
/// </summary>
public interface IKnowledgeMirror
{
}
