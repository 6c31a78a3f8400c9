/*
 * Turns the mouse into a world-plane cursor on the map and uses it to draw order cursors and to
 * issue crew orders from clicks. Start launches three coroutines, and each skips its frame unless
 * MapGameState is active. UpdateInteractions runs the current mode's per-frame update, places the
 * cursor and tracks the partition under it, and checks whether the first selected crew member can
 * walk there. CheckForMouseInputs finds the hovered entity and turns clicks into selection,
 * primary-action and preferred-target orders. DrawInteractionCursor reads the flags and statics
 * the other two write to choose a texture and draw the cursor, a crew reticule and the range
 * overlay. The static interaction mode, set through SetInteractionMode, decides the cursor kind,
 * whether the cursor follows partitions or moves freely, and whether a range overlay is drawn and
 * clamps the cursor.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class GameEntityInteractionsRenderer : MonoBehaviourBase
{
    /// <summary>
    /// Both Control keys count as the interaction modifier; IsInteractionKeyDown and
    /// IsInteractionKeyUp scan this array, so a key added here joins every modifier check.
    /// </summary>
    public static readonly KeyCode[] InteractionKeyCodes = new KeyCode[] { KeyCode.LeftControl, KeyCode.RightControl };

    /// <summary>
    /// Free makes UpdateInteractions put the cursor on the world plane wherever the mouse is and
    /// clear both partition statics; the two PartitionsOnly values track the explored partition
    /// under the mouse, and only the pathfinding one (or no mode at all) also recomputes
    /// walkability.
    /// </summary>
    public enum CursorBehaviours
    {
        Free,
        PartitionsOnly,
        PartitionsOnlyWithPathfinding,
    }

    /// <summary>
    /// Ping and Attack draw their own texture fully opaque; Move works out its texture and alpha
    /// from selection, walkability and the hovered entity.
    /// </summary>
    public enum Cursors
    {
        Move,
        Ping,
        Attack,
    }

    [SerializeField]
    private Mesh interactionMesh;
    /// <summary>
    /// Copy of interactionMesh shrunk to 0.9 scale in Start, drawn instead of it while the right or
    /// middle button is held so the cursor looks pressed.
    /// </summary>
    private Mesh interactionMouseDownMesh;

    [SerializeField]
    private Material interactionMaterial;

    [SerializeField]
    private Texture2D moveOrderTexture;

    [SerializeField]
    private Texture2D emptyOrderTexture;

    [SerializeField]
    private Texture2D pingOrderTexture;

    [SerializeField]
    private Texture2D attackOrderTexture;

    [SerializeField]
    private Texture2D invalidOrderTexture;

    [SerializeField]
    private Texture2D targetOrderTexture;

    [SerializeField]
    private Material rangeMaterial;

    [SerializeField]
    private ScalableMesh rangeMesh;

    private GameEntityInteractionsProcessor interactionsProcessor;

    /// <summary>
    /// These flags are written by UpdateInteractions, cleared by CheckForMouseInputs when no mouse
    /// position is available, and read by DrawInteractionCursor to pick the cursor look.
    /// </summary>
    private bool drawInteractionCursor = false;
    private bool deadnautSelected = false;
    private bool canWalkToCursor = false;
    private bool invalidSelection = false;
    /// <summary>
    /// World-plane point under the mouse, pulled in to the range overlay's limit while one is
    /// enabled; static so modes such as ManualRangeAttackInteractionMode can aim at it.
    /// </summary>
    private static Vector3 interactionCursorPosition;
    public static Vector3 InteractionCursorPosition { get { return interactionCursorPosition; } }

    /// <summary>
    /// previousPartition survives past the frame after a partition change only if it is a corridor:
    /// moving from room A to room B sets it to A, and on the next frame it is cleared unless A is a
    /// corridor.
    /// </summary>
    private static PartitionGameEntity activePartition;
    private static PartitionGameEntity previousPartition;
    public static PartitionGameEntity ActivePartition { get { return activePartition; } }
    public static PartitionGameEntity PreviousActivePartition { get { return previousPartition; } }
    /// <summary>
    /// While Tab is held with a crew member selected (MapGameState.RevealTagsInSelectedDeadnautPartition),
    /// that crew member's partition, whose tags show as the active partition's do; otherwise null.
    /// </summary>
    public static PartitionGameEntity RevealedPartition
    {
        get
        {
            DeadnautAgentGameEntity selected = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();
            return MapGameState.RevealTagsInSelectedDeadnautPartition && selected != null ? selected.OccupiedPartition : null;
        }
    }

    /// <summary>
    /// Set only to a crew member or to an entity that a selected crew member can see; otherwise
    /// null, so hidden enemies never get a hover cursor.
    /// </summary>
    private static GameEntity overGameEntity;
    public static GameEntity OverGameEntity { get { return overGameEntity; } }

    private HashSet<IGameEntityInteractable> activeInteractors = new HashSet<IGameEntityInteractable>();
    private IGameEntityInteractable activeInteractor;
    private Point activeInteractionPoint;

    private AgentGameEntity activeAgent;

    private static InteractionMode currentInteractionMode = null;
    private static Cursors currentCursor = Cursors.Move;
    private static CursorBehaviours currentCursorBehaviour = CursorBehaviours.Free;
    private static Func<float> rangeOverlayProvider = null;
    private static Func<Vector3> overlayOriginProvider = null;
    private static bool isRangeOverlayEnabled = false;
    private static bool shiftDown = false;

    /// <summary>
    /// Passed as the exclusion set when looking up the entity at the cursor cell, so these
    /// structural types and AlienAgentGameEntity are not reported as the clicked entity.
    /// </summary>
    private HashSet<Type> interactionEntityTypesToExclude = new HashSet<Type>() { typeof(PartitionGameEntity),
                                                                                    typeof(LocationGameEntity),
                                                                                    typeof(SectorGameEntity),
                                                                                    typeof(DomainGameEntity),
                                                                                    typeof(NodeGameEntity),
                                                                                    typeof(PowerNodeGameEntity),
                                                                                    typeof(NetworkNodeGameEntity),
                                                                                    typeof(PowerNodeConnectorGameEntity),
                                                                                    typeof(NetworkNodeConnectorGameEntity),
                                                                                    typeof(EnemySpawnerGameEntity),
                                                                                    typeof(AlienAgentGameEntity)
                                                                                };

    private MaterialPropertyBlock interactionPropertyBlock;

    private void Start()
    {
        // Without a mesh assigned in the inspector, the overlay uses a ScalableMesh built from the
        // shared quad, and the quad is handed back once it has been wrapped.
        if (rangeMesh == null)
        {
            Mesh mesh = SpecialEffectsManager.GetQuadMesh();
            rangeMesh = new ScalableMesh(mesh, true);
            SpecialEffectsManager.ReleaseQuadMesh(mesh);
        }

        // Instantiate clones the mesh so that scaling it does not change the shared serialized
        // asset.
        interactionMouseDownMesh = Instantiate(interactionMesh);
        MeshUtilities.ScaleMesh(ref interactionMouseDownMesh, null, 0.9f);
        interactionPropertyBlock = new MaterialPropertyBlock();

        StartSelfEnablingCoroutine(UpdateInteractions());
        StartSelfEnablingCoroutine(DrawInteractionCursor());
        StartSelfEnablingCoroutine(CheckForMouseInputs());
    }

    private IEnumerator CheckForMouseInputs()
    {
        while (true)
        {
            if (!GameStateManager.IsGameStateActive<MapGameState>())
            {
                yield return null;
                continue;
            }
            // With no mouse position, all hover state is dropped so that no cursor is drawn and no
            // stale partition or entity is reported.
            if(!CameraManager.CameraMousePositionProvider.IsMousePositionAvailable)
            {
                activePartition = null;
                previousPartition = null;
                overGameEntity = null;
                canWalkToCursor = false;
                drawInteractionCursor = false;
                yield return null;
                continue;
            }

            bool leftButton     = Input.GetMouseButtonDown(0);
            bool rightButton    = Input.GetMouseButtonDown(1);
            bool middleButton   = Input.GetMouseButtonDown(2);

            // Shift is tracked from its press and release frames and kept across frames in a
            // static, so the select branch below sees it as held.
            if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyDown(KeyCode.RightShift))
            {
                shiftDown = true;
            }
            else if (Input.GetKeyUp(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.RightShift))
            {
                shiftDown = false;
            }

            // In Debug, Test and Marketing builds, F1 to F4 place enemies of the four
            // morphologies, F5 places a sentinel and F6 teleports the selected crew, all at the
            // cursor cell; Delete removes the first enemy or sentinel in that cell. The else-if
            // chain handles one key per frame.
            if (Game.Build == Game.Builds.Debug || Game.Build == Game.Builds.Test || Game.Build == Game.Builds.Marketing)
            {
                if (ActivePartition != null || GameStateManager.IsGameStateActive<MapGameState>())
                {
                    LocationGameEntity location = LocationGameEntity.CurrentLocation;
                    Point debugModelPosition = location.WorldToModelPosition(InteractionCursorPosition);

                    if (Input.GetKeyDown(KeyCode.F1))
                    {
                        location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_A, debugModelPosition);
                    }
                    else if (Input.GetKeyDown(KeyCode.F2))
                    {
                        location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_B, debugModelPosition);
                    }
                    else if (Input.GetKeyDown(KeyCode.F3))
                    {
                        location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_C, debugModelPosition);
                    }
                    else if (Input.GetKeyDown(KeyCode.F4))
                    {
                        location.PlaceEnemyAgentAtCursor(AgentTemplate.Morphologies.TYPE_D, debugModelPosition);
                    }
                    else if (Input.GetKeyDown(KeyCode.F5))
                    {
                        location.PlaceSentinelAtCursor( debugModelPosition);
                    }
                    else if (Input.GetKeyDown(KeyCode.F6))
                    {
                        location.TeleportSelectedDeadnautsToCursor( debugModelPosition);
                    }
                    else if (Input.GetKeyDown(KeyCode.Delete))
                    {
                        var entities = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity)).Union(EntityManager.GetEntitiesOfType(typeof(SentinelGameEntity)));
                        foreach (GameEntity entity in entities)
                        {
                            Point position = location.WorldToModelPosition(entity.transform.position);
                            if (debugModelPosition == position)
                            {
                                entity.Delete();
                                break;
                            }
                        }
                    }
                }                
            }

            // Clicks are resolved in model cells, so two world points inside the same cell count
            // as the same target in the equality checks below.
            Point modelPosition = LocationGameEntity.CurrentLocation.WorldToModelPosition(interactionCursorPosition);
            GameEntity clickedEntity = LocationGameEntity.CurrentLocation.GetGameEntityAtPosition(modelPosition, interactionEntityTypesToExclude);

            // A destroyed Unity object can still be non-null in C#, so it is turned into a real
            // null before the visibility checks and the != null tests below.
            if (IsNullOrDestroyed(clickedEntity))
            {
                clickedEntity = null;
            }

            List<DeadnautAgentGameEntity> selectedEntities = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
            // Crew members can always be hovered; anything else only if at least one selected crew
            // member can see it, so with nothing selected Any returns false and the hover is null.
            if (clickedEntity is DeadnautAgentGameEntity || selectedEntities.Any(x => x.CanSeeGameEntity(clickedEntity)))
            {
                overGameEntity = clickedEntity;
            }
            else
            {
                overGameEntity = null;
            }

            // mouse buttons
            if (leftButton || rightButton || middleButton)
            {
                if (GameStateManager.IsGameStateActive<MapGameState>())
                {
                    // Primary actions come only from the first selected crew member, even when
                    // several are selected.
                    DeadnautAgentGameEntity currentDeadnautSelected = selectedEntities.Count > 0 ? selectedEntities[0] : null;

                    // A right-click on a visible non-crew combat target with crew selected toggles
                    // it as each selected member's preferred target: clicking the already
                    // remembered target removes it, any other target replaces it, and current
                    // AttackActivity entries are removed either way.
                    if (selectedEntities.Count > 0 && rightButton && clickedEntity != null && clickedEntity is Combat.ICombatTarget && !(clickedEntity is DeadnautAgentGameEntity))
                    {
                        if (clickedEntity.GetVisibilityToEntityType<DeadnautAgentGameEntity>() == GameEntity.GameEntityVisibilityStates.Visible)
                        {
                            foreach(DeadnautAgentGameEntity deadnaut in selectedEntities)
                            {
                                deadnaut.Activities.RemoveAllActivitiesOfType<AttackActivity>();

                                RememberPreferredCombatTargetActivity preferredTargetActivity = deadnaut.Activities.GetPerformingActivity<RememberPreferredCombatTargetActivity>();
                                if(preferredTargetActivity != null && preferredTargetActivity.PreferredTarget == clickedEntity as Combat.ICombatTarget)
                                {
                                    deadnaut.Activities.RemoveAllActivitiesOfType<RememberPreferredCombatTargetActivity>();
                                }
                                else
                                {
                                    preferredTargetActivity = new RememberPreferredCombatTargetActivity((clickedEntity as Combat.ICombatTarget));
                                    deadnaut.Activities.Add(preferredTargetActivity, 1, ActivityList<AgentGameEntity>.AddActivityRules.UniqueAndOverwrite, -1);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any other click looks for a crew member in the clicked cell: a plain
                        // left click selects it (through UpdateSelectedGameObjects while Shift is
                        // held), and a middle click or Control plus left click makes the first
                        // selected member use its primary action on it. Only the first match is
                        // handled.
                        IEnumerable<GameEntity> deadnauts = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));
                        foreach (DeadnautAgentGameEntity deadnaut in deadnauts)
                        {
                            if (modelPosition == deadnaut.ModelPosition)
                            {
                                
                                if (leftButton && !IsInteractionKeyDown())
                                { 
                                    // left click on deadnaut - select
                                    
                                    if (shiftDown)
                                    {
                                        UserInterfaceManager.UpdateSelectedGameObjects(new GameObject[] { deadnaut.gameObject });
                                    }
                                    else
                                    {
                                        UserInterfaceManager.SelectGameObject(deadnaut.gameObject);
                                    }
                                    
                                    UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
                                }
                                else if (middleButton || (leftButton && IsInteractionKeyDown()))
                                {
                                    // middle click or left + control on deadnaut - do primary action if a deadnaut is selected
                                    if (currentDeadnautSelected != null)
                                    {
                                        currentDeadnautSelected.DoActionOnTarget(deadnaut, DeadnautAgentGameEntity.ActionTypes.Primary);
                                    }
                                }

                                break;
                            }
                        }

                        // The enemy search runs even when a crew member was found above, because
                        // that break only leaves the crew loop; a plain left click on an enemy
                        // does nothing here.
                        if (currentDeadnautSelected != null)
                        {
                            IEnumerable<GameEntity> enemies = EntityManager.GetEntitiesOfType(typeof(EnemyAgentGameEntity));
                            foreach (EnemyAgentGameEntity enemy in enemies)
                            {
                                if (modelPosition == enemy.ModelPosition)
                                {
                                    if (middleButton || (leftButton && IsInteractionKeyDown()))
                                    {
                                        // left click + control or middle button on enemy - do primary action on target if select deadnaut
                                        currentDeadnautSelected.DoActionOnTarget(enemy, DeadnautAgentGameEntity.ActionTypes.Primary);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
            yield return null;
        }
    }

    private IEnumerator UpdateInteractions()
    {
        while (true)
        {
            if(!GameStateManager.IsGameStateActive<MapGameState>())
            {
                yield return null;
                continue;
            }

            if (currentInteractionMode != null)
            {
                // The mode updates before the cursor is placed for this frame, so OnUpdate still
                // sees the previous frame's InteractionCursorPosition.
                currentInteractionMode.OnUpdate();
            }

            Vector3 mPos = CameraManager.CameraMousePositionProvider.GetMousePositionFromCamera(CameraManager.Camera);
            Vector3 possibleInteractionCursorPosition = Vector3.zero;
            // With no mode, or with a partition-based behaviour, the cursor is a camera ray
            // through the mouse hitting the world plane, and it is shown only over an explored
            // partition.
            if (currentInteractionMode == null || currentCursorBehaviour == CursorBehaviours.PartitionsOnly || currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding)
            {
                // determine the active room if it is explored
                Ray ray = CameraManager.Camera.ScreenPointToRay(mPos);
                Vector3 worldPosition = PhysicsUtilities.GetWorldPlaneIntersection(CameraManager.Camera.transform.position, ray.direction);

                PartitionGameEntity overPartition = LocationGameEntity.CurrentLocation.GetPartitionForWorldPosition(worldPosition);
                possibleInteractionCursorPosition = worldPosition;
                if (overPartition != null && overPartition.ExplorationState == PartitionGameEntity.ExplorationStates.Explored)
                {
                    if (previousPartition != null && !previousPartition.IsCorridor)
                    {
                        previousPartition = null;
                    }
                    drawInteractionCursor = true;                    

                    if (currentInteractionMode == null || currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding)
                    {
                        // check if move is a valid order for the deadnaut
                        List<DeadnautAgentGameEntity> selectedDeadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();
                        if (selectedDeadnauts.Count > 0)
                        {
                            // With null Activities, deadnautSelected, invalidSelection and
                            // canWalkToCursor keep last frame's values.
                            if (selectedDeadnauts[0].Activities != null)
                            {
                                deadnautSelected = true;

                                // A member performing PreventMovementActivity is flagged so that
                                // the drawn cursor switches to the invalid texture.
                                invalidSelection = selectedDeadnauts[0].Activities.IsPerformingActivity<PreventMovementActivity>();

                                // For a collidable combat target no path is searched; the cursor
                                // counts as reachable when any selected member can see the target.
                                if (overGameEntity != null && overGameEntity is Combat.ICombatTarget && overGameEntity is IGameEntityPathCollider && (overGameEntity as IGameEntityPathCollider).IsCollidable)
                                {
                                    // if there's a valid user interface action at the other end we will move towards and perform that to complete
                                    canWalkToCursor = selectedDeadnauts.Any(x => x.CanSeeGameEntity(overGameEntity));
                                }
                                else
                                {
                                    // Reachability comes from the first selected member only: a
                                    // non-empty path means walkable. The pooled list is disposed
                                    // as soon as its count has been read.
                                    PooledList<Vector3> path = LocationGameEntity.CurrentLocation.GetPathToWorldPositionFromPosition(selectedDeadnauts[0].transform.position, possibleInteractionCursorPosition, false, false, false);
                                    canWalkToCursor = path.Count > 0 ? true : false;
                                    path.Dispose();
                                }
                            }
                        }
                        else
                        {
                            deadnautSelected = false;
                            canWalkToCursor = false;
                        }
                    }

                    if (currentInteractionMode == null || currentCursorBehaviour == CursorBehaviours.PartitionsOnly || currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding)
                    {
                        // if not in INTERACT mode nothing can set active and we just assume this is
                        // the correct partition for the current mouse position
                        PartitionGameEntity hitPartition = overPartition;

                        // activePartition changes only when the hovered partition differs, and the
                        // old value is moved into previousPartition.
                        if (hitPartition != activePartition)
                        {
                            previousPartition = activePartition;
                            activePartition = hitPartition;
                        }
                    }
                }
                else
                {
                    // Off the map or over an unexplored partition the cursor is hidden, and the
                    // partition that was active becomes the previous one.
                    drawInteractionCursor = false;
                    if (activePartition != null)
                    {
                        previousPartition = activePartition;
                    }
                    activePartition = null;
                }
            }
            else if (currentCursorBehaviour == CursorBehaviours.Free)
            {
                // Free placement reads the raw mouse position rather than the camera-specific one,
                // and both partition statics are cleared so ActivePartition is null while a free
                // mode is active.
                Vector3 screenPoint = CameraManager.CameraMousePositionProvider.GetMousePosition();
                Ray screenRay = CameraManager.Camera.ScreenPointToRay(screenPoint);
                possibleInteractionCursorPosition = PhysicsUtilities.GetWorldPlaneIntersection(CameraManager.Camera.transform.position, screenRay.direction);
                drawInteractionCursor = true;
                previousPartition = null;
                activePartition = null;
            }

            // The cursor is pulled back to half the provided range from the origin: with range 10
            // and the mouse 8 units away, it is placed 5 units out along the same direction.
            if (isRangeOverlayEnabled)
            {
                Vector3 origin = overlayOriginProvider();
                float range = rangeOverlayProvider();
                float halfRange = range * 0.5f;

                // limit the interactionCursorPosition?
                float distance = Vector3.Distance(origin, possibleInteractionCursorPosition);
                if (distance > halfRange)
                {
                    Vector3 direction = (possibleInteractionCursorPosition - origin).normalized;
                    possibleInteractionCursorPosition = origin + (direction * halfRange);
                }

                interactionCursorPosition = possibleInteractionCursorPosition;
            }
            else
            {
                interactionCursorPosition = possibleInteractionCursorPosition;
            }

            yield return null;
        }
    }

    private IEnumerator DrawInteractionCursor()
    {
        while (true)
        {
            if (!GameStateManager.IsGameStateActive<MapGameState>())
            {
                yield return null;
                continue;
            }

            // While time is paused nothing is drawn, neither the cursor nor the range overlay.
            if(TimeManager.IsTimePaused)
            {
                yield return null;
                continue;
            }

            if (currentInteractionMode == null || currentCursorBehaviour == CursorBehaviours.PartitionsOnly || currentCursorBehaviour == CursorBehaviours.PartitionsOnlyWithPathfinding)
            {
                // In partition modes the cursor is hidden over an unexplored active partition when
                // nothing is hovered or interacting, and while the mouse is over ViewControl.
                if (overGameEntity == null
                    && activePartition != null
                    && activeInteractor == null
                    && activePartition.ExplorationState == PartitionGameEntity.ExplorationStates.Unexplored)
                {
                    yield return null;
                    continue;
                }

                if (ViewControl.IsMouseOverViewControl)
                {
                    yield return null;
                    continue;
                }
            }

            if (drawInteractionCursor)
            {
                interactionPropertyBlock.Clear();
                // The default is the empty texture at half alpha. For Move, for example, a
                // selected member with a blocked path ends up with invalidOrderTexture at alpha
                // 0.5, while a reachable visible enemy gives the red target texture at alpha 1.
                Texture2D texture = emptyOrderTexture;
                float alpha = 0.5f;
                switch (currentCursor)
                {
                    case Cursors.Ping:
                        texture = pingOrderTexture;
                        alpha = 1.0f;
                        break;

                    case Cursors.Attack:
                        texture = attackOrderTexture;
                        alpha = 1.0f;
                        break;

                    case Cursors.Move:
                    default:
                        if (deadnautSelected && canWalkToCursor)
                        {
                            texture = moveOrderTexture;

                            if (overGameEntity != null && !(overGameEntity is DeadnautAgentGameEntity) && overGameEntity is Combat.ICombatTarget && (overGameEntity as Combat.ICombatTarget).IsValidTarget)
                            {
                                // With a combat target we just show the target over move (to indicate they will attack and follow it)
                                texture = targetOrderTexture;
                                interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Red);
                                alpha = 1f;
                            }
                        }

                        if (canWalkToCursor)
                        {
                            alpha = 1f;
                        }
                        else
                        {
                            texture = invalidOrderTexture;
                        }

                        // PreventMovementActivity overrides any earlier choice with the invalid
                        // texture tinted white, and the alpha chosen above is kept.
                        if(invalidSelection)
                        {
                            texture = invalidOrderTexture;
                            interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.White);
                        }
                        break;
                }

                interactionPropertyBlock.AddTexture("_MainTex", texture);
                interactionPropertyBlock.AddFloat("_Alpha", alpha);
                // The order cursor is drawn only while a crew member is selected; the reticule
                // below does not depend on selection.
                if (deadnautSelected)
                {
                    Mesh mesh = interactionMesh;
                    if (Input.GetMouseButton(1) || Input.GetMouseButton(2))
                    {
                        mesh = interactionMouseDownMesh;
                    }
                    Graphics.DrawMesh(mesh, interactionCursorPosition, Quaternion.identity, interactionMaterial, 0, CameraManager.Camera, 0, interactionPropertyBlock);
                }


                // If over a specific deadnaut we draw a reticule to indicate we can switch to that deadnaut
                if (overGameEntity != null && overGameEntity is DeadnautAgentGameEntity)
                {
                    // The property block is reused, so it is cleared first so that the red or
                    // white tint from the order cursor does not carry over.
                    interactionPropertyBlock.Clear();
                    texture = emptyOrderTexture;
                    alpha = 1f;
                    interactionPropertyBlock.AddTexture("_MainTex", texture);
                    interactionPropertyBlock.AddFloat("_Alpha", alpha);

                    Vector3 entityPosition = overGameEntity.transform.position;
                    // The reticule is pinned to ground height under the hovered crew member.
                    entityPosition.y = 0f;
                    Graphics.DrawMesh(interactionMesh, entityPosition, Quaternion.identity, interactionMaterial, 0, CameraManager.Camera, 0, interactionPropertyBlock);
                }
            }

            // The overlay is drawn even when the cursor is hidden. The providers are called again
            // each frame, so it follows its origin, and the quad is turned 90 degrees about X to
            // lie flat, with a scale of range times 1.08 (range 11 gives 11.88).
            if (isRangeOverlayEnabled)
            {
                interactionPropertyBlock.Clear();
                interactionPropertyBlock.AddColor("_Color", UserInterfaceManager.Colours.Cyan);
                interactionPropertyBlock.AddFloat("_Alpha", 0.35f);
                rangeMesh.Scale(rangeOverlayProvider() * 1.08f);

                Graphics.DrawMesh(rangeMesh.Mesh, overlayOriginProvider(), Quaternion.Euler(90f, 0f, 0f), rangeMaterial, 0, CameraManager.Camera, 0, interactionPropertyBlock);
            }

            yield return null;
        }
    }

    /// <summary>
    /// The old mode is always deactivated and every setting reset before the new mode is set up, in
    /// the order activation, cursor initialisation, overlay providers. The overlay is enabled only
    /// when both providers are non-null. Passing the current mode again deactivates it and then
    /// reactivates it.
    /// </summary>
    public static void SetInteractionMode(InteractionMode mode)
    {
        if (currentInteractionMode != null)
        {
            currentInteractionMode.OnDeactivation();
        }

        currentInteractionMode = null;
        currentCursor = Cursors.Move;
        currentCursorBehaviour = CursorBehaviours.Free;
        isRangeOverlayEnabled = false;
        rangeOverlayProvider = null;
        overlayOriginProvider = null;
        if (mode != null)
        {
            currentInteractionMode = mode;
            currentInteractionMode.OnActivation();
            currentInteractionMode.OnInitialisation(out currentCursor, out currentCursorBehaviour);
            currentInteractionMode.EnableRangeOverlay(out rangeOverlayProvider, out overlayOriginProvider);
            isRangeOverlayEnabled = rangeOverlayProvider != null && overlayOriginProvider != null;
        }
    }

    public static void ClearInteractionMode()
    {
        SetInteractionMode(null);
    }

    public static T GetActiveInteractionMode<T>() where T : InteractionMode
    {
        // Returns null when no mode is active or the active mode is not a T.
        return currentInteractionMode as T;
    }

    public static bool IsInteractionModeActive<T>() where T : InteractionMode
    {
        if (currentInteractionMode == null)
        {
            return false;
        }

        return currentInteractionMode is T;
    }

    public static bool IsInteractionModeActive()
    {
        return currentInteractionMode != null;
    }

    /// <summary>
    /// True on the frame either Control key is pressed or, unless keyDownCheckOnly is set, on any
    /// frame it is held.
    /// </summary>
    public static bool IsInteractionKeyDown(bool keyDownCheckOnly = false)
    {
        for (int i = 0; i < InteractionKeyCodes.Length; ++i)
        {
            if (Input.GetKeyDown(InteractionKeyCodes[i]))
            {
                return true;
            }
            if (!keyDownCheckOnly && Input.GetKey(InteractionKeyCodes[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only on the frame either Control key is released.
    /// </summary>
    public static bool IsInteractionKeyUp()
    {
        for (int i = 0; i < InteractionKeyCodes.Length; ++i)
        {
            if (Input.GetKeyUp(InteractionKeyCodes[i]))
            {
                return true;
            }
        }

        return false;
    }
}
