/*
 * Chooses and starts the agent's combat response on each update, but only while it holds no
 * unfinished attack activity. It gathers visible combat targets and orders them by threat
 * assessment. For melee enemy agents, it first drops targets already engaged by more than four
 * melee enemies. A remembered preferred target and a memory target are moved to the front. The
 * first target that passes the filters and is in range starts an AttackActivity under ShootFirst,
 * or under ReturnFire when that target attacks this agent. Failing that, an enemy agent leaps at
 * or closes on the nearest out-of-range candidate, and with CallsForHelp, idle enemies in its
 * partition are sent after the same target.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using Combat;

public class ReactToEnemiesActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// Exact runtime types treated as enemies; AddEnemyType skips a type that is already present.
    /// </summary>
    private HashList<System.Type> enemyAgentTypes = new HashList<System.Type>();
    /// <summary>
    /// Reused buffer refilled by GetVisibleGameEntities on each scan.
    /// </summary>
    private List<GameEntity> visibleEntities = new List<GameEntity>(32);
    /// <summary>
    /// While this is set and not finished, no new target is chosen; it is also written from other
    /// agents through SetAttackActivityForAgent.
    /// </summary>
    private Activity<AgentGameEntity> currentAttackActivity;
    /// <summary>
    /// A target is excluded only when its count is above this, so a count of 5 excludes it and a
    /// count of 4 does not.
    /// </summary>
    private const int maxEngagements = 4;

    public ReactToEnemiesActivity() : base()
    {

    }

    public Activity<AgentGameEntity> CurrentAttackActivity
    {
        get { return currentAttackActivity; }
    }

    public void AddEnemyType<T>()
            where T : GameEntity, ICombatTarget
    {
        var type = typeof(T);
        if (!enemyAgentTypes.Contains(type))
        {
            enemyAgentTypes.Add(type);
        }
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.1f;
        startDelay = 0f;
    }

    /// <summary>
    /// Static, so it is shared by every instance; it is cleared and rebuilt on each melee-enemy
    /// scan, so its contents only hold within one update.
    /// </summary>
    private static Dictionary<ICombatTarget, int> targetEngagements = new Dictionary<ICombatTarget, int>(64);

    /// <summary>
    /// Returns false on every path.
    /// </summary>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        var agentAttacker = activityTarget as ICombatAttacker;
        if (agentAttacker == null)
        {
            return false;
        }

        if (agentAttacker.GetAttack() == null)
        {
            return false;
        }

        var attackerReactionRule = agentAttacker.CurrentAttackReactionRule;
        if (attackerReactionRule == AttackerReactionRules.Passive)
        {
            return false;
        }

        // A finished activity is cleared here so the same update can immediately pick a new
        // target.
        if (currentAttackActivity != null && currentAttackActivity.HasFinished)
        {
            currentAttackActivity = null;
        }
        
        if (currentAttackActivity == null)
        {
            activityTarget.GetVisibleGameEntities(visibleEntities);

            // Convert to pooled hash set
            var validTargets = new PooledHashSet<ICombatTarget>(visibleEntities.OfType<ICombatTarget>());
            // Engagement limiting applies only to enemy agents whose attack is melee.
            if (activityTarget is EnemyAgentGameEntity && agentAttacker.GetAttack().IsMelee)
            {
                // Get all other valid Enemy attackers.
                var otherEnemyAttackers = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity));
                var currentlyValidTargets = new PooledList<ICombatTarget>(32);
                foreach (ICombatAttacker otherEnemyAttacker in otherEnemyAttackers)
                {
                    // Skip non-melee attackers or attackers without a current target.
                    ICombatTarget otherTarget = null;
                    // Only melee attackers that have a current target are counted; the loop does
                    // not skip this agent, so its own current target counts too.
                    if (otherEnemyAttacker.GetAttack() != null && otherEnemyAttacker.GetAttack().IsMelee)
                    {
                        otherEnemyAttacker.GetCurrentTarget(out otherTarget);
                    }
                    
                    if (otherTarget == null)
                    {
                        continue;
                    }

                    currentlyValidTargets.Add(otherTarget);
                }

                // Count per target, e.g. three melee enemies targeting one agent give it a count
                // of 3.
                targetEngagements.Clear();
                foreach (var target in currentlyValidTargets)
                {
                    if(target == null)
                    {
                        continue;
                    }
                    // Add engagements.
                    if (!targetEngagements.ContainsKey(target))
                    {
                        targetEngagements.Add(target, 0);
                    }
                    targetEngagements[target]++;
                }
                currentlyValidTargets.Dispose();

                // If any engagements are above the maximum, then
                // remove from the valid target list for THIS attacker.
                foreach (var potentialTarget in validTargets.ToArray())
                {
                    var engagementCount = 0;
                    if(targetEngagements.TryGetValue(potentialTarget, out engagementCount))
                    {
                        if (engagementCount > maxEngagements)
                        {
                            validTargets.Remove(potentialTarget);
                        }
                    }
                }
            }

            // Ascending threat assessment, so lower values come first; the query is lazy over
            // validTargets and is read into priorityTargets before validTargets is disposed.
            var orderedDangerousTargets = validTargets.OrderBy(x => agentAttacker.GetThreatAssessment(x));

            ICombatTarget attackerAsTarget = null;
            IEnumerable<ICombatTarget> attackers = null;
            // Under ReturnFire, the entities currently attacking this agent are gathered, so only
            // they can start an attack.
            if (attackerReactionRule == AttackerReactionRules.ReturnFire)
            {
                attackerAsTarget = activityTarget as ICombatTarget;
                if (attackerAsTarget != null)
                {
                    attackers = attackerAsTarget.Attackers.OfType<ICombatTarget>().OrderBy(x => agentAttacker.GetThreatAssessment(x));
                }
            }

            ICombatTarget firstTargetInRange = null;
            ICombatTarget firstNonReachableTarget = null;
            float firstNonReachableTargetDistance = 0f;

            PooledList<ICombatTarget> priorityTargets;
            var hasPreferredTarget = false;
            var preferredTargetActivity = list.GetPerformingActivity<RememberPreferredCombatTargetActivity>();
            // While confused, any preferred target is ignored.
            if (list.IsPerformingActivity<CriticalEffectConfusionActivity>())
            {
                preferredTargetActivity = null;
            }

            // The preferred target goes first, with the remaining targets following without it;
            // hasPreferredTarget also relaxes the hostility check for every target in the loop.
            if (preferredTargetActivity != null && preferredTargetActivity.PreferredTarget != null)
            {
                priorityTargets = new PooledList<ICombatTarget>(32);
                priorityTargets.Add(preferredTargetActivity.PreferredTarget);
                priorityTargets.AddRange(orderedDangerousTargets.Where(x => x != preferredTargetActivity.PreferredTarget));
                hasPreferredTarget = true;
            } else
            {
                priorityTargets = new PooledList<ICombatTarget>(orderedDangerousTargets);
            }

            // Add memory target if exists.
            if (activityTarget is EnemyAgentGameEntity)
            {
                // The memory target is placed ahead of everything, including any preferred target.
                var memoryActivity = list.GetPerformingActivity<MemoryActivity>();
                if (memoryActivity != null && memoryActivity.IntendedCombatTarget != null)
                {
                    var memoryTargetList = new PooledList<ICombatTarget>(32);
                    memoryTargetList.Add(memoryActivity.IntendedCombatTarget);
                    memoryTargetList.AddRange(priorityTargets);
                    priorityTargets.Clear();
                    priorityTargets.AddRange(memoryTargetList);
                    memoryTargetList.Dispose();
                }
            }

            // Safe to dispose now because both branches above have already copied the ordered
            // targets into priorityTargets.
            validTargets.Dispose();
            foreach (var target in priorityTargets)
            {
                if(target == null)
                {
                    continue;
                }
                if (!target.IsValidTarget)
                {
                    continue;
                }

                var isTargetHostile = target.IsHostileToAttacker(agentAttacker);
                // Non-hostile targets are skipped unless a preferred target exists.
                if (!isTargetHostile && !hasPreferredTarget)
                {
                    continue;
                }

                // Every target except the preferred one must still be an enemy type, or an entity
                // that confusion has turned into an enemy.
                if ((!hasPreferredTarget || target != preferredTargetActivity.PreferredTarget) && !IsEnemy(target, list))
                {
                    continue;
                }

                if (!agentAttacker.IsSafeToAttack(target))
                {
                    continue;
                }
                
                // Line-of-sight checks apply only to these two attacker types; other attackers go
                // straight to the range check.
                if (agentAttacker is DeadnautAgentGameEntity || agentAttacker is EnemyAgentGameEntity)
                {
                    // Ignore this because we'll need this for the Zero-G Fire to target the door.
                    // We will check for the actual target's position using a range.
                    if (target is DoorGameEntity)
                    {
                        // A door passes if any of its visible-from points is seen from the
                        // attacker with nothing blocking it.
                        var doorTarget = target as DoorGameEntity;
                        var targetPoints = doorTarget.GetPointsVisibleFrom();
                        var hasALineOfSight = false;
                        for (int i = 0; i < targetPoints.Length; i++)
                        {
                            var doorBlocked = true;
                            var targetCanBeSeen = LocationGameEntity.CurrentLocation.AreWorldPointsVisible(agentAttacker.Position, targetPoints[i], out doorBlocked);
                            if (targetCanBeSeen && !doorBlocked)
                            {
                                hasALineOfSight = true;
                                break;
                            }
                        }

                        if (!hasALineOfSight)
                        {
                            continue;
                        }
                    } else
                    {
                        var lineOfSightIsBlocked = false;
                        var targetCanBeSeen = LocationGameEntity.CurrentLocation.AreWorldPointsVisible(agentAttacker.Position, target.Position, out lineOfSightIsBlocked);
                        if (!targetCanBeSeen || lineOfSightIsBlocked)
                        {
                            continue;
                        }
                    }
                    
                }
                

                var distance = 0f;
                // Out-of-range targets are remembered by smallest distance, e.g. candidates at 5
                // then 3 leave the one at 3.
                if (!agentAttacker.IsInRange(target, out distance))
                {
                    if (firstNonReachableTarget == null || distance < firstNonReachableTargetDistance)
                    {
                        firstNonReachableTarget = target;
                        firstNonReachableTargetDistance = distance;
                    }
                    continue;
                } else
                {
                    // The list is in priority order, so breaking here takes the highest-priority
                    // target in range; under other rules, targets in range are passed over.
                    if (attackerReactionRule == AttackerReactionRules.ShootFirst)
                    {
                        firstTargetInRange = target;
                        break;
                    } else if (attackerReactionRule == AttackerReactionRules.ReturnFire &&
                               attackerAsTarget != null && attackers.Contains(target))
                    {
                        firstTargetInRange = target;
                        break;
                    }
                }
            }
            priorityTargets.Dispose();

            // If enemy - close on engaged target if too far away.
            var enemyCapabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>();
            var startedAttack = false;
            ICombatTarget closestEnemyAttackTarget = null;
            // A target in range always wins over closing on an unreachable one.
            if (firstTargetInRange != null)
            {
                currentAttackActivity = new AttackActivity(firstTargetInRange);
                list.Add(currentAttackActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                closestEnemyAttackTarget = firstTargetInRange;
                startedAttack = true;

            } else if (firstNonReachableTarget != null && activityTarget is EnemyAgentGameEntity && !hasPreferredTarget)
            {
                var startedCloseOnAttack = true;

                // A leap is tried only when the capabilities allow it and the leap check passes;
                // otherwise the agent falls back to closing in.
                if (enemyCapabilities != null && enemyCapabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CanLeap])
                {
                    if (LeapAtEnemyActivity.CanLeapAtTarget(agentAttacker, agentAttacker.Position, firstNonReachableTarget.Position, 0.35f, 1f))
                    {
                        currentAttackActivity = new LeapAtEnemyActivity(firstNonReachableTarget.Position);
                        list.Add(currentAttackActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                        startedCloseOnAttack = false;
                        closestEnemyAttackTarget = firstNonReachableTarget;
                        startedAttack = true;

                        // Add an intended target for the AI here.
                        var memoryActivity = list.GetPerformingActivity<MemoryActivity>();
                        if (memoryActivity != null)
                        {
                            // Recording the target in memory puts it first on the next scan.
                            memoryActivity.IntendedCombatTarget = firstNonReachableTarget;
                        }
                    }
                }
                
                if (startedCloseOnAttack)
                {
                    // Closing on the target is added at priority 1, whereas attack and leap are
                    // added at priority 0.
                    currentAttackActivity = new CloseOnEnemyActivity(firstNonReachableTarget, false);
                    list.Add(currentAttackActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                    closestEnemyAttackTarget = firstNonReachableTarget;
                    startedAttack = true;
                }
            }

            // If the enemy called for help AND closing on the exact same enemy,
            // then help by sending agents to flank the enemy (so they're closer to the front of partition).
            if (startedAttack && closestEnemyAttackTarget != null && enemyCapabilities != null && enemyCapabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CallsForHelp])
            {
                // Help is sent only from a known partition and only to enemies standing in the
                // same one.
                var partition = activityTarget.OccupiedPartition;
                if (partition != null)
                {
                    var otherEnemies = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>();
                    foreach (var otherEnemy in otherEnemies)
                    {
                        if (otherEnemy == activityTarget)
                        {
                            continue;
                        }

                        // Must share the same partition as the original enemy.
                        if (otherEnemy.OccupiedPartition != partition)
                        {
                            continue;
                        }

                        // If the other enemy is doing one of these Attack activities, do not interrupt.
                        if (otherEnemy.Activities.IsPerformingActivity<AttackActivity>() ||
                            otherEnemy.Activities.IsPerformingActivity<CloseOnEnemyActivity>() ||
                            otherEnemy.Activities.IsPerformingActivity<LeapAtEnemyActivity>())
                        {
                            continue;
                        }

                        // Check if more than the maximum number of enemies are engaged on the same target.
                        // If so, do not assign extra help to this target.
                        var engagementCount = 0;
                        // Counts the other enemies, excluding this agent, whose current target is
                        // the engaged target; the count is recomputed for each helper candidate
                        // and does not check for melee attacks.
                        var otherEnemyAttackers = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity));
                        foreach (ICombatAttacker otherEnemyAttacker in otherEnemyAttackers)
                        {
                            if (otherEnemyAttacker == activityTarget)
                            {
                                continue;
                            }

                            otherEnemyAttacker.GetCurrentTarget(out ICombatTarget otherTarget);
                            if (otherTarget == closestEnemyAttackTarget)
                            {
                                engagementCount++;
                            }

                        }

                        if (engagementCount > maxEngagements)
                        {
                            continue;
                        }

                        // The helper closes on the same target, and its own ReactToEnemiesActivity
                        // is marked busy so it keeps this task until it finishes.
                        var preventPileUp = new CloseOnEnemyActivity(closestEnemyAttackTarget, false);
                        otherEnemy.Activities.Add(preventPileUp, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                        // Pass this attack activity as being performed by the agent.
                        SetAttackActivityForAgent(otherEnemy, preventPileUp);

                        // Also make them aware of the player.
                        // This way they don't immediately bounce back to their starting node
                        // Just so they can see the player, well, then move towards the player that same turn.
                        var scanActivity = otherEnemy.Activities.GetPerformingActivity<ScanForGameEntitiesActivity>();
                        // Only agents can be made aware; for any other target, the cast yields
                        // null and nothing is passed.
                        scanActivity?.MakeAwareOfEntityImmediately(closestEnemyAttackTarget as AgentGameEntity);
                    }
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Writes the private field of another agent's instance; nothing happens if that agent has no
    /// ReactToEnemiesActivity.
    /// </summary>
    public static void SetAttackActivityForAgent(AgentGameEntity agentEntity, Activity<AgentGameEntity> activity)
    {
        var reactToEnemyActivity = agentEntity.Activities.GetPerformingActivity<ReactToEnemiesActivity>();
        if (reactToEnemyActivity != null)
        {
            reactToEnemyActivity.currentAttackActivity = activity;
        }
    }

    /// <summary>
    /// When confusion marks the entity as an enemy, that takes precedence over the type list.
    /// </summary>
    public bool IsEnemy(ICombatTarget entity, ActivityList<AgentGameEntity> list)
    {
        if (list != null)
        {
            var confusionActivity = list.GetPerformingActivity<CriticalEffectConfusionActivity>();
            if (confusionActivity != null && confusionActivity.IsNowEnemy(entity))
            {
                // Enemy is now a enemy!
                return true;
            }
        }

        // Matches the exact runtime type, so subclasses of a registered type do not count.
        return enemyAgentTypes.Contains(entity.GetType());
    }

    /// <summary>
    /// Returns false for non-combat targets; an attacker that is not an ICombatAttacker is treated
    /// as hostile, and confusion is never consulted because the list passed on is null.
    /// </summary>
    public bool IsEnemy(GameEntity attackerEntity, GameEntity targetEntity)
    {
        var targetEntityAsCombatTarget = targetEntity as ICombatTarget;
        if (targetEntityAsCombatTarget == null)
        {
            return false;
        }
        var targetIsHostileToAttacker = true;
        var attackerEntityAsCombatAttacker = attackerEntity as ICombatAttacker;

        if (attackerEntityAsCombatAttacker != null)
        {
            targetIsHostileToAttacker = targetEntityAsCombatTarget.IsHostileToAttacker(attackerEntityAsCombatAttacker);
        }
        return targetIsHostileToAttacker && IsEnemy(targetEntityAsCombatTarget, null);
    }
}
