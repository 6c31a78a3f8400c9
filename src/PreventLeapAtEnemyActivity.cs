/*
 * Holds no state; OnUpdate returns true straight away, and initialisation passes out non-blocking,
 * a zero update delay and a start delay of two.
 */
using UnityEngine;

public class PreventLeapAtEnemyActivity : Activity<AgentGameEntity>
{
    public PreventLeapAtEnemyActivity() : base()
    {

    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 2f;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }
}
