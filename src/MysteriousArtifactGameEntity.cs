using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Combat;

/// <summary>
/// Destructible scenery that respawns dead enemies it controls; it takes fixed damage, is never
/// hostile and blocks paths as a static collider.
/// </summary>
public class MysteriousArtifactGameEntity : GameEntity, ICombatTarget, IGameEntityPathCollider {
    private const float startingHealth = 100f;
    private float health = startingHealth;

    /// <summary>
    /// One shared empty array; attackers are never tracked, so Add and RemoveAttacker do nothing.
    /// </summary>
    private static ICombatAttacker[] artifactAttackersCache = new ICombatAttacker[0];
    //--- ICombatTarget methods ---
    IEnumerable<ICombatAttacker> ICombatTarget.Attackers => artifactAttackersCache;

    void ICombatTarget.AddAttacker(ICombatAttacker attacker) { }
    void ICombatTarget.RemoveAttacker(ICombatAttacker attacker) { }

    Defence ICombatTarget.GetDefence() {
        DefaultDefence d = new DefaultDefence();
        // Zero defence on both parameters, so no reduction applies before the fixed damage.
        d.SetDefenceParameters(0, 0);
        return d;
    }

    void ICombatTarget.TakeDamage(float damage) {
        // The incoming damage is ignored: every hit removes 3.6 to 4.4 health, so the 100 starting
        // health lasts about 23 to 28 hits.
        damage = 4 * Random.Range(0.9f, 1.1f);
        health = Mathf.Max(0, health - damage);

        if (health <= 0) {
            // The model is removed only when one is attached; the fade-out and recycle below run
            // either way.
            if (GameModel != null) {
                LocationGameEntity.CurrentLocation.RemoveArtifactFromModel(GetGameModel<ArtifactGameModel>());
            }
            LocationUserInterfaceObject locationUIObject = LocationGameEntity.CurrentLocation.GetUserInterfaceObject<LocationUserInterfaceObject>();
            MysteriousArtifactUserInterfaceObject mysteriousArtifactUserInterfaceObject = GetUserInterfaceObject<MysteriousArtifactUserInterfaceObject>();
            // The UI object is kept (destroyUI false) so its mesh, material, alpha and colour can
            // feed the fade-out played on the location UI.
            locationUIObject.PlayFadeOutAnimationForMeshAndMaterial(mysteriousArtifactUserInterfaceObject.GetComponent<MeshFilter>().sharedMesh, mysteriousArtifactUserInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial, mysteriousArtifactUserInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial.GetFloat("_Alpha"),
                mysteriousArtifactUserInterfaceObject.GetComponent<MeshRenderer>().sharedMaterial.GetColor("_Color"), mysteriousArtifactUserInterfaceObject.transform.position, mysteriousArtifactUserInterfaceObject.transform.rotation);
            Recycle(forceDestroyEntity: false);
        }
    }

    void ICombatTarget.ApplyAttackEffects(Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Projectile projectile) { }

    bool ICombatTarget.IsValidTarget {
        get {
            if (health <= 0) {
                return false;
            }
            if (!EntityManager.DoesEntityExist(this)) {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Aim point sits 0.14 units above the pivot.
    /// </summary>
    Vector3 ICombatTarget.Position => transform.position + new Vector3(0, 0.14f, 0);

    bool ICombatTarget.DoHitCheck(Projectile projectile) {
        return DoHitCheckOnGameEntity(projectile);
    }

    float ICombatTarget.Health => health;

    bool ICombatTarget.IsHostileToAttacker(ICombatAttacker attacker) {
        return false;
    }
    //--- End of ICombatTarget methods ---

    //--- IGameEntityPathCollider methods ---
    bool IGameEntityPathCollider.IsCollidable => true;

    bool IGameEntityPathCollider.IsStatic => true;

    /// <summary>
    /// Before a location loads there is no model grid, so Point.Empty is reported.
    /// </summary>
    Point IGameEntityPathCollider.Position => LocationGameEntity.IsLocationLoaded ? LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position) : Point.Empty;
    //--- End of IGameEntityPathCollider methods ---

    protected override void OnStart() {
        StartSelfEnablingCoroutine(CheckForRespawns());
    }

    private IEnumerator CheckForRespawns() {
        // Wait until the location is loaded.
        while (!LocationGameEntity.IsLocationLoaded) {
            yield return null;
        }

        // The interval is picked once per artifact, so each one keeps its own fixed period between
        // 50 and 60 seconds.
        WaitForSeconds wfs = new WaitForSeconds(Random.Range(50f, 60f));
        ArtifactGameModel model = GetGameModel<ArtifactGameModel>();

        // Respawn points are gathered once; corridors and non-open partitions are excluded.
        IEnumerable<Point> respawnPoints = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position)).Where(p => LocationGameEntity.CurrentLocation.GetPartitionForModelPoint(p) is PartitionGameEntity partition && !partition.IsCorridor && partition.IsAccessible);
        HashSet<EnemyAgentGameModel> controlledEnemies;
        while (true) {
            // At most one dead enemy is revived per interval, so several deaths come back one by
            // one.
            controlledEnemies = model.GetControlledEnemies();
            foreach (EnemyAgentGameModel enemy in controlledEnemies) {
                if (enemy.IsDead) {
                    // The dead flag is cleared before placement so the same model is reused rather
                    // than copied.
                    enemy.IsDead = false;
                    LocationGameEntity.CurrentLocation.CreateAndPlaceEnemy(NumericUtilities.Random(respawnPoints), enemy);
                    break; // break out of foreach loop, wait for set amount of time then try respawn again
                }
            }
            yield return wfs;
        }
    }

    /// <summary>
    /// Runs when a location starts; each artifact gets at most one point, and any artifact without
    /// a valid free point is silently skipped.
    /// </summary>
    public static void AddMysteriousArtifactsToLocation(LocationGameEntity location) {
        // For orphan artifacts, we spawn them at partitions that define locations (i.e. have text descriptions associated).
        // Unlike other Artifact game entities, these ones are added to everywhere when locations start, not when encountered.
        Dictionary<Point, ArtifactGameModel> spawnPointsToArtifacts = location.GetMysteriousArtifactsAtPoints();
        // Tracks points already used so two artifacts never share a placement point.
        HashSet<Point> placedArtifactPoints = new HashSet<Point>();
        foreach (KeyValuePair<Point, ArtifactGameModel> kvp in spawnPointsToArtifacts) {
            Point point = kvp.Key;
            ArtifactGameModel model = kvp.Value;

            // If we already have an artifact at that location, or the location contains a described object (likely a significant artifact or an orphan one),
            // try to find an adjacent point instead; fail to find a valid one means the artifact won't spawn at all.
            Point compatiblePoint;
            if (!location.CheckAndSubstitutePlacementPoint(point, out compatiblePoint, placedArtifactPoints))
                continue;

            // If we're inside a corridor or a closed room, we don't spawn the pickup, because players aren't supposed to enter here.
            // An alternative would be to respawn it somewhere else; however, this would require a game entity independent of location instantiation.
            PartitionGameEntity targetPartition = location.GetPartitionForModelPoint(compatiblePoint);
            // Corridors and inaccessible partitions are skipped rather than relocated.
            if (targetPartition.IsCorridor || !targetPartition.IsAccessible)
                continue;

            EntityManager.GetNewGameEntityForWorld<MysteriousArtifactGameEntity>(location.EntityAnchor.transform, location.ModelToWorldPosition(compatiblePoint), model);
        }
    }

    public override void OnFirstSightingByPlayer() {
        MysteriousArtifactUserInterfaceObject obj = GetUserInterfaceObject<MysteriousArtifactUserInterfaceObject>();
        obj.RevealArtifact();
        // Only the first visible deadnaut reacts, so the reveal line plays once.
        IEnumerable<DeadnautAgentGameEntity> deadnauts = GetGameEntitiesVisibleTo().OfType<DeadnautAgentGameEntity>();
        if (deadnauts.Any()) {
            deadnauts.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ARTIFACT_REVEALED, null);
        }
    }
}
