using UnityEngine;

/// <summary>
/// Keeps an enemy wandering; each finished instance queues a fresh one.
/// </summary>
public class EnemyMoveRandomActivity : Activity<AgentGameEntity>
{
    public EnemyMoveRandomActivity()
    {
    }

    // Called to set blocking, delay, and startDelay based on certain abilities.
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 2.5f;
        startDelay = 0f;
    }

    // Called once after starting this activity.
    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
    }

    // Called every Update() call until the end of the activity is reached. Return true to end the activity immediately.
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Ends as soon as no MoveActivity is running at priority 0.
        return !list.IsPerformingActivity<MoveActivity>(0);
    }

    // Called once after the end of the activity has been reached.
    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Re-adding itself on end makes this an endless loop until it is removed from outside.
        list.Add(new EnemyMoveRandomActivity());
    }
}
