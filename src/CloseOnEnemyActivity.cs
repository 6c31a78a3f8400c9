/*
 * Keeps an agent chasing one combat target until it can hand off to a leap or an attack. OnStart
 * stores the attacker and the target's last seen model position and queues the first move. Each
 * OnUpdate then checks, in order, for cancel, lost sight, a leap chance for enemies and weapon
 * range. It either queues the follow-up activity and ends, or refreshes the chase move.
 */
using UnityEngine;
using Combat;

/// <summary>
/// Agent pursues enemy in order to keep within weapon range, then triggers an attack
/// </summary>
public class CloseOnEnemyActivity : Activity<AgentGameEntity>
{
    private ICombatAttacker attacker;
    private ICombatTarget target;
    /// <summary>
    /// Model-space target position, refreshed only while there is line of sight; AI agents that
    /// lose sight walk to it.
    /// </summary>
    private Point lastTargetPoint;
    private LocationGameEntity location;
    /// <summary>
    /// The MoveActivity this activity queued last; comparing it with the list's performing move is
    /// how a player override is spotted.
    /// </summary>
    private MoveActivity aiMoveActivity;
 
    private bool isPlayerControlled;
    private bool isAdjustingPosition;
    /// <summary>
    /// Earliest time the chase move may be rebuilt; starting at 0 lets the call in OnStart queue a
    /// move at once.
    /// </summary>
    private float nextPositionCheck = 0f;

    public CloseOnEnemyActivity(ICombatTarget enemy, bool playerControlled = false)
    {
        target = enemy;
        isPlayerControlled = playerControlled;
    }

    public ICombatTarget Target
    {
        get
        {
            return target;
        }
    }

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0.0f;
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // An invalid target is dropped here so the first OnUpdate sees null and ends the activity.
        if(!target.IsValidTarget)
        {
            target = null;
            return;
        }

        location = LocationGameEntity.CurrentLocation;
        lastTargetPoint = location.WorldToModelPosition(target.Position);
        // The cast throws InvalidCastException if the agent does not implement ICombatAttacker.
        attacker = (ICombatAttacker)activityTarget;

        UpdateMoveActivity(true, list, time, false);

    }

    #endregion

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        //cancelled or actually successfully attacked
        if(target == null)
        {
            return true;
        }

        //target is dead
        if(!target.IsValidTarget)
        {
            return true;
        }

        //for now, players are permitted to cancel
        if (isPlayerControlled && aiMoveActivity != null && aiMoveActivity != list.GetPerformingActivity<MoveActivity>())
        {
            // Player-controlled chases end once the performing MoveActivity is no longer the one
            // this activity queued.
            return true;
        }

        //ignore for now
        if (list.IsPerformingActivity<LeapAtEnemyActivity>())
        {
            // While a leap or drag runs, the chase stays alive but does nothing this tick.
            return false;
        }

        //ignore for now
        if (list.IsPerformingActivity<DragTargetActivity>())
        {
            return false;
        }

        bool hasLineOfSight = attacker.HasLineOfSight(target);

        if (hasLineOfSight)
        {
            lastTargetPoint = location.WorldToModelPosition(target.Position);
        }

        //make sure the enemy hasnt gone too far away and line of sight is obscured
        if(!hasLineOfSight && !isPlayerControlled)
        {
            //move towards enemy
            list.RemoveAllActivitiesOfType<MoveActivity>(0);
            // AI agent lost sight: moves are cleared, a move to the last seen point and a
            // HuntForEnemiesActivity for the target's type are queued, and the chase ends.
            Vector3 worldPosition = location.ModelToWorldPosition(lastTargetPoint);
            MoveActivity moveToPosition = new MoveActivity(worldPosition);
            list.Add(moveToPosition, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);


            //do a room search on that location
            var huntEnemyActivity = new HuntForEnemiesActivity(worldPosition, target.GetType());
            list.Add(huntEnemyActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

            return true;
        }

        //leap at the target if far away and able
        if(activityTarget is EnemyAgentGameEntity)
        {
            //enemy agents have additional capabilities
            EnemyCapabilitiesActivity capabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>();

            if (capabilities != null)
            {
                // Leaping needs both the CanLeap capability and a passing CanLeapAtTarget. The
                // memory then records the intended target, and the leap is registered as the
                // agent's attack.
                if (capabilities[EnemyCapabilitiesActivity.EnemyCapabilities.CanLeap] && LeapAtEnemyActivity.CanLeapAtTarget(activityTarget as ICombatAttacker, activityTarget.transform.position, target.Position, 0.35f, 1f))
                {
                    list.RemoveAllActivitiesOfType<MoveActivity>();

                    MemoryActivity memory = list.GetPerformingActivity<MemoryActivity>();

                    if (memory != null)
                    {
                        memory.IntendedCombatTarget = target;
                    }

                    LeapAtEnemyActivity leapAttackActivity = new LeapAtEnemyActivity(target.Position);
                    list.Add(leapAttackActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                    ReactToEnemiesActivity.SetAttackActivityForAgent(activityTarget, leapAttackActivity);
                    return true;
                }
            }
        }

        //do an attack when in range
        if (CheckTargetDistance() && hasLineOfSight)
        {
            // Same hand-off as the leap but to an AttackActivity. Without sight no attack is
            // queued even in range, so player-controlled agents keep closing in.
            list.RemoveAllActivitiesOfType<MoveActivity>();

            MemoryActivity memory = list.GetPerformingActivity<MemoryActivity>();

            if (memory != null)
            {
                memory.IntendedCombatTarget = target;
            }

            AttackActivity atkActivity = new AttackActivity(target);
            list.Add(atkActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
            ReactToEnemiesActivity.SetAttackActivityForAgent(activityTarget, atkActivity);

            return true;
        }        

        // No hand-off this tick, so the move toward the target's current position is refreshed.
        UpdateMoveActivity(false, list, time, false);

        return false;
    }

    #endregion

    private bool CheckTargetDistance()
    {
        float distance = 0f;

        // The distance output is discarded; only the range result matters.
        if (attacker.IsInRange(target, out distance))
        {
            return true;
        }

        return false;
    }

    private void UpdateMoveActivity(bool forceUpdate, ActivityList<AgentGameEntity> list, float time, bool useCurrentPosition)
    {
        if (time >= nextPositionCheck)
        {
            //target has moved on, update
            Vector3 worldPosition;

            // Destination is 0.1 units from the target on the attacker's side. For example, an
            // attacker at (5,0,0) and a target at the origin give (0.1,0,0). If both share a
            // position, the normalised vector is zero and the destination is the target itself.
            Vector3 vector = (attacker.Position - target.Position).normalized;
            worldPosition = target.Position + (vector * 0.1f);

            if (useCurrentPosition)
            {
                worldPosition = attacker.Position;
            }

            MoveActivity moveActivity = new MoveActivity(worldPosition, true);

            list.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
            aiMoveActivity = moveActivity;

            // Throttles rebuilding to once per 0.1 seconds.
            nextPositionCheck = time + 0.1f;
        }
    }
}
