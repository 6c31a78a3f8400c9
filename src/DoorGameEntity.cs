/*
 * Models a door as a combat target, a hackable network node, an interactable, a sight occluder, a
 * path collider and a powered object, all driven by a Closed/Open state plus a lock flag and a
 * hit-point pool. Player orders arrive through ProcessInteractionOption: outside hacking it queues
 * a walk and an open or close activity on a selected agent, and inside the hacking state it starts
 * a hack that later calls OnSuccessfulHack. Positions, grid cell, hatch bounds and colliders are
 * read lazily by CacheDoorInfo and reused until UpdateDoorCache or ResetGameEntity clears the
 * flag. The static AddDoorsToLocation spawns and positions doors between partitions while a
 * location is generated. A coroutine started in OnStart keeps the reported power level fresh.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

using UnityEngine;

/// <summary>
/// The game entity represent door objects within the game.
/// </summary>
public class DoorGameEntity : GameEntity, Combat.ICombatTarget, IGameEntityHackable, IGameEntityInteractable, IGameEntityOccluder, IGameEntityPathCollider, IGameEntityPowered
{
    /// <summary>
    /// Closed is the value doorState starts with and the value ResetGameEntity restores.
    /// </summary>
    public enum DoorStates
    {
        Closed = 0,
        Open = 1,
    }

    /// <summary>
    /// Whether or not the door should start in an open state (can be toggled).
    /// </summary>
    [SerializeField]
    private bool startsOpen;
    /// <summary>
    /// Whether or not the door has been unlocked (can no longer be manually hacked).
    /// </summary>
    private bool isLocked = true;
    /// <summary>
    /// Built once by GetGridConnections: one grid step in front of and one behind the door. Cleared
    /// by ResetGameEntity so it is rebuilt for the new placement.
    /// </summary>
    private Vector3[] gridConnections;
    /// <summary>
    /// Three points built once by GetPointsVisibleFrom: the door centre followed by the two grid
    /// connection points.
    /// </summary>
    private Vector3[] visibilityPositions;
    /// <summary>
    /// Time taken until the door has been unlocked manually (< 0 if not being manually unlocked)
    /// </summary>
    private float unlockTime = -1f;
    /// <summary>
    /// The time at which the door was last interacted with.
    /// </summary>
    private float lastInteractionTimestamp = -1f;
    /// <summary>
    /// Read by collision, occlusion, targeting and interaction code; it has no side effects when
    /// changed through DoorState.
    /// </summary>
    private DoorStates doorState = DoorStates.Closed;
    /// <summary>
    /// Agent's manually unlocking the door will be highlighted with move lines.
    /// </summary>
    private DeadnautAgentGameEntity interactingDeadnaut;

    /// <summary>
    /// Filled on first read of ConnectedPartitions while empty, and cleared by ResetGameEntity so
    /// the next read recomputes it.
    /// </summary>
    private HashSet<PartitionGameEntity> connections = new HashSet<PartitionGameEntity>();
    /// <summary>
    /// Created on the first GetDefence call and dropped on reset.
    /// </summary>
    private Combat.Defence cachedDefence = null;
    private Combat.ICombatAttacker[] attackers = new Combat.ICombatAttacker[0];
    /// <summary>
    /// Grid cell of the door, written by CacheDoorInfo. It is the position reported to pathing and
    /// occlusion.
    /// </summary>
    private Point cachedModelPoint;
    /// <summary>
    /// Two entries filled by the door UI's GetHatchRendererBounds; CacheDoorInfo reads the vertical
    /// extent of the first.
    /// </summary>
    private Bounds[] cachedBounds;
    /// <summary>
    /// World position captured when the cache was built, so it goes stale if the door moves before
    /// UpdateDoorCache runs.
    /// </summary>
    private Vector3 doorPosition;
    /// <summary>
    /// Hit points, starting at 100 and clamped at 0 by TakeDamage; reaching 0 destroys the door.
    /// </summary>
    private float doorStrength = 100;
    private DoorUserInterfaceObject cachedUI;
    /// <summary>
    /// Guards CacheDoorInfo. UpdateDoorCache and ResetGameEntity set it false to force a rebuild.
    /// </summary>
    private bool cached = false;
    private Vector3 worldOrigin;
    /// <summary>
    /// Every BoxCollider under the door, inactive ones included. DoHitCheck tests each of them.
    /// </summary>
    private BoxCollider[] cachedColliders;
    /// <summary>
    /// Any interactions that require the player to be in the map game state should be assigned here
    /// </summary>
    private static Type[] validGameStates;
    /// <summary>
    /// The door is enabled by default, but if it's ever next to a map exit that is not implemented, it
    /// will be disabled.
    /// </summary>
    private bool canInteract = true;
    /// <summary>
    /// Partition resolved lazily by OccupiedPartition and kept until ResetGameEntity clears it.
    /// </summary>
    private PartitionGameEntity networkPartition;
    /// <summary>
    /// Written every 0.1 s by UpdateCaches; -1 marks a partition whose power is damaged.
    /// </summary>
    private float cachedPowerLevel;

    #region Combat.ICombatTarget
    System.Collections.Generic.IEnumerable<Combat.ICombatAttacker> Combat.ICombatTarget.Attackers { get { return attackers; } }

    void Combat.ICombatTarget.AddAttacker(Combat.ICombatAttacker attacker)
    {

    }

    void Combat.ICombatTarget.RemoveAttacker(Combat.ICombatAttacker attacker)
    {
        
    }

    /// <summary>
    /// The default defence is created on first request and the same instance is returned
    /// afterwards.
    /// </summary>
    Combat.Defence Combat.ICombatTarget.GetDefence()
    {
        if (cachedDefence == null)
        {
            cachedDefence = new Combat.DefaultDefence();
        }
        return cachedDefence;
    }

    /// <summary>
    /// Damage applies only while strength is above 0, so hits after destruction are ignored and the
    /// destruction branch runs at most once. Example: at 100, a 30 hit leaves 70 and flashes the
    /// door; a further 120 hit clamps to 0 and runs the destruction steps.
    /// </summary>
    void Combat.ICombatTarget.TakeDamage(float damage)
    {
        if (doorStrength > 0)
        {
            doorStrength = Mathf.Max(0, doorStrength - damage);
            if (doorStrength == 0)
            {
                // Turn off the indicator and cursor highlight effect
                TagViewControl.UntagGameObject(this.gameObject);

                // Play destruction effects
                GetUserInterfaceObject<DoorUserInterfaceObject>().PlayDoorExplodeEffect(0.0125f);
                GetComponent<SoundEmitter>().PlaySound("Destroy");
                TransitionManager.DoGameCameraShake(0.4f, 0.01f);

                // Reveal connected partitions
                foreach(PartitionGameEntity connection in ConnectedPartitions)
                {
                    connection.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
                    for(int i = 0; i < 5; i++)
                    {
                        connection.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
                    }
                }

                // Do the door removal
                StartCoroutine(DoRemoveDoor());
}
            else
            {
                // A hit that leaves strength above 0 only plays the damage flash.
                GetUserInterfaceObject<DoorUserInterfaceObject>().DoDamageFlash();
            }
        }
    }

    /// <summary>
    /// Not a target if the entity is gone, fully open, or already playing its destroy sequence. The
    /// destroyed check comes first so the UI lookup only runs on a live entity.
    /// </summary>
    bool Combat.ICombatTarget.IsValidTarget
    {
        get
        {
            if (MonoBehaviourBase.IsNullOrDestroyed(this)) return false;
            DoorUserInterfaceObject doorUI = GetUserInterfaceObject<DoorUserInterfaceObject>();
            if (DoorState == DoorStates.Open)
            {
                return false;
            }
            else if (doorUI.BeingDestroyed)
            {
                return false;
            }
            return true;
        }
    }

    void Combat.ICombatTarget.ApplyAttackEffects(Combat.Attack attack, List<ArtifactTemplateManager.DamageCriticals> effects, Combat.Projectile projectile)
    {
        
    }

    /// <summary>
    /// Aim point is the cached door position raised by 0.115, the same offset InteractorWorldOrigin
    /// returns.
    /// </summary>
    Vector3 Combat.ICombatTarget.Position
    {
        get {
            CacheDoorInfo();
            return doorPosition + new Vector3(0, 0.115f, 0);
        }
    }

    /// <summary>
    /// An open door that has finished animating lets shots through; one still swinging blocks them.
    /// Projectiles more than 1 unit from the door are rejected before any collider work.
    /// </summary>
    bool Combat.ICombatTarget.DoHitCheck(Combat.Projectile projectile)
    {
        CacheDoorInfo();
        bool animating = cachedUI.IsAnimating;

        if (doorState == DoorStates.Open && !animating)
        {
            return false;
        }

        if (Vector3.Distance(projectile.Position, this.transform.position) > 1f)
        {
            return false;
        }

        // The ray starts at the projectile's current position and points back along its path. A
        // zero direction is rejected because it cannot be cast.
        Ray projectileRay = new Ray(projectile.Position, projectile.ReverseDirection);
        if(projectileRay.direction == Vector3.zero)
        {
            return false;
        }

        // Ray length is the distance moved since the last step, floored at 0.001 so a projectile
        // that did not move still gets a test. Example: previous (0,0,0), current (0.2,0,0) gives
        // a 0.2 ray pointing back toward the origin.
        float projectileMoveDistance = Mathf.Max(0.001f, Vector3.Distance(projectile.PreviousPosition, projectile.Position));

        // A hit is either the current point lying inside a collider's bounds or the backward ray
        // crossing a collider within the step length. This catches projectiles that passed through
        // between frames.
        for(int i = 0; i < cachedColliders.Length; i++)
        {
            if(cachedColliders[i].bounds.Contains(projectile.Position))
            {
                return true;
            }

            RaycastHit hit;
            if (cachedColliders[i].Raycast(projectileRay, out hit, projectileMoveDistance))
            {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region IGameEntityPathCollider
    /// <summary>
    /// Paths are blocked while the door is closed or still animating open; only a fully settled
    /// open door lets paths through.
    /// </summary>
    bool IGameEntityPathCollider.IsCollidable
    {
        get {
            if(doorState == DoorStates.Closed)
            {
                return true;
            }

            DoorUserInterfaceObject ui = GetUserInterfaceObject<DoorUserInterfaceObject>();
            if(ui.IsAnimating && doorState == DoorStates.Open)
            {
                return true;
            }

            return false;
        }
    }

    Point IGameEntityPathCollider.Position
    {
        get {
            CacheDoorInfo();
            return cachedModelPoint;
        }
    }
    #endregion

    #region IGameEntityInteractable
    /// <summary>
    /// Returns the accessible cells around the door cell. With a partition given, only cells inside
    /// that partition are kept; with null, every side is allowed.
    /// </summary>
    IEnumerable<Point> IGameEntityInteractable.GetAccessiblePoints(PartitionGameEntity activePartition)
    {
        CacheDoorInfo();
        IEnumerable<Point> points = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(cachedModelPoint);
        if (activePartition != null)
        {
            IEnumerable<Point> partitionCells = LocationGameEntity.CurrentLocation.GetAllCellsInPartition(activePartition);
            points = points.Intersect(partitionCells);
        }
        return points;
    }

    /// <summary>
    /// A new interaction object is built on each read. Hidden doors offer nothing, closed doors
    /// offer opening and open doors offer closing.
    /// </summary>
    IInteraction IGameEntityInteractable.DefaultInteraction
    {
        get {
            if (Visibility == GameEntity.GameEntityVisibilityStates.NotVisible)
            {
                return null;
            }
            else if (doorState == DoorStates.Closed)
            {
                OpenDoorGameEntityInteraction interaction = new OpenDoorGameEntityInteraction();
                interaction.SetInteractor(this);
                return interaction;
            }
            else if (doorState == DoorStates.Open)
            {
                CloseDoorGameEntityInteraction interaction = new CloseDoorGameEntityInteraction();
                interaction.SetInteractor(this);
                return interaction;
            }
            return null;
        }
    }

    IEnumerable<IInteraction> IGameEntityInteractable.GetPossibleInteractions()
    {
        // Only the interaction for the door's current state is possible.
        IInteraction defaultInteraction = (this as IGameEntityInteractable).DefaultInteraction;
        return defaultInteraction == null ? new IInteraction[0] : new IInteraction[] { defaultInteraction };
    }

    /// <summary>
    /// Offset above the door origin where interaction effects anchor, matching the combat aim
    /// height.
    /// </summary>
    Vector3 IGameEntityInteractable.InteractorWorldOrigin
    {
        get { return new Vector3(0, 0.115f, 0); }
    }
    #endregion

    #region IGameEntityOccluder
    /// <summary>
    /// Blocks sight whenever the state is Closed, including while it is animating open.
    /// </summary>
    bool IGameEntityOccluder.IsOccluding
    {
        get { return DoorState == DoorStates.Closed; }
    }

    Point IGameEntityOccluder.Position
    {
        get { CacheDoorInfo();
            return cachedModelPoint; }
    }
    #endregion

    #region IGameEntityInteractable

    /// <summary>
    /// False only after DisableDoor, until ResetGameEntity restores it.
    /// </summary>
    bool IGameEntityInteractable.IsInteractable
    {
        get
        {
            return canInteract;
        }
    }

    float Combat.ICombatTarget.Health
    {
        get
        {
            return doorStrength;
        }
    }

    #endregion

    bool IGameEntityInteractable.IsCursorInteractorOnly
    {
        get {
            return false;
        }
    }

    /// <summary>
    /// Not static because collidability changes with the door state and animation.
    /// </summary>
    bool IGameEntityPathCollider.IsStatic
    {
        get {
            return false;
        }
    }

    /// <summary>
    /// Text is chosen in priority order: manual unlock countdown, then the animation in progress,
    /// then the action the resting state offers. Example: unlockTime 3 shows "UNLOCKING... 3.0s".
    /// </summary>
    string IGameEntityInteractable.UpdateInteractionText()
    {
        DoorUserInterfaceObject userInterface = GetUserInterfaceObject<DoorUserInterfaceObject>();

        // Force update interaction text if being unlocked 
        if (IsBeingManuallyHacked)
        {
            return string.Format("UNLOCKING... {0:0.0}s", unlockTime);
        } else if (userInterface.IsAnimating)
        {
            if (DoorState == DoorStates.Closed) {
                // If the door is closed, it can either be unlocking or opening
                if (isLocked) return "UNLOCKING...";
                else return "OPENING...";
            }
            else
            {
                return "CLOSING...";
            }
        }

        if (DoorState == DoorStates.Closed)
        {
            if (isLocked) return "UNLOCK";
            else return "OPEN";
        }
        else
        {
            return "CLOSE";
        }
    }

    /// <summary>
    /// Needs at least one selected agent. In the hacking state the hacking agent is used; otherwise
    /// the best hacker is picked, falling back to the first selected agent.
    /// </summary>
    string[] IGameEntityInteractable.ProcessInteractionOption(string option)
    {
        // Check for valid deadnaut
        List<DeadnautAgentGameEntity> agents = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
        if(agents.Count == 0)
        {
            return null;
        }

        // Find the best deadnaut for the job
        bool isHacking = GameStateManager.IsGameStateActive<MapHackingGameState>();
        DoorUserInterfaceObject userInterface = GetUserInterfaceObject<DoorUserInterfaceObject>();
        Point doorModelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position);
        Point accessPoint = Point.Empty;
        DeadnautAgentGameEntity deadnaut;

        if (isHacking)
        {
            deadnaut = MapHackingGameState.HackingDeadnaut;
        }
        else if (!DeadnautAgentGameEntity.GetBestDeadnautForAction(agents, ActionManager.ACTIONS.HACK, out deadnaut, true))
        {
            // Just choose the first one
            deadnaut = agents.First();
        }

        // Outside hacking, an accessible cell next to the door, closest to the agent, is required;
        // without one no order is given.
        if (!isHacking && !LocationGameEntity.CurrentLocation.GetClosestAccessiblePointNextToPointFromPoint(deadnaut.ModelPosition, doorModelPosition, out accessPoint))
        {
            // Can't find accessible point next to door
            return null;
        }

        // An agent that cannot receive orders flashes its disconnect icon if it has one, and the
        // request ends.
        bool canDeadnautReceiveOrders = GlitchManager.CanDeadnautReceiveOrders(deadnaut);
        if (!canDeadnautReceiveOrders)
        {
            // No orders can be received right now
            AgentDisconnectUISpecialEffect glitch = deadnaut.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().GetUISpecialEffect<AgentDisconnectUISpecialEffect>();
            if (glitch != null)
            {
                glitch.FlashDisconnectIcon();
            }
            return null;
        }

        // Requests made while the door is animating fall through both branches and do nothing.
        if (DoorState == DoorStates.Closed && !userInterface.IsAnimating)
        {
            // Open the door
            if (!isHacking)
            {
                // The agent gets a move to the access cell and an open-door activity, both added
                // with the UniqueAndOverwrite rule, followed by the order acknowledgement.
                MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(accessPoint), false);
                deadnaut.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

                OpenDoorActivity openActivity = new OpenDoorActivity(this);
                deadnaut.Activities.Add(openActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);

                deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED);
            }
            else // Hack the door!
            {
                NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
            }
        }
        else if (DoorState == DoorStates.Open && !userInterface.IsAnimating)
        {
            // Close the door
            if (!isHacking)
            {
                if (!canDeadnautReceiveOrders)
                {
                    return null;
                }

                // Same ordering pattern as opening, but with a close-door activity.
                MoveActivity moveActivity = new MoveActivity(LocationGameEntity.CurrentLocation.ModelToWorldPosition(accessPoint), false);
                deadnaut.Activities.Add(moveActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite);

                CloseDoorActivity closeActivity = new CloseDoorActivity(this);
                deadnaut.Activities.Add(closeActivity, 0, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, 1);

                deadnaut.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.ORDER_RECEIVED);
            }
            else
            {
                NetworkNodeUserInterfaceObject.InitiateCurrentHack(this);
            }
        }
        
        // Do not do default important log result
        return null;
    }

    /// <summary>
    /// One array is built on first call and shared by every door.
    /// </summary>
    Type[] IGameEntityInteractable.GetValidGameStates()
    {
        if (validGameStates == null)
        {
            validGameStates = new Type[] { typeof(MapGameState), typeof(MapHackingGameState) };
        }
        return validGameStates;
    }

    /// <summary>
    /// During hacking, hovering marks this door as the current hack target; leaving clears it.
    /// </summary>
    void IGameEntityInteractable.OnInteractionMouseOver()
    {
        bool isHacking = GameStateManager.IsGameStateActive<MapHackingGameState>();
        if (isHacking)
        {
            NetworkNodeUserInterfaceObject.SetCurrentHackableEntity(this);
        }
    }

    void IGameEntityInteractable.OnInteractionMouseExit()
    {
        bool isHacking = GameStateManager.IsGameStateActive<MapHackingGameState>();
        if (isHacking)
        {
            NetworkNodeUserInterfaceObject.ClearCurrentHackableEntity();
        }
    }

    /// <summary>
    /// A hack that would close the door is ignored while an agent stands on the door cell.
    /// </summary>
    void IGameEntityHackable.OnSuccessfulHack(float hackSkill)
    {
        // Ignore if we're trying to close the door but can't do so due to an agent in the partition
        if (DoorState == DoorStates.Open && !CanDoorBeClosed())
        {
            return;
        }
        
        // If it started open (and has been closed) or vice versa, now time to relock it
        if ((DoorState == DoorStates.Open && !startsOpen)
            ||
            (DoorState == DoorStates.Closed && startsOpen))
        {
            // Set the door cost to 0, as it has now been fully hacked
            (this as IGameEntityHackable).HackResistance = 0f;
        }

        // Set the door state
        DoorUserInterfaceObject doorUI = GetUserInterfaceObject<DoorUserInterfaceObject>();

        // Disable manual hacking
        isLocked = false;
        if (!doorUI.IsAnimating)
        {
            doorUI.SwitchDoorState();
        }
    }

    void IGameEntityHackable.OnUndoneHack()
    {

    }

    /// <summary>
    /// Disabled doors report no partition. Otherwise the result is computed once and kept in
    /// networkPartition.
    /// </summary>
    PartitionGameEntity IGameEntityHackable.OccupiedPartition
    {
        get {
            if(IsDisabled)
            {
                return null;
            }

            if(networkPartition == null)
            {
                // For simplicity we send a sort of raycast in all directions around the door, find all unique partitions, and then determine the closest one
                IEnumerable<Point> allPointsInVicinity = LocationGameEntity.CurrentLocation.GetAccessiblePointsAroundPoint(LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position), true);

                var connectedPartitionsWithDistance = allPointsInVicinity.Select(x => LocationGameEntity.CurrentLocation.GetPartitionByModelPosition(x)).Where(x => !x.IsCorridor).OrderBy(x => Vector3.Distance(transform.position, x.transform.position));
                if(!connectedPartitionsWithDistance.Any())
                {
                    Debug.LogError("Couldn't find connected, non-corridor partition for door!");
                }

                // Find node with network connection
                networkPartition = connectedPartitionsWithDistance.FirstOrDefault(x => NodeGameEntity.GetNodeByPartition<NetworkNodeGameEntity>(x) != null);

                // Falls back to the first non-corridor connected partition; First throws
                // InvalidOperationException if there is none.
                if (networkPartition == null)
                {
                    networkPartition = ConnectedPartitions.Where(x => !x.IsCorridor).First();
                }
            }
            return networkPartition;
        }
    }

    Vector3 IGameEntityHackable.HackPositionOverride
    {
        get {
            return transform.position;
        }
    }

    bool IGameEntityHackable.UseHackPositionOverride
    {
        get {
            return false;
        }
    }

    /// <summary>
    /// Hacked means the current state differs from the starting state, in either direction.
    /// </summary>
    bool IGameEntityHackable.IsHacked
    {
        get
        {
            if (startsOpen && doorState == DoorStates.Closed)
            {
                return true;
            }
            else if (!startsOpen && doorState == DoorStates.Open)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Not hackable while disabled, being manually unlocked, or animating.
    /// </summary>
    bool IGameEntityHackable.CanBeHacked
    {
        get
        {
            if (IsDisabled)
            {
                return false;
            }

            DoorUserInterfaceObject userInterface = GetUserInterfaceObject<DoorUserInterfaceObject>();
            if (IsBeingManuallyHacked || userInterface.IsAnimating)
            {
                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Checks run in order: hacking mode and an unlock in progress force visibility, hidden from
    /// all agents hides, and otherwise the door is shown only when a connected partition is the
    /// active, previous active or revealed one.
    /// </summary>
    bool IGameEntityInteractable.CheckInteractionVisibility()
    {
        // Doors are always visible during hacking
        bool isHacking = GameStateManager.IsGameStateActive<MapHackingGameState>();
        if (isHacking)
        {
            return true;
        }

        // Doors are always visible for the duration of their unlock
        if (IsBeingManuallyHacked)
        {
            return true;
        }

        if (GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.NotVisible)
        {
            return false;
        }

        if (ConnectedPartitions.Contains(GameEntityInteractionsRenderer.ActivePartition) || ConnectedPartitions.Contains(GameEntityInteractionsRenderer.PreviousActivePartition) || ConnectedPartitions.Contains(GameEntityInteractionsRenderer.RevealedPartition))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns the door toward its starting state. A door that starts closed is locked, and if it
    /// is open and nobody stands on its cell it is marked CLOSED and switched. A door that starts
    /// open is unlocked, and if it is closed and idle it is marked OPEN and switched.
    /// </summary>
    void IGameEntityHackable.ResetHack()
    {
        if (!startsOpen)
        {
            if (doorState == DoorStates.Closed)
            {
                isLocked = true;
            } else if (doorState == DoorStates.Open && CanDoorBeClosed())
            {
                isLocked = true;

                GetGameModel<ArtifactGameModel>().SetHackState(HackableStates.CLOSED);

                // Close it right away
                GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState();
            }
        }
        else
        {
            isLocked = false;
            if (doorState == DoorStates.Closed && !GetUserInterfaceObject<DoorUserInterfaceObject>().IsAnimating)
            {
                GetGameModel<ArtifactGameModel>().SetHackState(HackableStates.OPEN);

                // Open it right away
                GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState();
            }
        }
    }

    /// <summary>
    /// Unlocked doors report -1; locked ones compute their challenge each read.
    /// </summary>
    float IGameEntityHackable.HackChallengeScore
    {
        get
        {
            if (isLocked)
            {
                return GetHackChallengeScore();
            }
            return -1;
        }
    }

    float IGameEntityHackable.HackResistance { get; set; }

    /// <summary>
    /// Is the given attacker hostile? (They can be attacked if they are)
    /// </summary>
    /// <param name="attacker"></param>
    /// <returns></returns>
    bool Combat.ICombatTarget.IsHostileToAttacker(Combat.ICombatAttacker attacker)
    {
        // Doors are never hostile to anything
        return false;
    }

    #region Public API
    float IGameEntityPowered.CurrentPowerLevel
    {
        get {
            return cachedPowerLevel;
        }
    }
    Vector3 IGameEntityPowered.PowerPointWorldOffset
    {
        get {
            return Vector3.zero;
        }
    }
    public bool IsLocked
    {
        get {
            return isLocked;
        }
    }

    /// <summary>
    /// Used when the door has been manually unlocked during a hacking sequence (fake door unlocking)
    /// </summary>
    public void ManuallyUnlockDoor()
    {
        // Only clears the lock flag; the door state and animation are untouched.
        isLocked = false;
    }

    /// <summary>
    /// Re-lock and close the door (used by placed artifacts)
    /// </summary>
    public void SealDoor()
    {
        // The lock and the CLOSED hack state are always set, but the door only switches when
        // CanDoorBeClosed passes, which requires it to be open with no agent on its cell.
        isLocked = true;
        GetGameModel<ArtifactGameModel>().SetHackState(HackableStates.CLOSED);
        if (CanDoorBeClosed())
        {
            GetUserInterfaceObject<DoorUserInterfaceObject>().SwitchDoorState();
        }
    }

    /// <summary>
    /// Used for interaction bar displaying
    /// </summary>
    /// <param name="timestamp"></param>
    public void SetLastInteractionTimestamp(float timestamp)
    {
        lastInteractionTimestamp = timestamp;
    }

    public float LastInteractionTimestamp
    {
        get
        {
            return lastInteractionTimestamp;
        }
    }

    /// <summary>
    /// Countdown for a manual unlock. IsBeingManuallyHacked treats any value above 0 as in
    /// progress, so 0 and the default -1 both mean idle.
    /// </summary>
    public float UnlockTime
    {
        get
        {
            return unlockTime;
        }
    }
    public void SetUnlockTime(float time)
    {
        unlockTime = time;
    }
    public bool IsBeingManuallyHacked
    {
        get
        {
            return unlockTime > 0;
        }
    }

    public bool StartsOpen
    {
        get {
            return startsOpen;
        }
    }

    /// <summary>
    /// Built from the partition at the door's world position plus every partition its model
    /// connects to. If that partition has no model the set stays empty and is recomputed on every
    /// read.
    /// </summary>
    public HashSet<PartitionGameEntity> ConnectedPartitions
    {
        get
        {
            if (connections.Count == 0)
            {
                PartitionGameModel partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position).GetGameModel<PartitionGameModel>();
                if (partition != null)
                {
                    connections.Add(LocationGameEntity.CurrentLocation.PartitionsByModel[partition]);
                    connections.UnionWith(partition.connections.Select(x => LocationGameEntity.CurrentLocation.PartitionsByModel[x]));
                }
            }
            return connections;
        }
    }

    public void AddConnection(PartitionGameEntity connection)
    {

    }

    /// <summary>
    /// Uses the local position plus the forward vector scaled by one grid increment. Example:
    /// increment 1, forward (0,0,1), local position (2,0,3) gives (2,0,4) and (2,0,2).
    /// </summary>
    public Vector3[] GetGridConnections()
    {
        if (gridConnections == null)
        {
            gridConnections = new Vector3[2];
            gridConnections[0] = transform.localPosition + transform.forward * LocationGameEntity.GetWorldGridIncrement();
            gridConnections[1] = transform.localPosition - transform.forward * LocationGameEntity.GetWorldGridIncrement();
        }
        return gridConnections;
    }

    public override Vector3[] GetPointsVisibleFrom()
    {
        if (visibilityPositions == null)
        {
            // We include both the door's centre, and the centre points of both partitions it connects to
            visibilityPositions = new Vector3[3];
            Vector3[] gridPositions = GetGridConnections();
            visibilityPositions[0] = transform.position;
            visibilityPositions[1] = gridPositions[0];
            visibilityPositions[2] = gridPositions[1];
        }
        return visibilityPositions;
    }

    /// <summary>
    /// Restores defaults before the entity is reused. startsOpen and unlockTime are not touched
    /// here; AddDoorsToLocation sets startsOpen when it assigns a model.
    /// </summary>
    public override void ResetGameEntity()
    {
        cached = false;
        doorState = DoorStates.Closed;
        isLocked = true;
        cachedDefence = null;
        connections.Clear();
        gridConnections = null;
        visibilityPositions = null;
        doorStrength = 100;
        networkPartition = null;
        canInteract = true;
        GetUserInterfaceObject<DoorUserInterfaceObject>().SetDoorsToEnabledColour();
    }

    public DoorStates DoorState
    {
        get
        {
            return doorState;
        }
        set
        {
            doorState = value;
        }
    }

    public void SetInteractingDeadnaut(DeadnautAgentGameEntity deadnaut)
    {
        interactingDeadnaut = deadnaut;
    }

    /// <summary>
    /// Clears the agent link once the door opens, so move-line highlighting stops.
    /// </summary>
    public void OnDoorOpened()
    {
        interactingDeadnaut = null;
    }

    public void OnDoorClosed()
    {

    }

    public bool IsDisabled
    {
        get {
            return !canInteract;
        }
    }

    /// <summary>
    /// Stays disabled until ResetGameEntity; disabled doors report no partition, cannot be hacked
    /// and have a challenge score of 0.
    /// </summary>
    public void DisableDoor()
    {
        canInteract = false;
        GetUserInterfaceObject<DoorUserInterfaceObject>().SetDoorsToDisabledColour();
    }

    public override void OnFirstSightingByPlayer()
    {
        DoorUserInterfaceObject doorUI = GetUserInterfaceObject() as DoorUserInterfaceObject;
        doorUI.PlayRevealDoorsEffect();
    }
    #endregion

    /// <summary>
    /// Waits frame by frame until the UI finishes its destroy sequence, then removes the placed
    /// artifact model and recycles the entity.
    /// </summary>
    private IEnumerator DoRemoveDoor()
    {
        DoorUserInterfaceObject doorUI = GetUserInterfaceObject<DoorUserInterfaceObject>();
        while(doorUI.BeingDestroyed)
        {
            yield return null;
        }
        // Destroy door
        ArtifactGameEntity.RemovePlacedArtifactFromLocation(GetGameModel<ArtifactGameModel>());
        Recycle();
    }

    /// <summary>
    /// Call after the door is moved or rotated so the position, cell and colliders are read again.
    /// </summary>
    public void UpdateDoorCache()
    {
        cached = false;
        CacheDoorInfo();
    }

    /// <summary>
    /// Assumes at least two box colliders exist under the door, because the first two are told to
    /// ignore each other. worldOrigin sits at the door position raised by the vertical extent of
    /// the first hatch bounds.
    /// </summary>
    private void CacheDoorInfo()
    {
        if (!cached)
        {
            cachedUI = GetUserInterfaceObject<DoorUserInterfaceObject>();
            doorPosition = transform.position;
            cachedBounds = new Bounds[2];
            cachedUI.GetHatchRendererBounds(ref cachedBounds);
            cachedModelPoint = LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position);
            worldOrigin = new Vector3(doorPosition.x, doorPosition.y + cachedBounds[0].extents.y, doorPosition.z);
            cachedColliders = GetComponentsInChildren<BoxCollider>(true);
            Physics.IgnoreCollision(cachedColliders[0], cachedColliders[1]);
            cached = true;
        }
    }

    /// <summary>
    /// Refuses when already closed, and when any agent stands on the same grid cell as the door.
    /// </summary>
    public bool CanDoorBeClosed()
    {
        if (DoorState == global::DoorGameEntity.DoorStates.Closed)
        {
            return false;
        }

        // Only close it if nobody is in the node (as they could be hacking the network-based node!)
        Point doorModelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(transform.position);
        IEnumerable<GameEntity> agentsInPartition = EntityManager.GetEntitiesOfType(typeof(AgentGameEntity)).Where(x => LocationGameEntity.CurrentLocation.WorldToModelPosition(x.transform.position) == doorModelPosition);
        if (agentsInPartition.Any())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// The first agent standing on an accessible cell around the door gets the default interaction;
    /// the rest are ignored, and nothing happens if none qualify.
    /// </summary>
    public void AttemptInteraction(IEnumerable<DeadnautAgentGameEntity> agents)
    {
        IGameEntityInteractable interactable = this;
        IInteraction defaultInteraction = interactable.DefaultInteraction;
        if (defaultInteraction != null)
        {
            IEnumerable<Point> accessiblePoints = interactable.GetAccessiblePoints(null);
            foreach (DeadnautAgentGameEntity agent in agents)
            {
                Point point = LocationGameEntity.CurrentLocation.WorldToModelPosition(agent.transform.position);
                if (accessiblePoints.Contains(point))
                {
                    defaultInteraction.Apply(agent, point);
                    break;
                }
            }
        }
    }

    // Adds doors in the world to the current location - should be called after the location is finished initialising
    public static void AddDoorsToLocation(LocationGameEntity location)
    {
        // Doors can only be added during generation; otherwise the call logs an error and returns.
        if (!location.InGenerationMode)
        {
            Debug.LogError("Location could not have doors added as it is not in generation mode.");
            return;
        }
        // Door models keyed by grid cell. Each one is removed as it is matched, so leftovers show
        // unmatched models.
        var models = location.GetDoorsAtPoints();

        int failedCounter = 0;
        float gridIncrement = LocationGameEntity.GetWorldGridIncrement();

        Dictionary<PartitionGameModel, PartitionGameEntity> partitions = location.PartitionsByModel;
        // A 1x1 connection gets a single door shared by every partition linked to it.
        Dictionary<PartitionGameModel, DoorGameEntity> oneByOnePartitions = new Dictionary<PartitionGameModel, DoorGameEntity>();
        foreach (PartitionGameModel model in partitions.Keys)
        {
            PartitionGameEntity first = partitions[model];
            // Only add doors if we're in a non-maintenance partition
            if (!first.IsCorridor)
            {
                foreach (PartitionGameModel connection in model.connections)
                {
                    PartitionGameEntity second = partitions[connection];

                    // Check if 1x1 partition that we've already linked our door to - it's more efficient to check this before doing all the 
                    // model style position checks in the 'else' statement
                    if (connection.w == 1 && connection.h == 1 && oneByOnePartitions.ContainsKey(connection))
                    {
                        // We need to link it to the first child of the corridor
                        DoorGameEntity existingPartitionDoor = oneByOnePartitions[connection];
                        first.LinkInteractorToPartition(existingPartitionDoor);
                        existingPartitionDoor.AddConnection(first);
                    }
                    else
                    {
                        // The new door is parented under the partition anchor and takes the
                        // rotation of the connected partition.
                        DoorGameEntity door = EntityManager.GetNewGameEntityForWorld<DoorGameEntity>(location.PartitionAnchor.transform);
                        door.transform.localRotation = second.transform.localRotation;
                        Vector3 offsetFromCorridorSecond;
                        // A 1x1 connection puts the door at its centre. Longer ones push it toward
                        // the end along the door's forward axis by half the length minus half a
                        // cell. Example: increment 1, width 5, height 1 gives 1 × 2.5 − 0.5 = 2,
                        // the last cell of the run.
                        if (connection.w == 1 && connection.h == 1)
                        {
                            // If the connection partition is 1x1
                            offsetFromCorridorSecond = Vector3.zero;
                        }
                        else if (connection.w > connection.h)
                        {
                            offsetFromCorridorSecond = door.transform.forward * (gridIncrement * (connection.w * 0.5f) - gridIncrement * 0.5f);
                            // Reverse the offset if the connection lies beyond the partition
                            if (connection.centrePoint.x > model.centrePoint.x)
                            {
                                offsetFromCorridorSecond = -offsetFromCorridorSecond;
                            }
                        }
                        else
                        {
                            // Partitions at least as tall as wide use their height and a vertical
                            // centre comparison instead.
                            offsetFromCorridorSecond = door.transform.forward * (gridIncrement * (connection.h * 0.5f) - gridIncrement * 0.5f);
                            // Reverse the offset if the connection lies before the partition
                            if (connection.centrePoint.y < model.centrePoint.y)
                            {
                                offsetFromCorridorSecond = -offsetFromCorridorSecond;
                            }
                        }
                        door.transform.position = second.transform.position + offsetFromCorridorSecond;

                        first.LinkInteractorToPartition(door);
                        second.LinkInteractorToPartition(door);
                        door.AddConnection(first);

                        // A door touching any inaccessible partition is disabled.
                        if (model.InAccessible || connection.InAccessible)
                        {
                            door.DisableDoor();
                        }

                        if (connection.w == 1 && connection.h == 1)
                        {
                            // Link door to partition model so that a door can be re-used if it's on another side of the 1x1 partiton
                            oneByOnePartitions.Add(connection, door);
                        }

                        // We always want to link the corridor, irrelevant of the remaining conditionals
                        door.AddConnection(second);

                        // The door's final cell selects its model. Cells with no model are counted
                        // as failures, and a model in the OPEN hack state marks the door as
                        // starting open.
                        Point location2D = location.WorldToModelPosition(door.transform.position);

                        ArtifactGameModel doorArtifactModel;
                        if (models.TryGetValue(location2D, out doorArtifactModel))
                        {
                            door.AssignModel(doorArtifactModel);
                            // Remove it from the dictionary so it isn't assigned again
                            models.Remove(location2D);

                            // Check its initial state
                            if (doorArtifactModel.GetHackState() == HackableStates.OPEN)
                            {
                                door.startsOpen = true;
                            }
                        }
                        else
                        {
                            failedCounter++;
                        }

                        // Refreshes the cached position and colliders now that the door has its
                        // final transform.
                        door.UpdateDoorCache();
                    }
                }
            }
        }

        // Final couple couple of steps - iterate over our reused 1x1 partitions - we only need to link this maintenance tunnel to their other connections
        foreach (PartitionGameModel oneByOnePartition in oneByOnePartitions.Keys)
        {
            DoorGameEntity sharedDoor = oneByOnePartitions[oneByOnePartition];
            // Shared doors are disabled if any of their connections is inaccessible; corridor
            // connections are linked here because the main loop only links from non-corridor
            // partitions.
            foreach (PartitionGameModel connection in oneByOnePartition.connections)
            {
                if (connection.InAccessible)
                {
                    sharedDoor.DisableDoor();
                }
                else
                {
                    PartitionGameEntity connectionEntity = partitions[connection];
                    // We already link standard partitions in the loop above
                    if (connectionEntity.IsCorridor)
                    {
                        connectionEntity.LinkInteractorToPartition(sharedDoor);
                    }
                }
            }
        }

        // Neither count stops generation; both are only logged as warnings.
        if (failedCounter > 0)
        {
            Debug.LogWarning("Failed to place " + failedCounter + " doors during location generation.");
        }
        if (models.Count > 0)
        {
            Debug.LogWarning(models.Count + " door models were not assigned.");
        }
    }

    #region Private functions
    /// <summary>
    /// Disabled doors score 0. Other doors take the artifact challenge, floored at 1, and scale it
    /// from 60% to 100% by partition power. Example: challenge 10 at power 0.5 gives Lerp(6, 10,
    /// 0.5) = 8. Mathf.Lerp clamps the factor, so power of 1 or more gives the full value.
    /// </summary>
    private float GetHackChallengeScore()
    {
        // Disabled doors cost 0 saga reduction to open
        if (!canInteract)
        {
            return 0;
        }

        int hackChallenge;
        ArtifactGameEntity.GetHackChallenge(this, out hackChallenge);
        if (hackChallenge <= 0)
        {
            hackChallenge = 1;
        }

        // Doors that are on the outer edges of the map, powered by the outer corridors, will have reduced HACK challenge
        PartitionGameEntity partition = (this as IGameEntityHackable).OccupiedPartition;
        // Falls back to the partition at the door's position when the door reports none, as
        // disabled doors do.
        if (partition == null)
        {
            partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
        }
        float power = LocationGameEntity.CurrentLocation.GetPowerInPartitionAsPercentage(partition);

        float max = hackChallenge;
        return Mathf.Lerp(max * 0.6f, max, power);
    }

    protected override void OnStart()
    {
        // Starts the power refresh loop when the entity starts.
        StartSelfEnablingCoroutine(UpdateCaches());
    }

    /// <summary>
    /// Loops for the entity's lifetime, waking every 0.1 s and skipping work until a location is
    /// loaded.
    /// </summary>
    IEnumerator UpdateCaches()
    {
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        while (true)
        {
            if (!LocationGameEntity.IsLocationLoaded)
            {
                yield return wfs;
                continue;
            }

            LocationGameEntity loc = LocationGameEntity.CurrentLocation;
            // The security power factor times the door-lock security factor, divided by 100.
            // Example: factors 50 and 80 give 40.
            float finalModifier = (loc.GetPowerDistribution()[PlacesTemplateManager.PowerFactors.SECURITY] * loc.GetSecurityDistribution()[PlacesTemplateManager.SecurityFactors.DOOR_LOCKS]) / 100f;
            PartitionGameEntity partition = (this as IGameEntityHackable).OccupiedPartition;
            if (partition == null)
            {
                partition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(transform.position);
            }

            // A power-damaged partition reports -1 instead of a level.
            if(loc.IsPartitionPowerDamaged(partition))
            {
                cachedPowerLevel = -1;
            }
            else
            {
                float power = loc.GetPowerInPartitionAsPercentage(partition);
                // Partition power is scaled by the modifier as a fraction. Example: power 0.5 with
                // a modifier of 40 gives 0.5 × 0.4 = 0.2.
                float finalPower = power * (finalModifier / 100f);
                cachedPowerLevel = finalPower;
            }
            yield return wfs; 
        }
    }
    #endregion
}
