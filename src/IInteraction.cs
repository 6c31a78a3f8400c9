/// <summary>
/// Something an agent can do to an interactable entity from a position next to it.
/// </summary>
public interface IInteraction
{
	void Apply(AgentGameEntity agent, UnityEngine.Point validPosition);
}
