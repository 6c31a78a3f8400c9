/*
 * Keeps an agent reacting to visible doors whose last interaction was at most 2.5 before the
 * current time. The nearest such door has its state switched through its user interface when it is
 * closed, not being hacked and within 1.25 grid increments; otherwise the agent is sent toward it.
 * Either action starts a 2.5 cooldown, and the activity never ends by itself.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InvestigateDoorActivity : Activity<AgentGameEntity>
{
    private DoorGameEntity investigatingDoor;
    private float cooldown;

    private List<DoorGameEntity> doorList = new List<DoorGameEntity>(16);

    public InvestigateDoorActivity()
    {
    }

    public bool IsInvestigatingDoor { get { return investigatingDoor != null; } }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.2f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(time < cooldown)
        {
            return false;
        }

        // Combat activities take precedence; the check repeats on the next update without starting
        // a cooldown.
        if(list.IsPerformingActivity<AttackActivity>() || list.IsPerformingActivity<CloseOnEnemyActivity>())
        {
            return false;
        }

        activityTarget.GetVisibleGameEntities<DoorGameEntity>(doorList);
        // Example: a door used at time 10 qualifies at time 12 (gap 2) but not at 13 (gap 3).
        IOrderedEnumerable<DoorGameEntity> orderedDoors = doorList.Where(x => time - x.LastInteractionTimestamp <= 2.5f).OrderBy(x => Vector3.Distance(x.transform.position, activityTarget.transform.position));

        // Becomes null when no recent door is seen, so IsInvestigatingDoor reflects only the
        // latest check.
        investigatingDoor = orderedDoors.FirstOrDefault();
        if(investigatingDoor != null)
        {
            if(investigatingDoor.DoorState == DoorGameEntity.DoorStates.Closed &&
                !investigatingDoor.IsBeingManuallyHacked &&
                Vector3.Distance(investigatingDoor.transform.position, activityTarget.transform.position) <= LocationGameEntity.GetWorldGridIncrement() * 1.25f)
            {
                investigatingDoor.GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState(false);
                cooldown = time + 2.5f;
            }
            else
            {
                list.RemoveAllActivitiesOfType<MoveActivity>();

                MoveActivity move = new MoveActivity(investigatingDoor.transform.position, false, 0.7f, false);
                list.Add(move, lane: 0, addRule: ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
                cooldown = time + 2.5f;
            }
        }

        return false;
    }
}
