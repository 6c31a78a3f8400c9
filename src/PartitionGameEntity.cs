/*
 * Tracks one room or corridor of the loaded location: its hull integrity, its exploration state,
 * its identifier and the entities, doors and interactables inside it. DoStructuralDamage lowers
 * the model's integrity by a per-damage-method amount. Once integrity reaches the seal threshold,
 * it seals the doors that list this partition, warns one occupant and credits the attacker's hull
 * damage; GetHealthImpact turns the same integrity into an impact value for occupants. After
 * start, a coroutine polls until a nearby deadnaut has line of sight into the partition and then
 * marks it explored, while SetExplorationState carries state across chains of connected corridors.
 * Position lookups by GetEntitiesInPartition need SetPartitionIdentifier to have run first.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The static tuning values below are shared by every partition; the per-instance flags record
/// one-time events for this partition only.
/// </summary>
public class PartitionGameEntity : GameEntity
{
    // Only do it once per mission if destroyed...
    private bool sealedByStructuralDamage = false;

    // Damage methods applied to structural integrity (HULL damage) in partitions..
    private static Dictionary<ArtifactTemplateManager.DamageMethods, float> damageMethodToIntegrity = new Dictionary<ArtifactTemplateManager.DamageMethods, float>()
    {
        { ArtifactTemplateManager.DamageMethods.BALLISTIC, 0.125f },
        { ArtifactTemplateManager.DamageMethods.BEAM, 0.0625f },
        { ArtifactTemplateManager.DamageMethods.BLAST, 0.75f },
    };

    // Base structural integrity damage that every partition receives from a damage claim...
    private static float baseIntegrityDamage = 5f;

    // Integrity level at or below which the partition is sealed; below it deadnauts in it take damage...
    private static float levelToDoDamage = 10f;
    private static float levelAtExplode = 5f;
    // Maximum health impact on deadnauts in a damaged partition...
    private static float deadnautHealthImpact = 5f;
    
    // The partition is allowed to be in one of three know states.  There should be no other number - ever!
    public enum ExplorationStates
    {
        Unexplored = 0,
        PartiallyExplored = 1,
        Explored = 2
    }

    /// <summary>
    /// PartitionSize maps model forms onto these values; None is not produced by it.
    /// </summary>
    public enum PartitionSizes
    {
        Small,
        Medium,
        Large,
        Corridor,
        None
    }
    
    // Only do it once per mission if destroyed...
    private bool exploded = false;

    public PlacesTemplateManager.SignalFactors PrimarySignal {
        get
        {
            return GetGameModel<PartitionGameModel>().PrimarySignal;
        }
    }
    
    /// <summary>
    /// Damage methods missing from the table only log a warning, leaving integrity, sealing and
    /// stats untouched.
    /// </summary>
    public void DoStructuralDamage(ArtifactTemplateManager.DamageMethods damageMethod, DeadnautAgentGameEntity attacker = null) {
        if (!damageMethodToIntegrity.ContainsKey(damageMethod))
        {
            Debug.LogWarning("No structural damage method for " + damageMethod);
            return;
        }

        // Base integrity damage multiplied by the weapon type's factor...
        // The decrease is rounded up to int after every hit.
        float damageAmount = (damageMethodToIntegrity[damageMethod] * baseIntegrityDamage);
        
        // Worked numbers: BLAST is 0.75 × 5 = 3.75, ceiled to 4, so integrity 14 drops to 10 and
        // triggers sealing; BALLISTIC (0.625) and BEAM (0.3125) both ceil to 1 per hit. The clamp
        // floor of 1 means repeated hits keep integrity at 1 or more.
        PartitionGameModel partitionModel = GetGameModel<PartitionGameModel>();

        // This is a 1 to 100 clamp, upper and lower bounds, entire module...
        partitionModel.StructuralIntegrity = Mathf.Clamp(partitionModel.StructuralIntegrity - Mathf.CeilToInt(damageAmount),
            1, 100);

        // Level of damage at which point rooms are cut off
        if (!sealedByStructuralDamage && partitionModel.StructuralIntegrity <= PartitionGameEntity.levelToDoDamage)
        {
            // Seal doors in partition - through its links in partition model to other partitions!
            IEnumerable<DoorGameEntity> doors = EntityManager.GetEntitiesOfType<DoorGameEntity>();
            // Every door entity in the level is scanned, and a door is sealed when its own
            // connection list includes this partition.
            foreach (DoorGameEntity door in doors)
            {
                if (door.ConnectedPartitions.Contains(this))
                {
                    // This should bypass and permanently seal the door...
                    door.SealDoor();
                }
            }

            // Only the first occupant found gets the reaction, so the room raises one
            // decompression note rather than one per deadnaut.
            var deadnauts =
                EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Where(x => x.OccupiedPartition == this);
            if (deadnauts.Any())
            {
                // Send the helpful front end note of no oxygen to any in the partition
                deadnauts.First().TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ROOM_DECOMPRESSED);
            }

                // Set after sealing so later hits below the threshold neither re-seal doors nor
                // repeat the reaction, although integrity keeps falling toward 1.
                sealedByStructuralDamage = true;
        }
        
        // Track the hull damage done by the attacker...
        if (attacker != null)
        {
            // The stat receives the unrounded amount, e.g. 0.625 for a ballistic hit, not the
            // whole point taken from integrity.
            DomainGameEntity.CurrentDomain.KnowledgeManager.StatTracker.AddToStat(
                attacker.GetGameModel<AgentGameModel>(), StatTracker.Stats.DAMAGE_ON_HULL,
                damageAmount);
        }
    }

    // Get a float 0 to PartitionGameEntity.deadnautHealthImpact for health for deadnauts residing in this module,
    // based on current structural integrity of the module, and the integrity level at which point damage occurs
    // to those unlucky trots that are in it...
    public float GetHealthImpact()
    {
        int integrity = GetGameModel<PartitionGameModel>().StructuralIntegrity;
        // At exactly 10 the result is still 0; at the clamp floor of 1 it reaches its maximum, (10
        // − 1) / 10 × 5 = 4.5. The int integrity is divided by a float, so there is no integer
        // truncation.
        if (integrity > PartitionGameEntity.levelToDoDamage) {
            return 0f;
        } else {
            // Scales with lost integrity below the threshold: at 10 it is 0/10 × 5 = 0, at 4 it is 3, so lower
            // integrity yields a larger value.
            return (((PartitionGameEntity.levelToDoDamage - integrity) / PartitionGameEntity.levelToDoDamage) * PartitionGameEntity.deadnautHealthImpact);
        }
    }

    /// <summary>
    /// No per-tick work; reveal checks run in the coroutine started in OnStart.
    /// </summary>
    protected override void OnGameLogicTick()
    {
        
    }


    protected override void OnStart()
    {
        // The poll ends by itself once the partition is explored.
        StartSelfEnablingCoroutine(CheckIfRevealed());
    }

    /// <summary>
    /// Waits 1 s, then checks every 0.1 s; while no location is loaded it just waits, and it stops
    /// as soon as the state is Explored, whether set here or by another caller of
    /// SetExplorationState.
    /// </summary>
    private IEnumerator CheckIfRevealed()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        // One buffer is handed to every Raycast call below and read back after each call.
        List<Point> points = new List<Point>(32);

        yield return new WaitForSeconds(1f);

        while (true)
        {
            if (!LocationGameEntity.IsLocationLoaded)
            {
                yield return wfs;
                continue;
            }

            LocationGameEntity location = LocationGameEntity.CurrentLocation;
            if (ExplorationState == ExplorationStates.Explored)
            {
                yield break;
            }

            IEnumerable<GameEntity> deadnauts = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));
            // Converts the entity's transform to a model cell, used as the far end of the two
            // axis-aligned rays.
            Point partitionCentre = location.WorldToModelPosition(transform.position);
            foreach (DeadnautAgentGameEntity deadnaut in deadnauts)
            {

                // This proximity check is a first-pass
                if (Vector3.Distance(deadnaut.transform.position, transform.position) > 6f) { continue; }

                // We check if the agent can see the partition along the x axis...
                Point raycastPoint = new Point(deadnaut.ModelPosition.X, partitionCentre.Y);
                // Worked case: deadnaut at (3,8) and centre at (10,2) cast first to (3,2), then to
                // (10,8); a hit on any cell of this partition in either ray reveals it.
                location.Raycast(points, deadnaut.ModelPosition, raycastPoint, false);
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    if (location.GetPartitionForModelPoint(points[i]) == this)
                    {
                        // Ignore surrounding partitions when revealed by sight...
                        SetExplorationState(ExplorationStates.Explored, null, true, deadnaut);
                        // Leaves the whole coroutine, not just the loop, so no further polling
                        // happens.
                        yield break;
                    }
                }
                
                // Or we check along the y axis
                raycastPoint = new Point(partitionCentre.X, deadnaut.ModelPosition.Y);
                location.Raycast(points, deadnaut.ModelPosition, raycastPoint, false);
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    if (location.GetPartitionForModelPoint(points[i]) == this)
                    {
                        SetExplorationState(ExplorationStates.Explored, null, true, deadnaut);
                        yield break;
                    }
                }
            }
            yield return wfs;
        }
    }

    private LocationGameEntity parentLocation;
    public LocationGameEntity ParentLocation
    {
        get
        {
            return parentLocation;
        }
    }

    public void SetParentLocation(LocationGameEntity locationEntity)
    {
        parentLocation = locationEntity;
    }

    // Serialized so the field can be set up in the inspector by modellers...
    [SerializeField] private bool isCorridor;
    /// <summary>
    /// Reads the inspector flag, not the model's partition form, so it can disagree with
    /// PartitionSize and IsShortCorridor, which read the form.
    /// </summary>
    public bool IsCorridor
    {
        get
        {
            return isCorridor;
        }
    }

    public bool IsAccessible
    {
        get
        {
            // Safety check - the model can be null when accessed after quitting a mission
            PartitionGameModel gm = GetGameModel<PartitionGameModel>();
            if (gm == null)
            {
                return false;
            }
            return !(GetGameModel<PartitionGameModel>().InAccessible);
        }
    }

    /// <summary>
    /// True only for the SM_CORRIDOR and ENT_CORRIDOR forms.
    /// </summary>
    public bool IsShortCorridor
    {
        get
        {
            // Recycled entities in editor can have a null partition game model here...
            if (GameModel != null) {
                PartitionGameModel gm = GetGameModel<PartitionGameModel>();
                return gm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SM_CORRIDOR ||
                    gm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.ENT_CORRIDOR;
            }
            return false;
        }
    }

    private HashSet<PartitionGameEntity> connections;
    /// <summary>
    /// Built on first read from the model's connections via the current location's
    /// PartitionsByModel, then cached; later changes to the model's connections or to the current
    /// location are not picked up. A connection without an entry in that dictionary throws on the
    /// lookup.
    /// </summary>
    public HashSet<PartitionGameEntity> ConnectedPartitions
    {
        get
        {
            if (connections == null)
            {
                PartitionGameModel gm = GetGameModel<PartitionGameModel>();
                LocationGameEntity location = LocationGameEntity.CurrentLocation;
                connections = new HashSet<PartitionGameEntity>(gm.connections.Select(x => location.PartitionsByModel[x]));
            }

            return connections;
        }
    }

    /// <summary>
    /// Every partition starts Unexplored and changes only through SetExplorationState.
    /// </summary>
    private ExplorationStates explorationState = ExplorationStates.Unexplored;
    public ExplorationStates ExplorationState
    {
        get
        {
            return explorationState;
        }
    }

    public PartitionSizes PartitionSize
    {
        get
        {
            PartitionGameModel gm = GetGameModel<PartitionGameModel>();
            if (gm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.SMALL) 
            {
                return PartitionSizes.Small;
            }
            else if (gm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.MEDIUM) 
            {
                return PartitionSizes.Medium;
            }
            else if (gm.partitionForm.partitionFormType == PlacesTemplateManager.PartitionForms.LARGE) 
            {
                return PartitionSizes.Large;
            }
            // Every other form, including both corridor forms, falls through to Corridor.
            return PartitionSizes.Corridor;
        }
    }

    /// <summary>
    /// The state is assigned without any ordering check, so callers can also move a partition back
    /// to a lower state. Explored marks all of the model's knowledge known, and the UI is told the
    /// old and new state on every call.
    /// </summary>
    public void SetExplorationState(ExplorationStates state, 
                                    HashSet<PartitionGameEntity> setPartitions = null, 
                                    bool ignoreSurroundingPartitions = false,
                                    DeadnautAgentGameEntity exploringAgent = null)
    {
        ExplorationStates previousState = explorationState;
        explorationState = state;
        if (state == ExplorationStates.Explored)
        {
            PartitionGameModel pgm = this.GetGameModel<PartitionGameModel>();
            if (pgm.Knowledge != null)
            {
                pgm.Knowledge.SetKnownAll(null);
            }
        }

        if (exploringAgent != null)
        {
            // The new-room reaction fires only for a non-corridor, on an actual change to
            // Explored, with an agent given, so re-setting Explored stays silent.
            if (!this.IsCorridor && state == ExplorationStates.Explored && state != previousState)
            {
                exploringAgent.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.NEW_ROOM_DISCOVERED, this);
            }
        }

        PartitionUserInterfaceObject uio = this.GetUserInterfaceObject<PartitionUserInterfaceObject>();
        uio.UpdateExplorationState(previousState, state);

        // propagate exploration state to other corridors
        if (this.IsCorridor && !ignoreSurroundingPartitions)
        {
            // The shared set stops the recursion on loops: for corridors A-B-C-A, A adds itself
            // and calls B, B calls C, C finds A and B already present, and A then skips C. Only
            // corridor neighbours are visited, recursive calls pass no agent and use the default
            // propagation, and a non-corridor caller does not propagate at all.
            if (setPartitions == null)
            {
                setPartitions = new HashSet<PartitionGameEntity>();
            }
            setPartitions.Add(this);

            PartitionGameModel gameModel = this.GetGameModel<PartitionGameModel>();
            foreach (PartitionGameModel partition in gameModel.connections)
            {
                PartitionGameEntity partitionEntity = LocationGameEntity.CurrentLocation.PartitionsByModel[partition];
                if (partitionEntity.isCorridor && !setPartitions.Contains(partitionEntity))
                {
                    partitionEntity.SetExplorationState(state, setPartitions);
                }
            }
        }
    }

    public bool HasExploded
    {
        get
        {
            return exploded;
        }
    }
    
    /// <summary>
    /// Nothing in this class clears the flag again.
    /// </summary>
    public void MarkAsExploded()
    {
        exploded = true;
    }

    // NOTE - these numbers are NOT recycled between levels...
    private int id = -1;
    /// <summary>
    /// Shared by all partitions and only ever incremented, so ids keep rising from one level to the
    /// next.
    /// </summary>
    private static int nextAvailableID = 0;
    /// <summary>
    /// Ids follow call order, e.g. the first three partitions set get 0, 1 and 2; a second call on
    /// the same partition throws.
    /// </summary>
    public void SetPartitionIdentifier()
    {
        if (id == -1)
        {
            id = nextAvailableID;
            nextAvailableID += 1;
        }
        else
        {
            throw new Exception("Partition id already set!");
        }
    }

    public int PartitionIdentifier
    {
        get
        {
            return id;
        }
    }

    public HashSet<T> GetEntitiesInPartition<T>() where T : GameEntity
    {
        // Runs the type-based lookup and casts each result to T.
        return new HashSet<T>(GetEntitiesInPartition(typeof(T)).Cast<T>());
    }

    public HashSet<GameEntity> GetEntitiesInPartition(Type entityType)
    {
        HashSet<GameEntity> entities = new HashSet<GameEntity>();

        // Without an identifier there are no cells to look up, so the result is empty.
        if (id == -1)
        {
            return entities;
        }

        LocationGameEntity location = LocationGameEntity.CurrentLocation;
        IEnumerable<Point> cells = location.GetAllCellsInPartition(id);
        IEnumerable<GameEntity> gameEntities = EntityManager.GetEntitiesOfType(entityType);

        foreach (GameEntity entity in gameEntities)
        {
            bool pointValid = false;
            Point entityPt = location.WorldToModelPosition(entity.transform.position, out pointValid);
            // An entity counts as inside when the model cell of its transform is one of the
            // partition's cells; every entity of the requested type is tested.
            if (cells.Contains(entityPt))
            {
                entities.Add(entity);
            }
        }

        return entities;
    }

    public DoorGameEntity[] GetConnectedDoors()
    {
        // Only doors registered through LinkInteractorToPartition are returned, not doors found by
        // position.
        return linkedInteractors.OfType<DoorGameEntity>().ToArray();
    }

    /// <summary>
    /// A set, so linking the same interactor twice has no extra effect.
    /// </summary>
    HashSet<IGameEntityInteractable> linkedInteractors = new HashSet<IGameEntityInteractable>();
    public void LinkInteractorToPartition(IGameEntityInteractable interactor)
    {
        linkedInteractors.Add(interactor);
    }

    public IEnumerable<IGameEntityInteractable> GetInteractiveGameEntities()
    {
        // Scans entities of every type inside the partition, adds the linked interactors without
        // duplicates, and filters on IsInteractable as the sequence is enumerated.
        IEnumerable<IGameEntityInteractable> ents = GetEntitiesInPartition<GameEntity>().OfType<IGameEntityInteractable>();
        if (linkedInteractors.Count > 0)
        {
            ents = ents.Union(linkedInteractors);
        }
        return ents.Where(x => x.IsInteractable);
    }

    /// <summary>
    /// Candidate cells are the target, if unblocked, followed by the accessible cells around it.
    /// The first obeying deadnaut takes the free target itself, and each later one takes the
    /// remaining candidate nearest to it. Once candidates run out, the exact target is used again.
    /// </summary>
    public void OrderDeadnautsToPosition(IEnumerable<DeadnautAgentGameEntity> deadnauts, Vector3 position)
    {
        bool triggered = false;
        Point target = LocationGameEntity.CurrentLocation.WorldToModelPosition(position);
        List<Point> lastKnownCrewPositions = new List<Point>(16);
        
        if (!LocationGameEntity.CurrentLocation.IsPointBlocked(target))
        {
            lastKnownCrewPositions.Add(target);
        }
        lastKnownCrewPositions.AddRange(LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(target));

        foreach (var deadnaut in deadnauts)
        {
            // Deadnauts that are ignoring orders or have selective deafness only flash an icon and
            // do not use up a candidate cell.
            var ignoreOrders = deadnaut.Activities.GetPerformingActivity<IgnoreOrderCooldownActivity>(-1);
            var selectiveDeafness =
                deadnaut.Activities.IsPerformingActivity<FlawSelectiveDeafnessActivity>(-1);
            // Do some FX
            if (selectiveDeafness || (ignoreOrders != null && ignoreOrders.IsIgnoringOrders))
            {
                AgentDisconnectUISpecialEffect effect = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>()
                    .GetUISpecialEffect<AgentDisconnectUISpecialEffect>();

                if (effect != null)
                {
                    effect.FlashDisconnectIcon();
                }

                continue;
            }

            // Lane 0 is cleared before the move is added to that same lane, so the order replaces
            // whatever the deadnaut was doing there.
            deadnaut.Activities.ClearLane(0);
            deadnaut.Activities.RemoveAllActivitiesOfType<RememberPreferredCombatTargetActivity>();

                deadnaut.SetAdhocOrderGroup(deadnauts);

                Point pointTarget = target;
                // E.g. target free with two neighbours: the first deadnaut gets the target and the
                // second gets the nearer neighbour. If the target is blocked, list[0] is a
                // neighbour, so every deadnaut picks the nearest remaining cell.
                if (lastKnownCrewPositions.Count > 0)
                {
                    if (lastKnownCrewPositions[0] != target)
                    {
                        Point other = lastKnownCrewPositions.OrderBy(x => Vector3.Distance(LocationGameEntity.CurrentLocation.ModelToWorldPosition(x), deadnaut.transform.position)).First();
                        pointTarget = other;
                    }
                    lastKnownCrewPositions.Remove(pointTarget);
                }

                MoveActivity activity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(pointTarget), false);
                deadnaut.Activities.Add(activity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);

            // The order-received reaction is raised once per call, by the first deadnaut that
            // obeys.
            if (!triggered) {
                triggered = true;
                deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED, deadnaut);
            }
        }
    }
}
