/*
 * Runs one combat encounter between the owning agent and a target: the encounter is created and
 * engaged at start, advanced every update until it stops running, and its last resolution state
 * then picks follow-up activities. While it runs, an enemy that lands a melee hit may abandon the
 * fight to drag the target elsewhere, if the target fails a dodge roll and has no shield, primary
 * melee weapon or field. lastEncounterState and lastVisibleTargetPosition carry data from OnUpdate
 * to OnEnd.
 */
using System;
using UnityEngine;
using Combat;

public class AttackActivity : Activity<AgentGameEntity>
{
    // Private Fields
    private ICombatAttacker attacker;
    private ICombatTarget target;

    /// <summary>
    /// Written by each encounter update and read by OnEnd; Ongoing matches none of OnEnd's cases.
    /// </summary>
    private Encounter.EncounterResolutionStates lastEncounterState = Encounter.EncounterResolutionStates.Ongoing;
    private Encounter.EncounterActions lastEncounterAction = Encounter.EncounterActions.None;

    /// <summary>
    /// Refreshed each update while the encounter runs, so after a lost line of sight it holds the
    /// target's last seen position.
    /// </summary>
    private Vector3 lastVisibleTargetPosition;

    private Encounter activeEncounter;

    public AttackActivity(ICombatTarget attackTarget)
    {
        this.target = attackTarget;
    }

    public ICombatTarget Target
    { get { return this.target; } }

	public override void OnInitialisation (out bool blocking, out float delay, out float startDelay)
	{
		blocking = false; delay = 0f; startDelay = 0f;
	}

	public override void OnStart (ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
	{
        // The cast goes through object so the compiler accepts converting the agent to the
        // interface; it throws if the agent does not implement ICombatAttacker.
        this.attacker = (ICombatAttacker)(object)activityTarget;

        this.activeEncounter = new DefaultEncounter();
        this.activeEncounter.SetCombatants(attacker, this.target);

        if (this.attacker is DeadnautAgentGameEntity && this.target is EnemyAgentGameEntity)
        {
            DeadnautAgentGameEntity d = this.attacker as DeadnautAgentGameEntity;
            d.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.TARGET_ACQUIRED, this.target as EnemyAgentGameEntity);
        }

        this.activeEncounter.Engage();
    }

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Update!
        this.activeEncounter.Update(deltaTime, out this.lastEncounterState, out this.lastEncounterAction);

        if (!this.activeEncounter.IsEncounterRunning) return true;

        this.lastVisibleTargetPosition = this.target.Position;

        /// Intelligent Enemy - maybe teleport away from doom!
        if (this.lastEncounterAction == Encounter.EncounterActions.DidMeleeAttack && activityTarget is EnemyAgentGameEntity && this.target is AgentGameEntity)
        {
            AgentGameEntity targetAsAgent = this.target as AgentGameEntity;
            var shieldEquipped = targetAsAgent.GetEquippedShield();
            // The dodge value is read as a percentage: 25 becomes 0.25, so a roll above 0.25,
            // about three times in four, fails the dodge.
            float dodgePercentage = (float)targetAsAgent.GetDodgeForDefense() / 100f;
            bool failedDodgeRoll = UnityEngine.Random.Range(0f, 1f) > dodgePercentage;

            // Shields prevent the drag/teleport behavior, and so do field projectors and primary weapons!
            bool hasPrimaryWeapon = false;
            var bestMeleeWeapon = targetAsAgent.GetBestMeleeWeapon();
            if (bestMeleeWeapon != null && bestMeleeWeapon.EquippableTypes != null)
            {
                hasPrimaryWeapon = bestMeleeWeapon.EquippableTypes.Contains(ArtifactTemplateManager.EquipTypes.PRIMARY);
            }
            bool hasFieldProjector = CastFieldsActivity.IsEntityFielded (target as AgentGameEntity);

            // All four must hold: a primary melee weapon, a shield, a field or a passed dodge each
            // leaves the attack running.
            if (!hasPrimaryWeapon && failedDodgeRoll && shieldEquipped == null && !hasFieldProjector)
            {
                // If the enemy 'drags away' or similar, break off the attack to drag elsewhere...
                var enemyCapabilities = list.GetPerformingActivity<EnemyCapabilitiesActivity>(-1);
                // Needs the DragsAway capability from a performing EnemyCapabilitiesActivity and
                // no drag already underway, so repeated hits do not stack drags.
                if (enemyCapabilities != null && enemyCapabilities[EnemyCapabilitiesActivity.EnemyCapabilities.DragsAway] && !list.IsPerformingActivity<DragTargetActivity>(-1))
                {
                    // Preempt the teleport / dragging around!
                    lastEncounterState = Encounter.EncounterResolutionStates.Ongoing;

                    // Trigger the capability!
                    DragTargetActivity dragToNewLocation = new DragTargetActivity(this.target);
                    list.Add(dragToNewLocation, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Only LostLineOfSight and OutOfAttackRange produce follow-ups; any other resolution state
    /// ends the attack with no reaction.
    /// </summary>
    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Post encounter...
        if (activityTarget is DeadnautAgentGameEntity)
        {
            DeadnautAgentGameEntity agent = activityTarget as DeadnautAgentGameEntity;

            switch (this.lastEncounterState)
            {
                case Encounter.EncounterResolutionStates.OutOfAttackRange:
                case Encounter.EncounterResolutionStates.LostLineOfSight:
                    {
                        agent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.TARGET_LOST, this.target as GameEntity);
                        break;
                    }
            }
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            switch (this.lastEncounterState)
            {
                case Encounter.EncounterResolutionStates.LostLineOfSight:
                    {
                        // The enemy walks to where the target was last seen, on lane 0, and hunts
                        // from there on lane 1, passing its own type.
                        MoveActivity moveTowardsLastPosition = new MoveActivity(this.lastVisibleTargetPosition, false, 1f, false);
                        list.Add(moveTowardsLastPosition, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

                        HuntForEnemiesActivity huntAggressor = new HuntForEnemiesActivity(this.lastVisibleTargetPosition, activityTarget.GetType());

                        list.Add(huntAggressor, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);

                        break;
                    }
                case Encounter.EncounterResolutionStates.OutOfAttackRange:
                    {
                        // Out of range but still known, the enemy closes on the same target on
                        // lane 1.
                        CloseOnEnemyActivity closeOnTarget = new CloseOnEnemyActivity(this.target, false);
                        list.Add(closeOnTarget, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 0);
                        break;
                    }
            }
        }
    }
}
