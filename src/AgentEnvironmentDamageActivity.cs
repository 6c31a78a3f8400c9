using UnityEngine;
using Combat;

/// <summary>
/// Applies the occupied partition's health impact every 1.5 seconds, starting 0.1 seconds in, for
/// as long as the agent lives.
/// </summary>
public class AgentEnvironmentDamageActivity : Activity<AgentGameEntity>
{
    private bool tookDamage = false;

    /// <summary>
    /// Holds only the most recent tick's result and resets to false on any tick without damage.
    /// </summary>
    public bool TookDamage
    { get { return this.tookDamage; } }

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false;
		delay = 1.5f;
        startDelay = 0.1f;
	}

	public override bool OnUpdate (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
        if (!activityTarget || activityTarget.IsDead) return true; // Kill the activity if the GameEntity is already dead / null.
        
        PartitionGameEntity partition = activityTarget.OccupiedPartition;

        if (partition == null) return false; // If the agent isn't on a partition yet - keep waiting.

        ICombatTarget entityAsTarget = activityTarget as ICombatTarget;

        if (entityAsTarget == null) return true; // If the agent is not a combat target, they don't take damage, kill the activity.

        float damage = partition.GetHealthImpact();

        // A zero or negative impact does nothing here and is never applied as healing.
        if (damage > 0f)
        {
            entityAsTarget.TakeDamage(damage);

            DeadnautAgentGameEntity deadnaut = entityAsTarget as DeadnautAgentGameEntity;

            if (deadnaut != null) deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.TAKING_DAMAGE_FROM_ROOM, null);

            this.tookDamage = true;
        }
        else
        {
            this.tookDamage = false;
        }

        // Returning false keeps the activity running; it only ends on death or when the agent is
        // not a combat target.
        return false;
	}
}
