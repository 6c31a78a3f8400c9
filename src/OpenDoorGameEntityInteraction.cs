/*
 * A door interaction with the opendoor texture. Applying it queues a move to the interaction point
 * followed by opening the door, but only for a closed door whose interface object is not
 * animating.
 */
using UnityEngine;

public class OpenDoorGameEntityInteraction : GameEntityInteraction<DoorGameEntity>
{
    public OpenDoorGameEntityInteraction()
    {
    }

    public override void OnInitialisation(out string interactionTextureName)
    {
        interactionTextureName = "opendoor";
    }

    public override void ApplyInteraction(AgentGameEntity agent, DoorGameEntity interactor, Point interactionPoint)
    {
        DoorUserInterfaceObject doorUserInterfaceObject = interactor.GetUserInterfaceObject<DoorUserInterfaceObject>();
        // An open door, or one still animating, gets no new activities, so repeated clicks while
        // it swings do nothing.
        if (interactor.DoorState == DoorGameEntity.DoorStates.Closed && !doorUserInterfaceObject.IsAnimating)
        {
            // activities to perform
            MoveActivity move = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(interactionPoint));
            OpenDoorActivity openDoor = new OpenDoorActivity(interactor);

            // adding to the activity list in such a way that it will open the door after arriving
            agent.Activities.Add(move, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
            // Both activities use the same rule; only the last argument, 0 for the move and 1 for
            // the open, separates them.
            agent.Activities.Add(openDoor, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);
        }
    }
}
