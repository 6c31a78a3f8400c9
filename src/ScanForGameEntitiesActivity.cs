using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Scans every scannable type each update, building awareness of other agents over time when
/// detection profiles are on, and otherwise marking any visible entity as seen at once.
/// </summary>
public class ScanForGameEntitiesActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// The maximum distance that the Deadnaut can detect a Game Entity including entities detected by the Agent's visual range.
    /// </summary>
    private const float maximumDistance = 10;

    /// <summary>
    /// The divisor applied to the detection rate to produce the awareness score that gets added every second the agent can see an entity.
    /// </summary>
    public const float AwarenessScoreDivisor = 0.008f;

    /// <summary>
    /// The awareness lost per second while an entity is not seen.
    /// </summary>
    private const float awarenessDecay = 0.03f;

    /// <summary>
    /// The Agent being ordered to scan.
    /// </summary>
    private AgentGameEntity agent;

    /// <summary>
    /// The Dictionary of scannable Game Entity types and custom sight range layer masks for each type.
    /// </summary>
    private Dictionary<Type, int> scannableGameEntities = new Dictionary<Type, int>(ReflectionUtilities.TypeComparer.Comparer);

    /// <summary>
    /// An array representation of the keys used in the scannableGameEntities dictionary. May be in a different order.
    /// </summary>
    private System.Type[] scannableGameEntitiesArray;

    /// <summary>
    /// An array representation of the values used in the scannableGameEntities dictionary. May be in a different order.
    /// </summary>
    private int[] gameEntityLayerMaskArray;

    /// <summary>
    /// Whether or not awareness scores are built up over time before other agents are seen.
    /// </summary>
    private bool useAgentDetectionProfiles;

    /// <summary>
    /// The default layer mask used for scannable Game Entities.
    /// </summary>
    private int layerMask = 1 << PhysicsExtensions.Layers.DefaultLayer;

    /// <summary>
    /// The awareness score held for each AgentGameEntity.
    /// </summary>
    private Dictionary<AgentGameEntity, float> awarenessScores = new Dictionary<AgentGameEntity, float>();

    /// <summary>
    /// Creates a new ScanForGameEntitiesActivity.
    /// </summary>
    public ScanForGameEntitiesActivity(bool useDetectionProfiles)
    {
        useAgentDetectionProfiles = useDetectionProfiles;
    }

    /// <summary>
    /// The highest awareness score for a specific type of GameEntity.
    /// </summary>
    public float GetHighestAwarenessScoreForType<T>() where T : GameEntity
    {
        float awareness = 0;

        // Entities removed from the EntityManager are skipped, but their scores stay in the
        // dictionary.
        var scores = awarenessScores.Where(x => x.Key is T && EntityManager.DoesEntityExist(x.Key)).OrderByDescending(x => x.Value);

        // With no matching entity the result stays 0.
        if (scores.Count() > 0)
        {
            awareness = scores.First().Value;
        }

        return awareness;
    }

    /// <summary>
    /// Returns the awareness score for a specific AgentGameEntity.
    /// </summary>
    public float GetAwarenessScoreForAgent(AgentGameEntity entity)
    {
        var awareness = 0f;
        // An agent with no score reports 0 because TryGetValue leaves the default value on a miss.
        awarenessScores.TryGetValue(entity, out awareness);

        return awareness;
    }

    /// <summary>
    /// Adds a Game Entity type to scannable Game Entity list.
    /// </summary>
    public void AddScannableGameEntity<T>(int layer = -1) where T : GameEntity
    {
        var type = typeof(T);

        // A negative layer selects the default layer mask, so -1 means "use the default" rather
        // than "every layer".
        if(layer < 0)
        {
            layer = layerMask;
        }

        // A type added twice keeps its first mask, so a later call cannot change the mask for that
        // type.
        if (!scannableGameEntities.ContainsKey(type))
        {
            scannableGameEntities.Add(type, layer);
        }

        // Before start the arrays are built in OnStart. After start they must be rebuilt, or the
        // new type would never be scanned.
        if (HasStarted)
        {
            UpdateArrays();
        }
    }

    /// <summary>
    /// Creates simple arrays based on the active Game Entities and their custom sight range masks.
    /// </summary>
    private void UpdateArrays()
    {
        scannableGameEntitiesArray = new Type[scannableGameEntities.Count];
        gameEntityLayerMaskArray = new int[scannableGameEntities.Count];

        int index = 0;
        foreach (var kvPair in scannableGameEntities)
        {
            scannableGameEntitiesArray[index] = kvPair.Key;
            gameEntityLayerMaskArray[index] = kvPair.Value;
            index++;
        }
    }

    /// <summary>
    /// Handles initialisation for the ScanForGameEntitiesActivity.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        // Updates run every 0.2 seconds, so deltaTime is about 0.2 per update when the awareness
        // increments are scaled.
        delay = 0.2f;
        startDelay = 0;
    }

    /// <summary>
    /// Handles start for the ScanForGameEntitiesActivity.
    /// </summary>
    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // The agent is cached here, so OnUpdate depends on OnStart having run first.
        agent = activityTarget;
        UpdateArrays();
    }

    /// <summary>
    /// Handles update for the ScanForGameEntitiesActivity.
    /// </summary>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        Vector3 agentPos = agent.transform.position;
        LocationGameEntity location = LocationGameEntity.CurrentLocation;
        LocationUserInterfaceObject locationUserInterfaceObject = location.GetUserInterfaceObject<LocationUserInterfaceObject>();

        float agentVisualRange = activityTarget.GetVisualRange();

        //Cache visibility checks for this update
        location.EnableCachedVisibilityChecks();

        // This loop reads the arrays rather than the dictionary, so AddScannableGameEntity can
        // change the dictionary without breaking an iteration in progress.
        for (int i = 0; i < scannableGameEntitiesArray.Length; i++)
        {
            System.Type type = scannableGameEntitiesArray[i];
            var entities = EntityManager.GetEntitiesOfType(type);

            foreach(GameEntity entity in entities)
            {
                if(entity == agent)
                {
                    continue;
                }

                bool seenGameEntity = false;
                bool seeingForTheFirstTime = false;
                AgentGameEntity entityAsAgent = entity as AgentGameEntity;

                // Alien agents are treated as plain entities, so they never build awareness and
                // are seen as soon as they are visible.
                if (entityAsAgent is AlienAgentGameEntity)
                {
                    entityAsAgent = null;
                }

                //Checks the points of the Game Entity in order until the entity is seen.
                foreach (var point in entity.GetPointsVisibleFrom())
                {
                    // check if close enough to see the point
                    bool viaDoorway = false;

                    bool canSeeEntity = false;
                    bool passesAwarenessThreshold = false;
                    var distance = Vector3.Distance(agentPos, point);
                    // A point out of range is passed over: a door's far side can be out of range
                    // while its near side is in sight. Both the agent's visual range and the 10
                    // unit cap apply.
                    if (distance >= agentVisualRange || distance > maximumDistance)
                    {
                        continue;
                    }
                    else
                    {
                        // check if visible
                        canSeeEntity = location.AreWorldPointsVisible(agentPos, point, out viaDoorway);


                        // A point seen only through a doorway does not count as seen.
                        if (canSeeEntity && !viaDoorway)
                        {
                            // Awareness builds only against agents of a different concrete type.
                            // Agents of the same type count as seen at once.
                            if (useAgentDetectionProfiles && entityAsAgent != null && entityAsAgent.GetType() != agent.GetType())
                            {
                                if(entityAsAgent != null && entityAsAgent.GetGameModel<AgentGameModel>() != null)
                                {
                                    var agentAwareness = 0f;
                                    if(!awarenessScores.TryGetValue(entityAsAgent, out agentAwareness))
                                    {
                                        awarenessScores.Add(entityAsAgent, 0);
                                    }

                                    var detectionThresholds = agent.GetDetectionThreshold();
                                    var detectionRate = AgentGameEntity.GetDetectionRate(detectionThresholds, entityAsAgent);

                                    // The rate is divided by 0.008. For example, a rate of 0.001
                                    // over 0.2 s gives 0.125 × 0.2 = 0.025 awareness.
                                    var awarenessIncrement = (detectionRate / AwarenessScoreDivisor) * deltaTime;

                                    // Within 0.25 units the gain is boosted: 2.5× at distance 0,
                                    // falling to 1× at 0.25.
                                    if(distance <= 0.25f)
                                    {
                                        awarenessIncrement *= Mathf.Lerp(2.5f, 1, distance / 0.25f);
                                    }

                                    //Is entity easier to detect if they are moving.
                                    if (entityAsAgent.IsMoving)
                                    {
                                        awarenessIncrement *= 1.25f;
                                    }

                                    // Awareness is capped at 1, and 0.9 or more counts as
                                    // detected.
                                    agentAwareness = Mathf.Min(1, agentAwareness + awarenessIncrement);

                                    awarenessScores[entityAsAgent] = agentAwareness;

                                    if (agentAwareness >= 0.9f)
                                    {
                                        passesAwarenessThreshold = true;
                                    }
                                    else
                                    {
                                        passesAwarenessThreshold = false;
                                    }

                                    //Played to help player with detection rate of enemies.
                                    if (!passesAwarenessThreshold && agentAwareness >= 0.1f && activityTarget is DeadnautAgentGameEntity && entityAsAgent is EnemyAgentGameEntity)
                                    {
                                        // Between 0.1 and 0.9 awareness, a Deadnaut scanning an
                                        // enemy gets a pulse that grows stronger and faster as
                                        // awareness rises.
                                        locationUserInterfaceObject.PlayAgentBriefPulse(activityTarget, entityAsAgent, Mathf.Lerp(0.25f, 0.85f, agentAwareness), Mathf.Lerp(0.5f, 0.1f, agentAwareness), false);
                                    }
                                    //Played when the Agent has become aware of the entityAsAgnet.
                                    else if (passesAwarenessThreshold && activityTarget is DeadnautAgentGameEntity)
                                    {
                                        //Other Deadnauts can be warned if one Deadnaut is confident in seeing an enemy.
                                        var otherDeadnauts = EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>();
                                        // Every Deadnaut is told about the enemy, whatever its
                                        // distance. The scanning Deadnaut marks it seen through
                                        // its own call below.
                                        foreach(DeadnautAgentGameEntity otherDeadnaut in otherDeadnauts)
                                        {
                                            var otherDeadnauScanAwareness = otherDeadnaut.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();

                                            if(otherDeadnauScanAwareness != null)
                                            {
                                                otherDeadnauScanAwareness.MakeAwareOfEntityImmediately(entityAsAgent);
                                            }

                                            if (otherDeadnaut != activityTarget)
                                            {
                                                otherDeadnaut.SeeGameEntity(entity, -1, GameEntity.SeenStates.Full);
                                            }
                                        }
                                    }
                                    else if(passesAwarenessThreshold && activityTarget is EnemyAgentGameEntity)
                                    {
                                        var enemies = EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>();
                                        foreach (EnemyAgentGameEntity enemy in enemies)
                                        {
                                            //Range of influence for enemies.
                                            if(Vector3.Distance(enemy.transform.position, activityTarget.transform.position) <= 5f)
                                            {
                                                var otherEnemyScanAwareness = enemy.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                                                // Other enemies are alerted only when they are
                                                // within 5 units of the spotter and have line of
                                                // sight to the target.
                                                if (otherEnemyScanAwareness != null && location.AreWorldPointsVisible(enemy.transform.position, entity.transform.position, out viaDoorway))
                                                {
                                                    otherEnemyScanAwareness.MakeAwareOfEntityImmediately(entityAsAgent);
                                                    enemy.SeeGameEntity(entity, -1, GameEntity.SeenStates.Full);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                passesAwarenessThreshold = true;
                            }

                            if (passesAwarenessThreshold)
                            {
                                seeingForTheFirstTime = agent.SeeGameEntity(entity, -1, GameEntity.SeenStates.Full);
                                seenGameEntity = true;

                                if (activityTarget is EnemyAgentGameEntity && entity is DeadnautAgentGameEntity)
                                {
                                    var enemyInterface = activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>();
                                    enemyInterface.PlayAlertSound();
                                }
                                // Once the entity is seen, its remaining points are skipped.
                                break;
                            }
                        }
                    }
                }

                if (!seenGameEntity)
                {
                    // Any entity not seen this update is unseen at once, even if its awareness is
                    // still high.
                    agent.UnSeeGameEntity(entity);

                    //Awareness decays slowly while the entity is not seen.
                    float awarenessScore;
                    if (useAgentDetectionProfiles && entityAsAgent != null && awarenessScores.TryGetValue(entityAsAgent, out awarenessScore))
                    {
                        // Awareness decays by 0.03 per second, floored at 0. For example, a full
                        // score takes about 33 seconds unseen to reach 0.
                        awarenessScores[entityAsAgent] = Mathf.Max(0, awarenessScore - awarenessDecay * deltaTime);
                    }
                }
                else if(seenGameEntity && seeingForTheFirstTime)
                {
                    //If the scanning agent is a deadnaut and a non-deadnaut just became visible, the deadnaut should react.
                    DeadnautAgentGameEntity deadnaut = activityTarget as DeadnautAgentGameEntity;

                    if (deadnaut != null && !(entity is DeadnautAgentGameEntity))
                    {
                        var reactToEnemiesActivity = list.GetPerformingActivity<ReactToEnemiesActivity>();
                        // This assumes a ReactToEnemiesActivity is running in the same list.
                        if (reactToEnemiesActivity.IsEnemy(deadnaut, entity))
                        {
                            deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.THREAT_DETECTED, entity);
                        }
                    }
                }
            }
        }

        //Disable cache for this update.
        location.DisableCachedVisibilityChecks();

        return false;
    }

    /// <summary>
    /// Sets awareness to 1 whether or not a score existed. It does nothing when detection profiles
    /// are off.
    /// </summary>
    public void MakeAwareOfEntityImmediately(AgentGameEntity entity)
    {
        if (useAgentDetectionProfiles)
        {
            awarenessScores.Remove(entity);
            awarenessScores.Add(entity, 1);
        }
    }

    /// <summary>
    /// Adds to the current awareness (capped at 1) and returns true once the total reaches 0.9. It
    /// always returns false when detection profiles are off.
    /// </summary>
    public bool MakeAwareOfEntity(AgentGameEntity entity, float awareness)
    {
        if (useAgentDetectionProfiles)
        {
            var currentAwareness = 0f;
            awarenessScores.TryGetValue(entity, out currentAwareness);

            awarenessScores.Remove(entity);
            currentAwareness = Mathf.Min(1, currentAwareness + awareness);
            awarenessScores.Add(entity, currentAwareness);

            if (currentAwareness >= 0.9f)
            {
                return true;
            }
        }

        return false;
    }
}
