/*
 * A watcher entity whose strength follows the current location. A coroutine resamples power and
 * signal dampening every 0.25 seconds, scaling them by power in the watcher's partition.
 * Aggressiveness rises through AggravateWatcher and another coroutine lowers it every 0.5 seconds.
 * Speed combines both. OnStart must run first to build the activity list that each game tick
 * updates. The static spawner places watchers on distinct random network nodes.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class WatcherGameEntity : GameEntity
{
    private float watcherPower = 1.0f, watcherDampeningStrength = 1.0f;

    /// <summary>
    /// Raw power is treated as 0..100 and mapped to 0.25..0.75; Mathf.Lerp clamps, so 100 and above
    /// give 0.75 and 50 gives 0.5.
    /// </summary>
    public float WatcherPower
    {
        get
        {
            return 0.25f + Mathf.Lerp(0.0f, 0.5f, watcherPower / 100.0f);
        }
    }

    /// <summary>
    /// Maps 0..100 dampening to 2..4, clamped in the same way.
    /// </summary>
    public float SignalDampeningStrength
    {
        get
        {
            return 2.0f + Mathf.Lerp(0.0f, 2.0f, watcherDampeningStrength / 100.0f);
        }
    }

    private float aggressiveness, aggressivenessDecay = 0.15f;

    public float Aggressiveness
    {
        get
        {
            return aggressiveness;
        }
    }

    /// <summary>
    /// This is a max particle speed modifier: just for a little extra oomph.
    /// </summary>
    private const float watcherSpeedModifier = 0.1f;

    /// <summary>
    /// WatcherPower always lies in 0.25..0.75, so Clamp01 changes nothing here. With power 0.5 and
    /// full aggressiveness, this is 0.5 + 0.175 + 0.1 = 0.775.
    /// </summary>
    public float Speed
    {
        get
        {
            return 0.5f + Mathf.Lerp(0.0f, 0.35f, Mathf.Clamp01(WatcherPower)) + Mathf.Lerp(0, watcherSpeedModifier, Aggressiveness);
        }
    }


    private const float watcherPowerModifier = 500.0f, watcherDampenStrengthScaling = 500.0f;

    public void AggravateWatcher(float intensity)
    {
        // Kept in 0..1; a negative intensity calms the watcher.
        aggressiveness = Mathf.Clamp01(aggressiveness + intensity);
    }

    private NodeGameEntity.Node<Point> currentNode;

    public NodeGameEntity.Node<Point> CurrentNode 
    { 
        get 
        { 
            return currentNode; 
        }
    }

    public void SetCurrentNode(NodeGameEntity.Node<Point> node)
    {
        currentNode = node;
    }

    private ActivityList<WatcherGameEntity> activities;

    public ActivityList<WatcherGameEntity> Activities { get { return activities; } }

    public void SetVisibleState(bool state)
    {
        renderer.enabled = state;
    }

    protected override void OnStart()
    {
        // An existing list is reused and cleared, so a restart does not keep old activities.
        if (activities == null)
        {
            activities = new ActivityList<WatcherGameEntity>(this, Singleton<TimeManager>.Instance, 2);
        }
        activities.Clear();
        activities.Add(new WatcherPatrolActivity(), 1, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);
        activities.Add(new WatcherBurstDampenSignalActivity(), 1, ActivityList<WatcherGameEntity>.AddActivityRules.UniqueAndOverwrite);

        StartEntityLifetimeCoroutine(DecayWatcherAnger());
        StartEntityLifetimeCoroutine(UpdateWatcherPowerAndDampening());
    }

    private IEnumerator UpdateWatcherPowerAndDampening()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.25f);

        while (true)
        {
            //each model capped at 100.
            watcherPower = LocationGameEntity.CurrentLocation.GetTotalWatcherPower();
            // These raw values are overwritten below by the partition scaling.
            watcherDampeningStrength = LocationGameEntity.CurrentLocation.GetSignalDampeningStrength();

            //Take into account this watcher entity's partition: it's like sound (or light) - it's the loudest where you are but also contributed to by surrounding areas.
            PartitionGameEntity partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);

            // With no partition, 0.5 gives three quarters of the location value.
            float power = 0.5f;

            if (partition != null)
            {
                power = LocationGameEntity.CurrentLocation.GetPowerInPartitionAsPercentage(partition);
            }

            // Partition power 0 halves the value, and 1 keeps it whole. For example, location
            // power 80 becomes 40 or 80. Lerp clamps t, so any percentage above 1 counts as 1.
            watcherPower = Mathf.Lerp(watcherPower * 0.5f, watcherPower, power);
            watcherDampeningStrength = Mathf.Lerp(watcherDampeningStrength * 0.5f, watcherDampeningStrength, power);

            // The one WaitForSeconds is reused to avoid allocating each loop.
            yield return wfs;
        }
    }

    private IEnumerator DecayWatcherAnger()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.5f);

        while (true)
        {
            if (aggressiveness > 0.0f)
            {
                // Subtracts 0.15 times TimeManager.DeltaTime every half second, floored at 0.
                aggressiveness = Mathf.Max(0.0f, aggressiveness - (aggressivenessDecay * TimeManager.DeltaTime));
            }

            yield return wfs;
        }
    }

    protected override void OnGameTick()
    {
        // Skipped until OnStart has created the list.
        if (activities != null)
        {
            activities.UpdateActivities();
        }
    }

    public static void AddWatchersToLocation(LocationGameEntity location, int count)
    {
        float watcherSetHeight = 0.55f;

        HashSet<NodeGameEntity.Node<Point>> spawnableNodes = NodeGameEntity.GetNodesNew<NetworkNodeGameEntity>().ToHashSet();

        GameObject anchor = LocationGameEntity.CurrentLocation.EntityAnchor;
        for (int i = 0; i < count; i++)
        {
            // Each chosen node is removed, so watchers never share a node. This requires count not
            // to exceed the number of network nodes.
            var node = NumericUtilities.Random(spawnableNodes);
            spawnableNodes.Remove(node);

            Vector3 position = node.Position;
            // The height is fixed at 0.55, replacing the node's own y.
            position.y = watcherSetHeight;

            WatcherGameEntity watcher = EntityManager.GetNewGameEntityForWorld<WatcherGameEntity>(anchor.transform, position);
            watcher.SetCurrentNode(node);
        }
    }
}
