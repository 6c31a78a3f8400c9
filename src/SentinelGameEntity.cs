/*
 * A sentinel turret that fights as both attacker and target, can be hacked, takes part in pathing
 * and reads partition power. OnStart builds an activity list with a scan activity and an attack
 * activity, and each game tick advances that list. Line of sight and the current target are both
 * read from the running scan activity. The hack state stored on the ArtifactGameModel decides whom
 * the sentinel is hostile to, and damage can switch a hacked sentinel back to hostile. A coroutine
 * recomputes strength from partition power every quarter second, and destruction or Delete untags
 * the object, removes its placed artifact and recycles the entity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles all generic behaviour patterns for a Sentinel object. This class utilizes an activities
/// approach to how it carries out behaviours, such as scanning for enemies and firing upon them when they are detected.
/// </summary>
/// <seealso cref="Game/Entities/GameEntity" />
/// <seealso cref="Combat/ICombatAttacker" />
/// <seealso cref="Combat/ICombatTarget" />
/// <seealso cref="Game/Entities/Interfaces/IGameEntityHackable" />
public class SentinelGameEntity : GameEntity, Combat.ICombatAttacker, Combat.ICombatTarget, IGameEntityHackable, IGameEntityInteractable, IGameEntityPathCollider, IGameEntityPowered
{
    #region Private Variables

    /// <summary>
    /// Base maximum health before the mission scaling applied in OnStart.
    /// </summary>
    private const float startingHealth = 50;

    /// <summary>
    /// Each mission index adds this fraction of the base health; at mission index 2, maximum health
    /// is 50 * (1 + 0.5 * 2) = 100.
    /// </summary>
    private const float healthMultiplier = 0.5f;

    private const float sentinelStrengthModifier = 2500;

    /// <summary>
    /// Clamped at zero by TakeDamage; exactly zero means destroyed, and IsValidTarget relies on
    /// that exact value.
    /// </summary>
    private float currentHealth = startingHealth;

    /// <summary>
    /// Null until OnStart first runs; HasLineOfSight, GetCurrentTarget and OnGameTick all guard
    /// against that.
    /// </summary>
    private ActivityList<SentinelGameEntity> activities;

    /// <summary>
    /// Recomputed on every OnStart, so a restarted entity picks up the current mission index.
    /// </summary>
    private float maximumHealth = startingHealth;

    /// <summary>
    /// Starts at 1; once the coroutine runs it holds a lerp result between 0.1 and 1, and
    /// CurrentPowerLevel reports it as the power level.
    /// </summary>
    private float sentinelStrength = 1;

    /// <summary>
    /// Backs the Attackers sequence; it starts empty.
    /// </summary>
    private Combat.ICombatAttacker[] attackers = new Combat.ICombatAttacker[0];

    /// <summary>
    /// Filled on the first GetAttack call, after which later model changes are not reflected in the
    /// attack.
    /// </summary>
    private Combat.Attack cachedAttack;

    /// <summary>
    /// Filled on the first GetDefence call and reused after that, like cachedAttack.
    /// </summary>
    private Combat.Defence cachedDefense;

    #endregion Private Variables

    #region IGameEntityInteractable

    bool IGameEntityInteractable.IsInteractable
    {
        get { return true; }
    }

    /// <summary>
    /// Updates the interaction text to reflect the artifact's current state.
    /// </summary>
    /// <returns>Updated interaction text</returns>
    string IGameEntityInteractable.UpdateInteractionText()
    {
        var model = this.GetGameModel<ArtifactGameModel>();

        var currentState = model.GetHackState();
        // A hostile sentinel offers to be taken over; FRIENDLY or any other state offers release.
        if (currentState == HackableStates.NOT_FRIENDLY)
        {
            return "Control";
        }
        else
        {
            return "Release";
        }
    }

    /// <summary>
    /// Runs when an interaction option is selected
    /// </summary>
    /// <param name="option">The cursor interaction option that was selected</param>
    /// <returns>New cursor interaction text or null if no change</returns>
    string[] IGameEntityInteractable.ProcessInteractionOption(string option)
    {
        var validGameStateActive = GameStateManager.IsGameStateActive<MapHackingGameState>();
        // A hack can start only while the map hacking state is active; null is returned in every
        // case, so the cursor text stays the same.
        if (validGameStateActive)
        {
            NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
        }

        return null;
    }

    /// <summary>
    /// Gets the valid game states as type
    /// </summary>
    /// <returns>
    /// List of valid game states
    /// </returns>
    Type[] IGameEntityInteractable.GetValidGameStates()
    {
        // This is the same state that gates ProcessInteractionOption and the mouse-over and
        // mouse-exit handlers.
        return new Type[] { typeof(MapHackingGameState) };
    }

    /// <summary>
    /// Signals to interactables that the mouse is hovering over the object
    /// </summary>
    void IGameEntityInteractable.OnInteractionMouseOver()
    {
        if (GameStateManager.IsGameStateActive<MapHackingGameState>() == true)
        {
            // Hovering marks this sentinel as the pending hack target, and mouse exit clears it
            // again.
            NetworkNodeUserInterfaceObject.SetCurrentHackableEntity(this);
        }
    }

    /// <summary>
    /// Signals to interactables that the mouse is no longer hovering over the object
    /// </summary>
    void IGameEntityInteractable.OnInteractionMouseExit()
    {
        if (GameStateManager.IsGameStateActive<MapHackingGameState>() == true)
        {
            NetworkNodeUserInterfaceObject.ClearCurrentHackableEntity();
        }
    }

    bool IGameEntityInteractable.IsCursorInteractorOnly
    {
        get { return false; }
    }

    IInteraction IGameEntityInteractable.DefaultInteraction
    {
        get { return null; }
    }

    IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
    {
        return null;
    }
    #endregion IGameEntityInteractable

    #region IGameEntityInteractable

    IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
    {
        return null;
    }

    Vector3 IGameEntityInteractable.InteractorWorldOrigin
    {
        // The interactor origin is a small fixed height above the entity's own origin.
        get { return new Vector3(0, 0.115f, 0); }
    }

    #endregion IGameEntityInteractable

    #region IGameEntityHackable

    void IGameEntityHackable.OnSuccessfulHack(float hackSkill)
    {
        var model = this.GetGameModel<ArtifactGameModel>();
        var hackState = model.GetHackState();
        // Toggles the state: NOT_FRIENDLY becomes FRIENDLY, and every other state becomes
        // NOT_FRIENDLY.
        model.SetHackState((hackState == HackableStates.NOT_FRIENDLY ? HackableStates.FRIENDLY : HackableStates.NOT_FRIENDLY), false);
    }

    void IGameEntityHackable.OnUndoneHack()
    {
    }

    PartitionGameEntity IGameEntityHackable.OccupiedPartition
    {
        // The partition is looked up from the current world position on every access.
        get { return LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position); }
    }

    bool IGameEntityHackable.UseHackPositionOverride
    {
        get { return false; }
    }

    Vector3 IGameEntityHackable.HackPositionOverride
    {
        get { return Vector3.zero; }
    }

    bool IGameEntityHackable.IsHacked
    {
        get
        {
            return this.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.FRIENDLY;
        }
    }

    void IGameEntityHackable.ResetHack()
    {
        // Reset the hack state to default
        var model = this.GetGameModel<ArtifactGameModel>();
        // Restores whatever default state the model reports, which need not be NOT_FRIENDLY.
        model.SetHackState(model.GetDefaultHackState(), false);
    }

    float IGameEntityHackable.HackChallengeScore
    {
        // The challenge comes back through an int out parameter and is widened to float.
        get { var hackChallenge = 0; ArtifactGameEntity.GetHackChallenge(this, out hackChallenge); return hackChallenge; }
    }

    float IGameEntityHackable.HackResistance
    {
        get; set;
    }

    bool IGameEntityHackable.CanBeHacked
    {
        get { return true; }
    }

    #endregion IGameEntityHackable

    #region IGameEntityPathCollider

    bool IGameEntityPathCollider.IsCollidable
    {
        get { return true; }
    }

    bool IGameEntityPathCollider.IsStatic
    {
        get { return true; }
    }

    Point IGameEntityPathCollider.Position
    {
        get
        {
            // Converts the world position to the location's model grid so pathing can treat this
            // cell as blocked.
            return LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position);
        }
    }

    #endregion IGameEntityPathCollider

    #region IGameEntityInteractable

    bool IGameEntityInteractable.CheckInteractionVisibility()
    {
        // A friendly, hacked sentinel hides its interaction prompt.
        if (this.GetGameModel<ArtifactGameModel>().GetHackState() == HackableStates.FRIENDLY)
        {
            return false;
        }
        return true;
    }

    #endregion IGameEntityInteractable

    #region ICombatAttacker

    Combat.Attack Combat.ICombatAttacker.GetAttack()
    {
        if (cachedAttack != null)
        {
            return cachedAttack;
        }
        var model = this.GetGameModel<ArtifactGameModel>();
        // The attack is built from the artifact model through the same helper used for agents.
        cachedAttack = AgentGameEntity.CreateAttackFromArtifact(model);

        var beam = cachedAttack as Combat.BeamAttack;
        if (beam != null)
        {
            // Beam attacks are marked to use their starting origin, so the beam is drawn from the
            // turret.
            beam.UseStartingOrigin = true;
        }

        return cachedAttack;
    }

    bool Combat.ICombatAttacker.HasLineOfSight(Combat.ICombatTarget target)
    {
        // Before OnStart there is no activity list, so nothing can be seen.
        if (Activities == null)
        {
            return false;
        }
        // The scan activity checks visibility against GameEntity instances only, so any other
        // target counts as out of sight.
        if ((target is GameEntity) == false)
        {
            return false;
        }
        var scanActivity = Activities.GetPerformingActivity<SentinelScanActivity>(-1);
        if (scanActivity == null)
        {
            return false;
        }
        // Visibility is decided entirely by the scan activity that is currently running.
        return scanActivity.CanSee((target as GameEntity));
    }

    bool Combat.ICombatAttacker.IsInRange(Combat.ICombatTarget target, out float distance)
    {
        // The distance is reported, but range itself is decided by line of sight alone.
        distance = Vector3.Distance(transform.position, target.Position);
        return ((Combat.ICombatAttacker)this).HasLineOfSight(target);
    }

    float Combat.ICombatAttacker.GetThreatAssessment(Combat.ICombatTarget target)
    {
        Combat.ICombatAttacker attacker = this;
        var distance = Vector3.Distance(attacker.Position, target.Position);
        var targetHealth = target.Health;
        // Threat grows with both distance and health: a target 4 units away with 25 health scores
        // 100.
        return distance * targetHealth;
    }

    Vector3 Combat.ICombatAttacker.Position
    {
        get { return transform.position; }
    }

    bool Combat.ICombatAttacker.HasAttackChanged
    {
        get { return false; }
    }

    void Combat.ICombatAttacker.AcceptAttackChange()
    {
    }

    bool Combat.ICombatAttacker.IsSafeToAttack(Combat.ICombatTarget target)
    {
        return true;
    }

    bool Combat.ICombatAttacker.CanAttack(Combat.Attack attack)
    {
        return true;
    }

    void Combat.ICombatAttacker.OnPostAttack(Combat.Attack attack)
    {
    }

    Combat.Attack Combat.ICombatAttacker.GetCloseCombatAttack()
    {
        // Sentinels have no CC attack
        return null;
    }

    Combat.AttackerReactionRules Combat.ICombatAttacker.CurrentAttackReactionRule
    {
        // The reaction rule is fixed at ShootFirst, and the setter discards any value assigned.
        get { return Combat.AttackerReactionRules.ShootFirst; }
        set { }
    }

    #endregion ICombatAttacker

    #region ICombatTarget

    IEnumerable<Combat.ICombatAttacker> Combat.ICombatTarget.Attackers
    {
        get { return attackers; }
    }

    void Combat.ICombatTarget.AddAttacker(Combat.ICombatAttacker attacker)
    {
    }

    void Combat.ICombatTarget.RemoveAttacker(Combat.ICombatAttacker attacker)
    {
    }

    Combat.Defence Combat.ICombatTarget.GetDefence()
    {
        if (cachedDefense != null)
        {
            return cachedDefense;
        }
        var model = this.GetGameModel<ArtifactGameModel>();
        var defense = new Combat.DefaultDefence();

        // The defence value is the sum of all defensive damage-method bonuses, and the second
        // parameter is set to zero.
        var defenceValue = model.GetDefensiveDamageMethodBonuses().Sum(x => x.Value);
        defense.SetDefenceParameters(defenceValue, 0);

        var resistances = model.GetDefensiveDamageEffectBonuses();
        // Each damage-effect bonus becomes a resistance profile keyed by its effect.
        foreach (var effect in resistances)
        {
            defense.AddResistanceProfile(effect.Key, effect.Value);
        }

        cachedDefense = defense;
        return cachedDefense;
    }

    void Combat.ICombatTarget.TakeDamage(float damage)
    {
        var sentinelUI = this.GetUserInterfaceObject<SentinelUserInterfaceObject>();
        sentinelUI.DoTakeDamageFlash();
        // Health never goes below zero: 10 health hit by 25 damage leaves 0, which triggers
        // destruction below.
        currentHealth = Mathf.Max(0, currentHealth - damage);

        // A hacked sentinel that is targeted by an agent returns to being hostile
        var model = this.GetGameModel<ArtifactGameModel>();
        // Taking damage while friendly reverts the sentinel to hostile if any agent currently
        // targets it; the first match is enough, so the loop stops there.
        if (model.GetHackState() == HackableStates.FRIENDLY)
        {
            var agents = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
            foreach (var agent in agents)
            {
                Combat.ICombatTarget target;
                if (((Combat.ICombatAttacker)agent).GetCurrentTarget(out target) == true && target == this)
                {
                    model.SetHackState(HackableStates.NOT_FRIENDLY, false);
                    break;
                }
            }
        }

        // Check we've been destroyed
        if (currentHealth == 0)
        {
            // Destruction hits the sentinel's partition with ten BLAST structural damage calls.
            var partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
            for (var i = 0; i < 10; i++)
            {
                partition.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
            }

            // Untags the object and removes the placed artifact in the same way Delete does.
            TagViewControl.UntagGameObject(gameObject);
            var artifact = this.GetGameModel<ArtifactGameModel>();
            ArtifactGameEntity.RemovePlacedArtifactFromLocation(artifact);

            // Play disintegrate animation
            var locationObject = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
            var sentinel = this.GetUserInterfaceObject<SentinelUserInterfaceObject>();
            // The turret and base meshes are handed to the location's interface as fading copies,
            // using their current material alpha, colour and transforms, so the fade can play
            // after this entity is recycled.
            locationObject.PlayFadeOutAnimationForMeshAndMaterial(sentinel.Turret.GetComponent<MeshFilter>().sharedMesh, sentinel.Turret.GetComponent<MeshRenderer>().sharedMaterial, sentinel.Turret.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"), sentinel.Turret.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"), sentinel.Turret.transform.position, sentinel.Turret.transform.rotation);
            locationObject.PlayFadeOutAnimationForMeshAndMaterial(sentinel.Base.GetComponent<MeshFilter>().sharedMesh, sentinel.Base.GetComponent<MeshRenderer>().sharedMaterial, sentinel.Base.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"), sentinel.Base.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"), sentinel.Base.transform.position, sentinel.Base.transform.rotation);
            // Recycling happens last, after every read of this entity's transforms and materials.
            Recycle();
        }
    }

    void Combat.ICombatTarget.ApplyAttackEffects(Combat.Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Combat.Projectile projectile)
    {
    }

    bool Combat.ICombatTarget.IsValidTarget
    {
        get
        {
            // A destroyed sentinel, or one no longer registered with the EntityManager, cannot be
            // targeted.
            if (currentHealth == 0)
            {
                return false;
            }
            if (EntityManager.DoesEntityExist(this) == false)
            {
                return false;
            }
            return true;
        }
    }

    bool Combat.ICombatAttacker.IsValidAttacker
    {
        // Validity as an attacker follows validity as a target.
        get { return ((Combat.ICombatTarget)this).IsValidTarget; }
    }

    Vector3 Combat.ICombatTarget.Position
    {
        // Aim point is 0.08 units along the entity's up axis, so shots hit above the base.
        get { return transform.position + transform.up * 0.08f; }
    }

    bool Combat.ICombatTarget.DoHitCheck(Combat.Projectile projectile)
    {
        var collider = GetComponent<BoxCollider>();
        // Without a BoxCollider nothing can register a hit.
        if (collider == null)
        {
            return false;
        }

        // A projectile already inside the collider bounds counts as a hit.
        if (collider.bounds.Contains(projectile.Position) == true)
        {
            return true;
        }

        // Otherwise the check casts backwards from the offset projectile position over the
        // distance covered since the previous position, so a fast projectile that passed through
        // between updates still hits.
        var projectilePosition = projectile.Position + (projectile.Direction * projectile.CollisionPositionOffset);
        var travel = Vector3.Distance(projectile.PreviousPosition, projectilePosition);
        // If the projectile has not moved, there is no swept segment to test.
        if (travel > 0)
        {
            var ray = new Ray(projectilePosition, projectile.ReverseDirection);
            // A zero reverse direction would make the ray meaningless, so it is treated as a miss.
            if (ray.direction == Vector3.zero)
            {
                return false;
            }
            RaycastHit info;

            return collider.Raycast(ray, out info, travel);
        }
        return false;
    }

    float Combat.ICombatTarget.Health
    {
        get { return currentHealth; }
    }

    bool Combat.ICombatTarget.IsHostileToAttacker(Combat.ICombatAttacker attacker)
    {
        var model = this.GetGameModel<ArtifactGameModel>();
        // A friendly sentinel is not hostile to agents; a hostile one is not hostile to other
        // sentinels; every other attacker is hostile.
        if (model.GetHackState() == HackableStates.FRIENDLY)
        {
            if (attacker is DeadnautAgentGameEntity)
            {
                return false;
            }
        }
        else
        {
            if (attacker is SentinelGameEntity)
            {
                return false;
            }
        }

        return true;
    }

    bool Combat.ICombatAttacker.GetCurrentTarget(out Combat.ICombatTarget target)
    {
        // The out value is set first, so every false return leaves it null.
        target = null;

        if (Activities == null)
        {
            return false;
        }
        var scanActivity = Activities.GetPerformingActivity<SentinelScanActivity>(-1);
        if (scanActivity == null)
        {
            return false;
        }
        // The scan activity's current target counts only if it also implements ICombatTarget.
        target = scanActivity.CurrentTarget as Combat.ICombatTarget;
        if (target == null)
        {
            return false;
        }
        return true;
    }

    #endregion ICombatTarget



    #region IGameEntityPowered

    float IGameEntityPowered.CurrentPowerLevel
    {
        get
        {
            // Power reads 0 when no location is loaded or this entity has been destroyed.
            if (LocationGameEntity.IsLocationLoaded == false || IsNullOrDestroyed(this))
            {
                return 0;
            }

            // If partition is damaged, sentinel shut down too
            if (LocationGameEntity.CurrentLocation.IsPartitionPowerDamaged(LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position)))
            {
                // A power-damaged partition reports -1, which shuts the sentinel down along with
                // its partition.
                return -1;
            }

            return sentinelStrength;
        }
    }

    Vector3 IGameEntityPowered.PowerPointWorldOffset
    {
        get { return Vector3.zero; }
    }

    /// <summary>
    /// Gets the strength of the sentinel
    /// </summary>
    /// <value>
    /// The sentinel strength.
    /// </value>
    public float SentinelStrength
    {
        // Maps internal strength onto a range from 1 to 6: an internal value of 1 gives 6, and 0.1
        // gives 1.5.
        get { return 1 + (Mathf.Lerp(0, 5, sentinelStrength)); }
    }

    /// <summary>
    /// Gets the strength of the sentinel scaled from 0-1
    /// </summary>
    /// <value>
    /// The sentinel strength.
    /// </value>
    public float SentinelStrengthScaled
    {
        // Divides by the maximum of 6, so an internal value of 0.1 scales to 1.5 / 6 = 0.25.
        get { return Mathf.Clamp01(SentinelStrength / 6); }
    }
    #endregion IGameEntityPowered

    public ActivityList<SentinelGameEntity> Activities
    {
        get { return activities; }
    }

    #region GameEntity

    protected override void OnStart()
    {
        if (activities == null)
        {
            // The list is created once and reused; Clear stops a restarted entity from collecting
            // duplicate activities.
            activities = new ActivityList<SentinelGameEntity>(this, Singleton<TimeManager>.Instance, 1);
        }
        activities.Clear();

        // Scan is added before attack, so targets are found before the attack activity runs.
        activities.Add(new SentinelScanActivity());
        activities.Add(new SentinelAttackEnemiesActivity());

        // sentinels do get stronger later in the game
        // this is where the maximumHealth and currentHealth variables are defined
        maximumHealth = startingHealth;
        if (DomainGameEntity.CurrentDomain != null)
        {
            // The current campaign's mission index scales health: index 0 keeps the base of 50.
            var missionMultiplier = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex;
            maximumHealth = maximumHealth * (1 + healthMultiplier * missionMultiplier);
        }
        // Health is refilled to the new maximum on every start.
        currentHealth = maximumHealth;

        // set up the coroutine on start so we aren't doing something absurd like 1 billion evals of sentinel power per second
        StartEntityLifetimeCoroutine(UpdateSentinelStrength());    
    }


    /// <summary>
    /// A constantly running coroutine for sentinels on their strength and updating what modifier number they're at.
    /// </summary>
    /// <returns>A wait for any time left on the coroutine</returns>
    IEnumerator UpdateSentinelStrength()
    {
        // A single wait object is reused, so the loop does not allocate a new one on each pass.
        WaitForSeconds wfs = new WaitForSeconds(0.25f);
        while(true)
        {
            // While no location is loaded the update is skipped and the last strength value is
            // kept.
            if (LocationGameEntity.IsLocationLoaded == true)
            {
                // We need to get the partition that this sentinel is in
                var partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
                // We need the power percentage in that partition
                var power = LocationGameEntity.CurrentLocation.GetPowerInPartitionAsPercentage(partition);

                // The lerp factor is power times the location modifier divided by 100; with power
                // 0.5 and modifier 100 the factor is 0.5, giving strength 0.55. Mathf.Lerp clamps
                // the factor, so the result stays between 0.1 and 1.
                sentinelStrength = Mathf.Lerp(0.1f, 1, (power * (LocationGameEntity.CurrentLocation.GetSentinelStrengthModifier() / 100f)));
            }

            // Update the power modifier every 1/4 second
            yield return wfs;
        }
    }

    protected override void OnGameTick()
    {
        if (activities != null)
        {
            // Each tick advances the scan and attack activities; nothing happens before OnStart
            // has created the list.
            activities.UpdateActivities();
        }
    }

    #endregion GameEntity

    #region Generation

    /// <summary>
    /// Adds sentinels to the location
    /// </summary>
    public static void AddSentinelsToLocation(LocationGameEntity location)
    {
        // The location supplies pairs of model points and sentinel models.
        var sentinels = location.GetSentinelsAtPoints();

        foreach (var sentinelData in sentinels)
        {
            // pull out for ease
            // to the LocationGameEntity these are what denote a sentinel
            var sentinelPoint = sentinelData.Key;
            var sentinelModel = sentinelData.Value;

            // Get the partition for the sentinel
            var partition = location.GetPartitionForModelPoint(sentinelPoint);
            // If it's not a corridor and it's accessible, we can spawn a sentinel
            if (partition.IsCorridor == false && partition.IsAccessible == true)
            {
                // Each sentinel is parented to the location's entity anchor, placed at the world
                // position converted from its model point, and given its model.
                EntityManager.GetNewGameEntityForWorld<SentinelGameEntity>(location.EntityAnchor.transform,
                    location.ModelToWorldPosition(sentinelPoint),
                    sentinelModel);
            }
        }
    }

    #endregion Generation

    /// <summary>
    /// Called when a sentinel is first sighted by the player
    /// </summary>
    public override void OnFirstSightingByPlayer()
    {
        // Get sentinel user object and ask to become visible
        var sentinelUI = this.GetUserInterfaceObject<SentinelUserInterfaceObject>();
        // Sentinels stay hidden until the player first sees them.
        sentinelUI.RevealSentinel();
    }

    /// <summary>
    /// Deletes the sentinel by recycling, effectively despawning
    /// </summary>
    public override void Delete()
    {
        // Workaround for a bug where pointers are sometimes left around with references to sentinels
        if (EntityManager.DoesEntityExist(this) == false)
        {
            // Returning early when the entity is no longer registered keeps a second Delete call
            // from untagging, removing or recycling the same sentinel twice.
            return;
        }

        TagViewControl.UntagGameObject(gameObject);

        var artifact = this.GetGameModel<ArtifactGameModel>();
        // The placed artifact must be removed from the location before recycling, just as on
        // destruction in TakeDamage.
        ArtifactGameEntity.RemovePlacedArtifactFromLocation(artifact);

        Recycle();
    }
}
