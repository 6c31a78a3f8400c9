/*
 * Dampens signal bursts and raises screen noise when the watcher is near a Deadnaut. Each burst
 * added through AddDampenBurst keeps a signal, a power and a remaining duration. On each update it
 * dampens its signal by an amount that shrinks as the duration runs out, and it is dropped once
 * the duration is spent. AddDampenBurst reads the watcher stored in OnStart, so it can only be
 * called after the activity has started.
 */
using UnityEngine;
using System.Collections.Generic;

public class WatcherBurstDampenSignalActivity : Activity<WatcherGameEntity>
{
    private WatcherGameEntity watcher;

    //A tenth of a second.
    private float maximumBurstDuration = 0.1f;

    /// <summary>
    /// These three lists run in parallel, so one index names one burst, and entries must always be
    /// added and removed in all three together.
    /// </summary>
    private List<GlitchManager.SignalTypes> burstSignals = new List<GlitchManager.SignalTypes>(16);
    private List<float> burstPower = new List<float>(16);
    private List<float> burstDurations = new List<float>(16);

    /// <summary>
    /// Creates a new WatcherBurstDampenSignalActivity.
    /// </summary>
    public WatcherBurstDampenSignalActivity()
    {

    }

    public void AddDampenBurst(GlitchManager.SignalTypes signal, float magnitude)
    {
        burstSignals.Add(signal);
        // The power is scaled by the watcher's dampening strength at the time the burst is added,
        // not when it is applied.
        burstPower.Add(magnitude * watcher.SignalDampeningStrength);
        burstDurations.Add(maximumBurstDuration);
    }

    /// <summary>
    /// Initialises the WatcherBurstDampenSignalActivity.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0;
    }

    public override void OnStart(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
    {
        watcher = activityTarget;
    }

    /// <summary>
    /// Updates the WatcherBurstDampenSignalActivity.
    /// </summary>
    public override bool OnUpdate(ActivityList<WatcherGameEntity> list, WatcherGameEntity activityTarget, float time, float deltaTime)
    {
        // Walks backwards so that RemoveAt does not shift the entries that have not been visited
        // yet.
        for (var i = burstSignals.Count - 1; i >= 0; i--)
        {
            var signal = burstSignals[i];
            var power = burstPower[i];
            var duration = burstDurations[i];

            // Example: power 1 with deltaTime 0.05 dampens 0.05 on the first update. Duration then
            // drops to 0.05, so the next update dampens 0.025 and the burst is removed.
            var signalDampeningAmount = power * (duration / maximumBurstDuration) * deltaTime;

            GlitchManager.DampenSignal(signal, signalDampeningAmount);

            burstDurations[i] = duration - deltaTime;

            if(burstDurations[i] <= 0)
            {
                burstSignals.RemoveAt(i);
                burstPower.RemoveAt(i);
                burstDurations.RemoveAt(i);
            }
        }

        Vector3 watcherPosition = activityTarget.transform.position;

        var deadnauts = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
        foreach(GameEntity deadnaut in deadnauts)
        {
            float distance = Vector3.Distance(watcherPosition, deadnaut.transform.position);

            if(distance <= 2f)
            {
                //The watcher raises the passive noise level when near Deadnauts.
                var noise = VirtualScreenManager.PassiveNoiseLevel;
                // Each update adds 0.3 per second to the noise level, capped at 0.055. The break
                // applies this once per update, however many Deadnauts are near.
                VirtualScreenManager.PassiveNoiseLevel = Mathf.Min(0.055f, noise + 0.3f * deltaTime);
                break;
            }
        }

        return false;
    }
}
