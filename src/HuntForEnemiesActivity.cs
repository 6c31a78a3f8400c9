/*
 * Sends an agent through open doors, nearest first, to search for enemies after losing sight of
 * them. OnStart seeds the searched set from any MemoryActivity and, if the agent is idle, starts
 * from the last-seen position; after that, each finished move triggers a new search from the
 * agent's current spot. MoveToClosestUnsearchedOpenDoor shares validHunt and the door budget with
 * OnUpdate, which ends the hunt when an attack begins or no door is left.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HuntForEnemiesActivity : Activity<AgentGameEntity>
{
    private Vector3 lastSeenEnemyPosition;
    private Vector3 moveToPosition;
    private AgentGameEntity hunter;
    private bool validHunt;

    /// <summary>
    /// Budget of doors per hunt; each chosen door uses one, and at zero no further door is picked,
    /// which ends the hunt after the last move finishes.
    /// </summary>
    private int maximumDoorsToSearch = 4;

    private HashSet<System.Type> enemyTypes = new HashSet<System.Type>();
    private HashSet<DoorGameEntity> searchedOpenDoors = new HashSet<DoorGameEntity>();
    public HuntForEnemiesActivity(Vector3 lastSeenPosition, System.Type enemyType)
    {
        lastSeenEnemyPosition = lastSeenPosition;

        enemyTypes.Add(enemyType);
    }

    public void AddEnemyType<T>()
    {
        enemyTypes.Add(typeof(T));
    }

    public void RemoveEnemyType<T>()
    {
        enemyTypes.Remove(typeof(T));
    }

    // Called to set blocking, delay, and startDelay based on certain abilities.
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.01f;
        startDelay = 0f;
    }

    // Called once after starting this activity.
    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        hunter = activityTarget;

        // Check past memory activity objects for searched doors.
        MemoryActivity memoryActivity = list.GetPerformingActivity<MemoryActivity>();
        if(memoryActivity != null)
        {
            // Doors already passed are treated as searched, so they are never chosen as targets.
            searchedOpenDoors.UnionWith(memoryActivity.GetPassedDoors());
        }

        // If not currently moving or attacking.
        if (!list.IsPerformingActivity<AttackActivity>() && !list.IsPerformingActivity<MoveActivity>())
        {
            MoveToClosestUnsearchedOpenDoor(list, lastSeenEnemyPosition);
        }
    }

    // Called every Update() call until the end of the activity is reached. Return true to end the activity immediately.
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(list.IsPerformingActivity<AttackActivity>())
        {
            // An attack takes priority: pending movement is cancelled and the hunt ends.
            list.RemoveAllActivitiesOfType<MoveActivity>();
            return true;
        }

        if(!list.IsPerformingActivity<MoveActivity>())
        {
            MoveToClosestUnsearchedOpenDoor(list, hunter.transform.position);

            if(!validHunt)
            {
                return true;
            }
        }

        return false;
    }

    private void MoveToClosestUnsearchedOpenDoor(ActivityList<AgentGameEntity> list, Vector3 searchStartPosition)
    {
        // Reset first so any early exit reports a failed search to OnUpdate.
        validHunt = false;
        if(maximumDoorsToSearch <= 0)
        {
            return;
        }

        IEnumerable<DoorGameEntity> doors = EntityManager.GetEntitiesOfType<DoorGameEntity>();
        PooledList<DoorGameEntity> openDoors = new PooledList<DoorGameEntity>(doors.Count());

        LocationGameEntity location = LocationGameEntity.CurrentLocation;
        foreach(DoorGameEntity door in doors)
        {
            if(door.DoorState == DoorGameEntity.DoorStates.Open && !searchedOpenDoors.Contains(door))
            {
                if(location.CanReachPositionFromPosition(searchStartPosition, door.transform.position))
                {
                    openDoors.Add(door);
                }
            }
        }

        // Ordered by straight-line distance, not path length; only reachability was checked above.
        IOrderedEnumerable<DoorGameEntity> orderedDoors = openDoors.OrderBy(x => Vector3.Distance(x.transform.position, searchStartPosition));
        if (orderedDoors.Count() > 0)
        {
            DoorGameEntity door = orderedDoors.First();
            // Marked searched when chosen, before the agent arrives, so an interrupted trip is not
            // retried.
            searchedOpenDoors.Add(door);
            moveToPosition = door.transform.position;
            validHunt = true;

            MoveActivity move = new MoveActivity(moveToPosition, false, 1f, false);
            list.Add(move, lane: 0, addRule: ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

            maximumDoorsToSearch--;
        }
    }
}
