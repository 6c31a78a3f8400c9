/*
 * An enemy agent that takes part in combat as both attacker and target, passing most checks to
 * base agent helpers. OnAgentStart scales health, derives capability flags from the combat AI
 * profile and variant type, and registers the behaviour activities those flags select, each with
 * the argument 1 and UniqueAndOverwrite. A hit runs TakeDamage and then ApplyAttackEffects: a
 * horror may teleport in the first and set didTeleportOnDamage, which the second reads and clears.
 * On death the model is killed and the entity recycled, and a resurrecting enemy on a
 * power-damaged partition gets a location-hosted coroutine that respawns it once its death point
 * is shrouded. Diseased variants run a coroutine that keeps changing a speed multiplier to produce
 * a lurching gait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Combat;

public class EnemyAgentGameEntity : AgentGameEntity, ICombatAttacker, ICombatTarget {

    /// <summary>
    /// A HashSet, so registering the same attacker twice keeps one entry and removing an absent
    /// attacker changes nothing.
    /// </summary>
    private HashSet<ICombatAttacker> attackers = new HashSet<ICombatAttacker>();
    /// <summary>
    /// Set only in OnAgentStart from the Resurrects capability; OnAgentDeath checks it, and
    /// CheckForResurrection keeps polling while it stays true.
    /// </summary>
    private bool enemyResurrects;
    private AttackerReactionRules reactionRule = AttackerReactionRules.ShootFirst;
    /// <summary>
    /// Both attacks are built lazily by their getters; ResetGameEntity clears only the ranged one,
    /// so the melee attack survives a reset.
    /// </summary>
    private Attack enemyAttack;
    private Attack enemyMeleeAttack;
    /// <summary>
    /// Lurch state: dynamicSpeed is the multiplier handed to SetDynamicSpeedModifier,
    /// dynamicSpeedTarget is the value it eases toward, and dynamicDeltaSpeed is the SmoothDamp
    /// smoothing time.
    /// </summary>
    private float dynamicSpeed = 1.0f;
    private float dynamicSpeedTarget = 1.0f;
    private float dynamicDeltaSpeed = 1.0f;
    /// <summary>
    /// Set by TakeDamage when a horror teleports and consumed by ApplyAttackEffects, so it relies
    /// on TakeDamage running before ApplyAttackEffects for the same hit.
    /// </summary>
    private bool didTeleportOnDamage;

    /// <summary>
    /// Built on the first request and reused afterwards.
    /// </summary>
    Attack ICombatAttacker.GetAttack() {
        if (enemyAttack == null) {
            enemyAttack = CreateAttackForAgent(false);
        }
        return enemyAttack;
    }
    /// <summary>
    /// The second argument true requests the close-combat variant of the agent's attack.
    /// </summary>
    Attack ICombatAttacker.GetCloseCombatAttack() {
        if (enemyMeleeAttack == null) {
            enemyMeleeAttack = CreateAttackForAgent(false, true);
        }
        return enemyMeleeAttack;
    }
    bool ICombatAttacker.HasLineOfSight(ICombatTarget target) {
        // The `as` cast passes null to CanAgentSeeEntity for targets that are not GameEntity
        // instances.
        return CanAgentSeeEntity(target as GameEntity);
    }
    bool ICombatAttacker.IsInRange(ICombatTarget target, out float distance) {
        return DoAgentAttackRangeCheck(target, out distance);
    }
    /// <summary>
    /// Threat is the plain distance, so nearer targets score lower; a target 3 units away scores 3.
    /// </summary>
    float ICombatAttacker.GetThreatAssessment(ICombatTarget target) {
        // Position is implemented explicitly, so it is only reachable through an interface-typed
        // reference.
        ICombatAttacker attacker = this;
        float distance = Vector3.Distance(attacker.Position, target.Position);
        return distance;
    }


    IEnumerable<ICombatAttacker> ICombatTarget.Attackers {
        get { return attackers; }
    }
    void ICombatTarget.AddAttacker(ICombatAttacker attacker) {
        attackers.Add(attacker);
    }
    void ICombatTarget.RemoveAttacker(ICombatAttacker attacker) {
        attackers.Remove(attacker);
    }

    /// <summary>
    /// A fresh DefaultDefence is returned on each call; nothing is cached.
    /// </summary>
    Defence ICombatTarget.GetDefence() {
        return new DefaultDefence();
    }

    void ICombatTarget.TakeDamage(float damage) {
        // The white flash plays before the damage is applied, so it shows even on a killing hit.
        var ui = GetUserInterfaceObject<EnemyAgentUserInterfaceObject>();
        ui.DoFlashSpecialEffect(Color.white);

        DoAgentTakeDamage(damage);
        // The teleport logic below needs a live entity, so it is skipped once the damage has
        // destroyed or killed it.
        if (IsNullOrDestroyed(this) || IsDead) {
            return;
        }

        var enemyType = GetGameModel<EnemyAgentGameModel>().template.baseVariantType;
        // Horrors have a small chance of teleporting away, just after they come under attack
        if (enemyType == AgentTemplate.AgentVariants.HORROR) {
            const int CHANCE = 10;
            // Range with int arguments excludes the upper bound, giving 1 to 100; only rolls of 1
            // to 10 carry on, a 10% chance. A roll of 10 teleports, a roll of 11 returns.
            if (UnityEngine.Random.Range(1, 101) > CHANCE) {
                return;
            }
            // The destination is a point near a randomly chosen artifact; with no artifacts or no
            // accessible points, no teleport happens and the flag stays unset.
            var artifactTypes = EntityManager.GetEntitiesOfType(typeof(MysteriousArtifactGameEntity));
            if (!artifactTypes.Any()) {
                return;
            }
            var randomArtifactEntity = artifactTypes.Random();
            var currentLocation = LocationGameEntity.CurrentLocation;
            // The artifact's world position is converted to model coordinates for the
            // accessibility query, and the chosen point is converted back before the move.
            var possiblePositions = currentLocation.GetAccessiblePointsAroundPoint(currentLocation.WorldToModelPosition(randomArtifactEntity.transform.position));
            if (!possiblePositions.Any()) {
                return;
            }
            var soundEmitter = GetComponent<SoundEmitter>();
            if ((soundEmitter != null) && soundEmitter.CanPlaySound("HorrorTeleport")) {
                soundEmitter.PlaySound("HorrorTeleport", 0.05f, 0.75f);
            }
            // The animation, the visibility reset and the clearing of activity lane 0 all happen
            // before the move, so whatever the agent was doing in lane 0 is dropped.
            currentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>().PlayAgentTeleportAnimation(this);
            ClearVisibilityInformation();
            Activities.ClearLane(0);
            transform.position = LocationGameEntity.CurrentLocation.ModelToWorldPosition(possiblePositions.Random());
            // Tells the following ApplyAttackEffects call to notify a deadnaut attacker.
            didTeleportOnDamage = true;
        }
    }

    void ICombatTarget.ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile) {
        // Only a deadnaut that fired the projectile reacts. projectile.Attacker is read whenever
        // the flag is set, so projectile must be non-null then.
        if (didTeleportOnDamage && (!IsNullOrDestroyed(projectile.Attacker)) && (projectile.Attacker is DeadnautAgentGameEntity)) {
            var deadnaut = (projectile.Attacker as DeadnautAgentGameEntity);
            deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ATTACKER_DN_SEES_TELEPORT);
        }
        DoAgentApplyAttackEffects(attack, effects, projectile);
        // Cleared after every application, so a later hit without a teleport does not trigger the
        // reaction again.
        didTeleportOnDamage = false;
    }

    float ICombatTarget.Health {
        get { return Health; }
    }

    /// <summary>
    /// A valid target must not be destroyed, must be alive and must still be registered with
    /// EntityManager. The destroyed check comes first, before IsDead is read.
    /// </summary>
    bool ICombatTarget.IsValidTarget {
        get {
            if (IsNullOrDestroyed(this)) {
                return false;
            }
            if (IsDead) {
                return false;
            }
            if (!EntityManager.DoesEntityExist(this)) {
                return false;
            }
            return true;
        }
    }

    Vector3 ICombatAttacker.Position {
        get { return transform.position; }
    }

    /// <summary>
    /// Always false, and AcceptAttackChange does nothing, so the cached attack is never reported as
    /// changed.
    /// </summary>
    bool ICombatAttacker.HasAttackChanged {
        get { return false; }
    }

    Vector3 ICombatTarget.Position {
        get { return transform.position; }
    }

    void ICombatAttacker.AcceptAttackChange() {
    }


    bool ICombatTarget.DoHitCheck(Projectile projectile) {
        return DoHitCheckOnAgent(projectile);
    }

    /// <summary>
    /// Every attacker counts as hostile here, whatever its type.
    /// </summary>
    bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker) {
        return true;
    }

    bool ICombatAttacker.IsSafeToAttack(ICombatTarget target) {
        return this.AreFriendliesInWayOfTarget<EnemyAgentGameEntity>(target);
    }

    /// <summary>
    /// An enemy can attack exactly when it would be a valid target.
    /// </summary>
    bool ICombatAttacker.IsValidAttacker {
        get { return ((ICombatTarget)this).IsValidTarget; }
    }

    /// <summary>
    /// Dead agents never attack; melee attacks also need a weapon from GetBestMeleeWeapon, while
    /// other attacks need nothing more.
    /// </summary>
    bool ICombatAttacker.CanAttack(Attack attack) {
        if (IsDead) {
            return false;
        }
        if (attack.IsMelee) {
            if (GetBestMeleeWeapon() == null) {
                return false;
            }
        }
        return true;
    }

    void ICombatAttacker.OnPostAttack(Attack attack) {
        PlaySoundEffectForAttack(this, attack);
    }

    AttackerReactionRules ICombatAttacker.CurrentAttackReactionRule {
        get { return reactionRule; }
        set { reactionRule = value; }
    }

    bool ICombatAttacker.GetCurrentTarget(out ICombatTarget target) {
        return GetCurrentCombatTarget(out target);
    }

    /// <summary>
    /// The model is assigned before FinaliseGeneration runs.
    /// </summary>
    public void GenerateEnemy(AgentTemplate enemyTemplate) {
        EnemyAgentGameModel gameModel = new EnemyAgentGameModel(enemyTemplate);
        AssignModel(gameModel);
        FinaliseGeneration();
    }


    /// <summary>
    /// Door use needs a body size type of at least 2, at least one hand body part and a base WITS
    /// of at least 2. For example, size 2 with a hand but WITS 1 fails.
    /// </summary>
    public bool CanOpenDoors() {
        AgentGameModel model = GetGameModel<AgentGameModel>();
        if ((int)model.bodySize.type < 2) {
            return false;
        }

        if (!model.bodyParts.Any(bp => (bp.bodyPartCategory.label == ArtifactTemplateManager.BodyParts.HAND))) {
            return false;
        }

        if (model.VAWGBase[AgentTemplate.Attributes.WITS] < 2) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns 0 when the agent occupies no partition or there is no current location; otherwise
    /// the location model supplies the modifier for the occupied partition.
    /// </summary>
    public float GetDamageModifierFromLifeSupport() {
        var partition = OccupiedPartition;
        if (partition == null) {
            return 0.0f;
        }
        if (LocationGameEntity.CurrentLocation == null) {
            return 0.0f;
        }
        var partModel = partition.GetGameModel<PartitionGameModel>();
        var locationModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        var result = locationModel.GetLifeSupportDamageModifier(partModel);
        return result;
    }


    /// <summary>
    /// Writes one Debug.Log entry. Attributes, template and action lists come from the model passed
    /// in, while the move bonus, size, composition, motility and body parts come from this entity's
    /// own model.
    /// </summary>
    public void OutputDetails(EnemyAgentGameModel enemy) {
        var sb = new StringBuilder();

        sb.AppendLine("Enemy: > " + enemy.VAWGBase.Select(kvp => (kvp.Key + ": " + kvp.Value)).JoinAsString(" |"));
        sb.AppendLine((enemy.template.baseVariantType) + ": " + enemy.template.name);

        sb.AppendLine(".. active actions: " + enemy.activeActions.Select(a => a.Key.type).JoinAsString(","));
        sb.AppendLine(".. passive actions: " + enemy.passiveActions.Select(a => a.Key.type).JoinAsString(","));
        sb.AppendLine(".. move bonus: " + GetActionBonus(ActionManager.ACTIONS.MOVE));

        var agent = GetGameModel<AgentGameModel>();
        sb.AppendLine(".. size: " + agent.bodySize.name);
        sb.AppendLine(".. comp: " + agent.bodyComposition.name);
        sb.AppendLine(".. motility: " + agent.motility.name);
        // Body part names are grouped with their counts, so two parts named "arm" appear as
        // "arm(2)".
        sb.AppendLine(".. body parts: " + agent.bodyParts.Select(bp => bp.name).CountByElement().Select(kvp => kvp.Key + "(" + kvp.Value + ")").JoinAsString(", "));

        Debug.Log(sb.ToString());
    }

    protected override void OnAgentStart() {
        var model = GetGameModel<AgentGameModel>();
        // Current and maximum health are both set to the scaled maximum; a maximum of 100 with a
        // modifier of 1.5 gives 150 for both.
        var newHealth = maximumHealth * model.HealthModifier;
        currentHealth = newHealth;
        maximumHealth = newHealth;

        // Runs first because every optional activity below is chosen from the flags on the
        // returned activity.
        var capabilityActivity = ConfigureEnemyCapabilities();

        // The scan is created here but only registered further down, so the door branch can add
        // DoorGameEntity to it before it is added to the activity list.
        ScanForGameEntitiesActivity scan = new ScanForGameEntitiesActivity(true);
        scan.AddScannableGameEntity<DeadnautAgentGameEntity>();
        scan.AddScannableGameEntity<EnemyAgentGameEntity>();

        MemoryActivity memory = new MemoryActivity();
        Activities.Add(memory, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        // The environment damage activity is skipped only for IgnoreEnvironmentDamage, which
        // ConfigureEnemyCapabilities grants to ghosts.
        if (!capabilityActivity[EnemyCapabilitiesActivity.EnemyCapabilities.IgnoreEnvironmentDamage]) {
            AgentEnvironmentDamageActivity environmentDamage = new AgentEnvironmentDamageActivity();
            Activities.Add(environmentDamage, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }
        // ConfigureEnemyCapabilities grants HidesOnSpawn for a NONE pattern bias and Patrols for
        // HIGH or LOW, so an enemy gets at most one of the two.
        if (capabilityActivity[EnemyCapabilitiesActivity.EnemyCapabilities.HidesOnSpawn]) {
            HideInCornerActivity hide = new HideInCornerActivity();
            Activities.Add(hide, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }

        if (capabilityActivity[EnemyCapabilitiesActivity.EnemyCapabilities.Patrols]) {
            PatrolActivity patrol = new PatrolActivity();
            Activities.Add(patrol, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }

        // InvestigatesDoors is granted together with CanOpenDoors, and only when CanOpenDoors()
        // holds.
        if (capabilityActivity[EnemyCapabilitiesActivity.EnemyCapabilities.InvestigatesDoors]) {
            InvestigateDoorActivity door = new InvestigateDoorActivity();
            Activities.Add(door, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
            scan.AddScannableGameEntity<DoorGameEntity>();
        }

        if (capabilityActivity[EnemyCapabilitiesActivity.EnemyCapabilities.Regenerates]) {
            AgentRegenerateHealthActivity regenHealth = new AgentRegenerateHealthActivity(0.02f);
            Activities.Add(regenHealth, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);
        }

        Activities.Add(scan, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        ReactToEnemiesActivity reactToEnemies = new ReactToEnemiesActivity();
        reactToEnemies.AddEnemyType<DeadnautAgentGameEntity>();
        reactToEnemies.AddEnemyType<SentinelGameEntity>();
        Activities.Add(reactToEnemies, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        PreventEnemyPileUpActivity preventEnemyPileUp = new PreventEnemyPileUpActivity();
        Activities.Add(preventEnemyPileUp, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        // Remembered in a field so OnAgentDeath can decide whether to start the resurrection
        // check.
        if (capabilityActivity[EnemyCapabilitiesActivity.EnemyCapabilities.Resurrects]) {
            enemyResurrects = true;
        }

        // For diseased enemies, cause them to do a combat lurch effect
        var agentModel = GetGameModel<AgentGameModel>();
        // The speed modifier is read through a closure, so each call sees the coroutine's latest
        // dynamicSpeed.
        if (agentModel.template.baseVariantType == AgentTemplate.AgentVariants.DISEASED) {
            SetDynamicSpeedModifier(() => dynamicSpeed);
            StartSelfEnablingCoroutine(DoLurchDynamicSpeed());
        }
    }

    /// <summary>
    /// Coordination HIGH or LOW adds CallsForHelp. Pattern HIGH or LOW adds Patrols and NONE adds
    /// HidesOnSpawn. Brutality adds CanLeap only at HIGH, and regeneration, dragging and
    /// resurrection each need HIGH. The activity is registered here as well as returned.
    /// </summary>
    private EnemyCapabilitiesActivity ConfigureEnemyCapabilities() {
        var combatProfile = GetCombatAIProfile();
        var model = GetGameModel<AgentGameModel>();

        var capabilities = new List<EnemyCapabilitiesActivity.EnemyCapabilities>();

        var coordVal = combatProfile[CharacteristicsManager.AgentCharacteristicDimensions.COORDINATION];
        if (coordVal == AgentTemplate.Biases.HIGH) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CallsForHelp);
        } else if (coordVal == AgentTemplate.Biases.LOW) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CallsForHelp);
        } else if (coordVal == AgentTemplate.Biases.NONE) {
        }

        var patVal = combatProfile[CharacteristicsManager.AgentCharacteristicDimensions.PATTERN];
        if (patVal == AgentTemplate.Biases.HIGH) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Patrols);
        } else if (patVal == AgentTemplate.Biases.LOW) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Patrols);
        } else if (patVal == AgentTemplate.Biases.NONE) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.HidesOnSpawn);
        }

        var brutVal = combatProfile[CharacteristicsManager.AgentCharacteristicDimensions.BRUTALITY];
        if (brutVal == AgentTemplate.Biases.HIGH) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CanLeap);
        } else if (brutVal == AgentTemplate.Biases.LOW) {
        } else if (brutVal == AgentTemplate.Biases.NONE) {
        }

        // Ghosts pass through collisions and ignore environment damage.
        if (model.template.baseVariantType == AgentTemplate.AgentVariants.GHOST) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.IgnoresCollision);
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.IgnoreEnvironmentDamage);
        }

        if (combatProfile[CharacteristicsManager.AgentCharacteristicDimensions.REGENERATION] == AgentTemplate.Biases.HIGH) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Regenerates);
        }
        if (combatProfile[CharacteristicsManager.AgentCharacteristicDimensions.DRAGGING] == AgentTemplate.Biases.HIGH) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.DragsAway);
        }

        if (combatProfile[CharacteristicsManager.AgentCharacteristicDimensions.RESURRECTION] == AgentTemplate.Biases.HIGH) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.Resurrects);
        }

        if (CanOpenDoors()) {
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.CanOpenDoors);
            capabilities.Add(EnemyCapabilitiesActivity.EnemyCapabilities.InvestigatesDoors);
        }

        var activity = new EnemyCapabilitiesActivity(capabilities.ToArray());
        Activities.Add(activity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

        return activity;
    }

    protected override void FinaliseEntityGeneration() {
    }

    /// <summary>
    /// Clearing the cached ranged attack makes the next GetAttack rebuild it after the restart.
    /// </summary>
    public override void ResetGameEntity() {
        enemyAttack = null;
        OnStart();
    }

    protected override void OnAgentDeath() {
        // The power state is read before the model is killed and the entity recycled, while
        // OccupiedPartition still reflects where the agent died.
        var poweredDown = LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(OccupiedPartition);

        var model = GetGameModel<EnemyAgentGameModel>();
        model.Kill();
        RemoveFromModel();
        var locationUI = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
        // The death animation plays only where the death point is not shrouded.
        if (!locationUI.IsPointShrouded(ModelPosition)) {
            locationUI.PlayAgentDeathAnimation(this);
        }
        if (enemyResurrects && poweredDown) {
            // The coroutine is hosted by the location rather than by this entity, which is
            // recycled a few lines below.
            LocationGameEntity.CurrentLocation.StartCoroutine(CheckForResurrection(this));
        }
        if (Activities != null) {
            Activities.Clear();
        }
        Recycle();
    }

    /// <summary>
    /// Captures the death position and template up front. After a one-second wait it checks every
    /// 4.5 to 7.5 seconds, and once the death point is shrouded it places a fresh enemy from the
    /// same template there and stops.
    /// </summary>
    private IEnumerator CheckForResurrection(AgentGameEntity agent) {
        var deathPos = agent.transform.position;
        var deathModelPos = agent.ModelPosition;
        var agentModel = agent.GetGameModel<AgentGameModel>();
        var locationUI = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
        // Both bounds are 1.0, so the first wait always lasts one second.
        yield return new WaitForSeconds(UnityEngine.Random.Range(1.0f, 1.0f));
        while (enemyResurrects) {
            if (locationUI.IsPointShrouded(deathModelPos)) {
                var newEnemy = new EnemyAgentGameModel(agentModel.template);
                LocationGameEntity.CurrentLocation.CreateAndPlaceEnemy(deathModelPos, newEnemy);
                yield break;
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(4.5f, 7.5f));
        }
    }

    public AttackerReactionRules CurrentAttackReactionRule {
        get { return reactionRule; }
    }

    public static void AddEnemiesToLocation(LocationGameEntity location) {
        location.PlaceEnemiesAtStartLocations();
    }

    /// <summary>
    /// Returns early for an entity no longer registered, so removal and recycling happen only while
    /// it is still registered.
    /// </summary>
    public override void Delete() {
        if (!EntityManager.DoesEntityExist(this)) {
            return;
        }
        RemoveFromModel();
        Recycle();
    }

    /// <summary>
    /// True only when an activity list exists, a MemoryActivity is performing, and it holds an
    /// intended combat target.
    /// </summary>
    public bool HasMemoryCombatTarget() {
        if (Activities == null) {
            return false;
        }
        MemoryActivity memoryActivity = Activities.GetPerformingActivity<MemoryActivity>();
        if (memoryActivity == null) {
            return false;
        }
        return (memoryActivity.IntendedCombatTarget != null);
    }

    /// <summary>
    /// Eases dynamicSpeed toward 0.2 at first. Each time it gets within 0.01 of its target, it
    /// alternates: a slow target is followed by 1.0 with a 0.1 smoothing time, and 1.0 is followed
    /// by a new slow target between 0.15 and 0.2 with smoothing between 0.3 and 0.4. It runs once
    /// per frame without end.
    /// </summary>
    private IEnumerator DoLurchDynamicSpeed() {
        var sv = 0.0f;
        dynamicSpeedTarget = 0.2f;
        while (true) {
            // sv is SmoothDamp's velocity state; it is carried across frames by ref and is not
            // reset when the target changes.
            dynamicSpeed = Mathf.SmoothDamp(dynamicSpeed, dynamicSpeedTarget, ref sv, dynamicDeltaSpeed);
            if (Mathf.Abs(dynamicSpeed - dynamicSpeedTarget) <= 0.01f) {
                if (dynamicSpeedTarget != 1.0f) {
                    dynamicSpeedTarget = 1.0f;
                    dynamicDeltaSpeed = 0.1f;
                } else {
                    dynamicSpeedTarget = UnityEngine.Random.Range(0.15f, 0.2f);
                    dynamicDeltaSpeed = UnityEngine.Random.Range(0.3f, 0.4f);
                }
            }
            yield return null;
        }
    }

}
