/*
 * Stores the duration given to its constructor and passes it out as the start delay; otherwise it
 * is non-blocking with zero delay, and OnUpdate returns true immediately.
 */
using UnityEngine;

public class PreventMovementActivity : Activity<AgentGameEntity>
{
    private float effectDuration;

    public PreventMovementActivity(float duration) : base()
    {
        effectDuration = duration;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = effectDuration;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }
}
