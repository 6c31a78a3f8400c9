/*
 * Reports ignoring orders until its first update, which clears the flag; the update after that
 * ends it. The constructor always overwrites the 5 and 3 defaults, and those values are passed out
 * as delay and start delay.
 */
using UnityEngine;

public class IgnoreOrderCooldownActivity : Activity<AgentGameEntity>
{
    private bool ignoringOrders = true;
    private float ignoreDuration = 5f;
    private float ignoreCooldown = 3f;

    public IgnoreOrderCooldownActivity(float duration, float cooldown)
    {
        ignoreDuration = duration;
        ignoreCooldown = cooldown;
    }

    public bool IsIgnoringOrders { get { return ignoringOrders; } }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = ignoreDuration;
        startDelay = ignoreCooldown;
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(!ignoringOrders)
        {
            return true;
        }

        // Stays for one more update after clearing, so the cleared state can be read before the
        // activity ends.
        ignoringOrders = false;
        return false;
    }
}
