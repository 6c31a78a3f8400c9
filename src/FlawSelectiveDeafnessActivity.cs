/*
 * Carries only a duration, which it passes out as the start delay; its update ends it immediately,
 * so how long it lasts comes from that delay alone.
 */
using UnityEngine;

public class FlawSelectiveDeafnessActivity : Activity<AgentGameEntity>
{
    private float duration;

    public FlawSelectiveDeafnessActivity(float deafDuration)
    {
        duration = deafDuration;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = duration;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }
}
