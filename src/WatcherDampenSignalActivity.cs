/*
 * Dampens the signal of each Deadnaut within 2 units of the watcher. The amount falls with
 * distance and is split evenly among all the Deadnauts in range.
 */
using UnityEngine;

public class WatcherDampenSignalActivity : Activity<WatcherGameEntity>
{
    /// <summary>
    /// The maximum radius in which the watcher can dampen signals.
    /// </summary>
    private float watcherDampenRadius = 2f;

    /// <summary>
    /// The Watcher's dampen radius.
    /// </summary>
    public float WatcherDampenRadius
    {
        get { return watcherDampenRadius; }
    }

    /// <summary>
    /// Creates a new WatcherDampenSignalActivity.
    /// </summary>
    public WatcherDampenSignalActivity() { }

    /// <summary>
    /// Initialises the WatcherDampenSignalActivity.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0;
    }

    /// <summary>
    /// Updates the WatcherDampenSignalActivity.
    /// </summary>
    public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
    {
        var deadnauts = new PooledList<GameEntity>(EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity)));
        float dampenRate = activityTarget.SignalDampeningStrength;

        Vector3 watcherPosition = activityTarget.transform.position;

        // Deadnauts in range are gathered first, so that the count used to divide the dampening is
        // known before any amount is applied.
        var deadnautsInRadius = new PooledList<DeadnautAgentGameEntity>(5);

        for (int j = 0; j < deadnauts.Count; j++)
        {
            DeadnautAgentGameEntity deadnaut = deadnauts[j] as DeadnautAgentGameEntity;

            float distance = Vector3.Distance(deadnaut.transform.position, watcherPosition);

            if (distance <= watcherDampenRadius)
            {
                deadnautsInRadius.Add(deadnaut);
            }
        }

        for (int j = 0; j < deadnautsInRadius.Count; ++j)
        {
            DeadnautAgentGameEntity deadnaut = deadnautsInRadius[j];

            float distance = Vector3.Distance(deadnaut.transform.position, watcherPosition);

            // The amount goes from the full rate at distance 0 down to a tenth of it at the radius
            // edge, then is divided by the number of Deadnauts in range. Example: with rate 1,
            // deltaTime 0.1 and two Deadnauts at distances 0 and 2, they get 0.05 and 0.005.
            float signalDampeningAmount = Mathf.Lerp(dampenRate, dampenRate * 0.1f, distance / watcherDampenRadius) * deltaTime / deadnautsInRadius.Count;
            GlitchManager.DampenSignalFromDeadnaut(deadnaut, signalDampeningAmount);
        }

        // Both pooled lists are returned at the end of every update, including when no Deadnaut
        // was in range.
        deadnautsInRadius.Dispose();
        deadnauts.Dispose();

        return false;
    }
}
