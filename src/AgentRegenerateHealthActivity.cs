/*
 * Each update raises an agent's health by a fixed fraction of its maximum, capped at the maximum,
 * and ends the activity once the agent is destroyed.
 */
using UnityEngine;

public class AgentRegenerateHealthActivity : Activity<AgentGameEntity>
{
    private float regenRate = 0.02f;

    public AgentRegenerateHealthActivity(float regenAsPercentageOfMaximum)
    {
        this.regenRate = regenAsPercentageOfMaximum;
    }

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false; delay = 1f; startDelay = 0f;
	}

	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
        if (MonoBehaviourBase.IsNullOrDestroyed(activityTarget))
        {
            return true; // If the agent is destroyed, no point regenerating health.
        }
        else
        {
            // Regeneration runs only when IsPartitionPowerDamaged returns true for the occupied
            // partition.
            bool powered = LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(activityTarget.OccupiedPartition);

            if (powered && activityTarget.HealthAsPercentage < 1f)
            {
                float health = activityTarget.Health;

                // With regenRate 0.02 and MaximumHealth 100 this adds 2, and a health of 99 is
                // clamped to 100.
                float regenAmount = activityTarget.MaximumHealth * this.regenRate;

                health = Mathf.Min(health + regenAmount, activityTarget.MaximumHealth);

                activityTarget.SetHealth(health);
            }

            return false;
        }
	}
}
