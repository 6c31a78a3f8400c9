/*
 * Sends an agent into cover: applying the interaction turns the chosen point into a world position
 * and queues a move activity there on the agent.
 */
using UnityEngine;

public class UseCoverGameEntityInteraction : GameEntityInteraction<ArtifactGameEntity>
{
    public UseCoverGameEntityInteraction()
    {
    }
    public override void OnInitialisation(out string interactionTextureName)
    {
        interactionTextureName = "cover";
    }
    public override void ApplyInteraction(AgentGameEntity agent, ArtifactGameEntity interactor, Point interactionPoint)
    {
        // The interaction point is in model coordinates, so the current location converts it to
        // world space before the move is built.
        MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(interactionPoint),
                                                     false,
                                                     1f,
                                                     false);
        agent.Activities.Add(moveActivity, 
                             0, 
                             ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 
                             0);
    }
}
