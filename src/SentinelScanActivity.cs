/*
 * Picks a target for the sentinel on each update from the entities it counts as hostile. A
 * sentinel hacked to friendly looks at other sentinels and enemy agents; otherwise it looks at
 * Deadnauts and enemy agents. Candidates must be combat targets within 2.8 units and in direct
 * sight, not only through a doorway. Each one that passes is scored by distance plus health, and
 * the lowest score becomes CurrentTarget, which SentinelAttackEnemiesActivity reads to aim and
 * fire.
 */
using UnityEngine;

using System;
using System.Linq;
using System.Collections.Generic;

public class SentinelScanActivity : Activity<SentinelGameEntity>
{
    /// <summary>
    /// The range of the Sentinel.
    /// </summary>
    private float sentinelRange = -1;

    /// <summary>
    /// Has the Sentinel range been cached?
    /// </summary>
    private bool rangeCached = false;

    /// <summary>
    /// The GameEntities that are visible to the Sentinel.
    /// </summary>
    private HashSet<GameEntity> visibleEntities = new HashSet<GameEntity>();

    /// <summary>
    /// The GameEntities that were previously visible to the Sentinel.
    /// </summary>
    private HashSet<GameEntity> previouslyVisibleEntities = new HashSet<GameEntity>();

    /// <summary>
    /// Creates a new SentinelScanActivity.
    /// </summary>
    public SentinelScanActivity() { }

    /// <summary>
    /// The current target of the Sentinel.
    /// </summary>
    private GameEntity currentTarget;

    /// <summary>
    /// Gets the current target of the Sentinel.
    /// </summary>
    public GameEntity CurrentTarget
    {
        get { return currentTarget; }
    }

    /// <summary>
    /// Checks if the Sentinel can see the specified GameEntity.
    /// </summary>
    public bool CanSee(GameEntity entity)
    {
        return visibleEntities.Contains(entity);
    }

    /// <summary>
    /// Initialises the SentinelScanActivity.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.25f;
        startDelay = 0.1f;
    }

    private Dictionary<GameEntity, float> threats = new Dictionary<GameEntity, float>(64);

    /// <summary>
    /// Updates the SentinelScanActivity.
    /// </summary>
    public override bool OnUpdate(ActivityList<SentinelGameEntity> list, SentinelGameEntity activityTarget, float time, float deltaTime)
    {
        var artifactGameModel = activityTarget.GetGameModel<ArtifactGameModel>();
        var location = LocationGameEntity.CurrentLocation;
        var sentinelUI = activityTarget.GetUserInterfaceObject<SentinelUserInterfaceObject>();

        var enemies = new PooledList<GameEntity>(64);
        bool hacked = artifactGameModel.GetHackState() == HackableStates.FRIENDLY;

        if (hacked)
        {
            enemies.AddRange(EntityManager.GetUncastEntitiesOfType<SentinelGameEntity>());
            enemies.AddRange(EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>());
        }
        else
        {
            enemies.AddRange(EntityManager.GetUncastEntitiesOfType<DeadnautAgentGameEntity>());
            enemies.AddRange(EntityManager.GetUncastEntitiesOfType<EnemyAgentGameEntity>());
        }

        // The range is set to a fixed 2.8 units on the first update and never changes after that.
        if (!rangeCached)
        {
            sentinelRange = 2.8f;
            rangeCached = true;
        }

        // Visibility checks are cached only between this call and DisableCachedVisibilityChecks
        // below, so the two must stay paired around the loop.
        location.EnableCachedVisibilityChecks();

        threats.Clear();

        // previouslyVisibleEntities is only ever added to in this file and never cleared. The
        // alert below therefore sounds the first time each entity is seen while this activity
        // runs, not on each time it reappears.
        previouslyVisibleEntities.UnionWith(visibleEntities);
        visibleEntities.Clear();

        for (int i = 0; i < enemies.Count; i++)
        {
            var enemy = enemies[i];

            if (enemy == activityTarget)
            {
                continue;
            }

            if (!(enemy is Combat.ICombatTarget))
            {
                continue;
            }

            if (hacked)
            {
                // When hacked, other sentinels that are also hacked are left out as targets. Enemy
                // agents are always kept.
                if (enemy is SentinelGameEntity)
                {
                    var sentinel = enemy as IGameEntityHackable;

                    if (sentinel.IsHacked)
                    {
                        continue;
                    }
                }
            }

            var distance = Vector3.Distance(activityTarget.transform.position, enemy.transform.position);

            if (distance > sentinelRange)
            {
                continue;
            }

            bool viaDoorway = false;

            var visible = location.AreWorldPointsVisible(activityTarget.transform.position, enemy.transform.position, out viaDoorway);

            // Sight through a doorway does not count, matching the rule used when picking points
            // to fire at.
            if (visible && !viaDoorway)
            {
                visibleEntities.Add(enemy);

                if (!previouslyVisibleEntities.Contains(enemy))
                {
                    sentinelUI.PlayAlertSound();
                }

                var enemyAsTarget = enemy as Combat.ICombatTarget;
                if (enemyAsTarget != null)
                {
                    // The score adds distance to health, so a lower score means closer and weaker.
                    // For example, an entity 2 units away with 10 health (score 12) is picked over
                    // one 1 unit away with 15 health (score 16).
                    threats.Add(enemy, distance + enemyAsTarget.Health);
                }
                else
                {
                    threats.Add(enemy, distance);
                }
            }
        }

        location.DisableCachedVisibilityChecks();

        if(threats.Count > 0)
        {
            // When scores are equal, the ordering settles the tie by the dictionary's enumeration
            // order.
            currentTarget = threats.OrderBy(x => x.Value).First().Key;
        }
        else
        {
            currentTarget = null;
        }

        // The pooled list is handed back at the end of each update. It must not be used once
        // Dispose has run.
        enemies.Dispose();

        return false;
    }
}
