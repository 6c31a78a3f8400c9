using UnityEngine;
using System.Linq;

/// <summary>
/// Deadnaut will walk to the door and close it
/// </summary>
public class CloseDoorActivity : Activity<AgentGameEntity>
{

    private DoorGameEntity door;
    private bool abort;

    public CloseDoorActivity(DoorGameEntity targetDoor)
    {
        door = targetDoor;
    }

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0.05f;
        startDelay = 0.0f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        DoorUserInterfaceObject ui = door.GetComponent<DoorUserInterfaceObject>();

        // Nothing happens while the door is animating or already shut; OnUpdate then ends the
        // activity once it reads Closed.
        if (door.DoorState == DoorGameEntity.DoorStates.Open && !ui.IsAnimating)
        {
            // A door that cannot be closed ends the activity on its first update.
            if (!door.CanDoorBeClosed())
            {
                abort = true;
                return;
            }

            DeadnautAgentGameEntity agent = activityTarget as DeadnautAgentGameEntity;

            if (agent != null)
            {
                //show a ring of time passing while the door is closing
                DeadnautAgentUserInterfaceObject agentUI = agent.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>();
                // Extra 0.15 seconds keeps the ring visible until the door animation completes.
                agentUI.ShowRingProgressBarForSeconds(ui.DoorTime + 0.15f);

                //show a speech bubble for the other room from the player
                //we cant know for sure that the room is known to us, so we need to check who the other guy is
                PartitionGameEntity agentPartition = agent.OccupiedPartition;
                // The response is sent for the room across the door, not the one the agent stands
                // in.
                PartitionGameEntity otherPartition = door.ConnectedPartitions.Where(x => x != agentPartition).FirstOrDefault();

                if (otherPartition != null)
                {
                    agent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.DOOR_CLOSED_TO_ROOM, otherPartition);
                }

            }

            ui.SwitchDoorState(false);
        }
    }

    #endregion

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {

        if(abort)
        {
            return true;
        }

        if (door.DoorState == DoorGameEntity.DoorStates.Closed)
        {
            //prevents close door causing autofollow
            if (activityTarget is DeadnautAgentGameEntity)
            {
                // Stamping the interaction time stops the close from triggering auto-follow.
                door.SetLastInteractionTimestamp(time);
            }

            return true;
        }
        
        return false;
    }

    #endregion

}
