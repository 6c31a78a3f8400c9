/*
 * Runs the map part of play: mission setup, per-frame player input, and the checks that end a
 * mission. OnPostGameStateActivation runs once transitions finish. It starts time and sets the
 * camera controls. It builds a mission only when the static prepareMissionOnActivation flag was
 * set through PrepareNextMissionDuringActivation. PrepareNextMission loads the location, populates
 * it, places a starting hatch, frames the camera and starts the polling coroutines.
 * CheckEndMissionConditions runs every 0.25 s: it decides game over or ship destruction, adds exit
 * hatches once the goal is met, and writes the static canExtractDeadnauts flag that
 * CanDeadnautsBeExtracted exposes. EndMission either plays an extraction transition and defers
 * cleanup to CleanUpAfterExtraction, or unloads and resets at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Combat;


/// <summary>
/// Main game play state for the 'Map' part of the game (the bit that most players are likely to experience / care about!)
/// </summary>
public class MapGameState : GameState
{
    /// <summary>
    /// Used as the target of the rotation controller. We want the camera to look relatively centrally at the map.
    /// </summary>
    private GameObject lookAtTarget;

    /// <summary>
    /// If true, a new mission will be prepared when the game state is activated
    /// </summary>
    private static bool prepareMissionOnActivation;
 
    /// <summary>
    /// If true, the Deadnauts can be extracted from the ship, normally requires that the ship be explored
    /// </summary>
    private static bool canExtractDeadnauts;
    
    /// <summary>
    /// True when the game is in the mode that allows for deadnaut pinging or ranged attacks
    /// </summary>
    private bool inPingInteractionMode;


    /// <summary>
    /// Additional info required for the number key that can be pressed to quickly iterate over the deadnaut
    /// entities selected in the HUD.
    /// </summary>
    private Dictionary<int, DeadnautAgentGameEntity> numberMappedDeadnautEntities = new Dictionary<int, DeadnautAgentGameEntity>();
    /// <summary>
    /// Key of a number press waiting for a repeat, or -1 when none is pending. A second press of
    /// the same key before the cooldown runs out centres the camera on that deadnaut.
    /// </summary>
    private int lastNumberKeyPressed = -1;
    /// <summary>
    /// Time.time deadline for the pending press; OnInput sets it to the press time plus 0.5 s and
    /// drops the pending key once it passes.
    /// </summary>
    private float lastNumberKeyCooldown;

    public MapGameState() { }

    /// <summary>
    /// If true, the local map tags will show true contents for the corrent selected deadnaut's partition.
    /// </summary>
    private static bool revealTagsInSelectedDeadnautPartition = false;
    /// <summary>
    /// Written only by OnInput: true while Tab is held with a deadnaut selected, false once Tab is
    /// released.
    /// </summary>
    public static bool RevealTagsInSelectedDeadnautPartition {
        get { return revealTagsInSelectedDeadnautPartition; }
    }




    /// <summary>
    /// Perform initialisation tasks for the game state; note here that 'initialisation' is when the game state script
    /// is loaded initially, it is not the 'activation' that happens when game states transition. Activation happens
    /// later on.
    /// </summary>
    public override void OnInitialisation()
    {
        // Looked up once, when the state is loaded; every PrepareNextMission reuses it as the
        // camera's look-at target.
        lookAtTarget = GameObject.FindGameObjectWithTag("LookAt Target");
    }

    /// <summary>
    /// Causes the game state to prepare a new mission upon transition; needed when restarting a mission, or starting a new one
    /// </summary>
    public static void PrepareNextMissionDuringActivation()
    {
        // Only raises the flag. OnPostGameStateActivation reads and clears it, so the mission is
        // built after the state transition has completed rather than at the time of this call.
        prepareMissionOnActivation = true;
    }

    /// <summary>
    /// Perform preparatory tasks for a new mission
    /// </summary>
	public void PrepareNextMission()
	{
        // Empties the encounter log and agent chat so nothing from the previous mission carries
        // into this one.
        Encounter.Log.Clear();
        AgentConversation.ClearChat();
        // Extraction stays blocked until CheckEndMissionConditions finds every deadnaut in an end
        // partition.
        canExtractDeadnauts = false;
        
        LocationGameModel location = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location;


        // After LoadLocation the code re-reads LocationGameEntity.CurrentLocation and uses that
        // from then on, so every later step works on whatever location LoadLocation made current.
        LocationGameEntity currentLocation = EntityManager.ModelToEntity<LocationGameEntity>(location);

        LocationGameEntity.LoadLocation(currentLocation);
        currentLocation = LocationGameEntity.CurrentLocation;
        currentLocation.transform.parent = WorldNode.transform;

        // Population order matters for the hatch: AddHatchToPartition avoids the cells of every
        // non-agent entity that already exists. Portals, artifacts, spawners and watchers must
        // therefore be placed before it.
        DeadnautAgentGameEntity.AddDeadnautsToLocation(currentLocation);
        PortalGameEntity.AddPortalsToLocation(currentLocation);
        MysteriousArtifactGameEntity.AddMysteriousArtifactsToLocation(currentLocation);
        EnemySpawnerGameEntity.AddEnemySpawnerToLocation(currentLocation);
        EnemyAgentGameEntity.AddEnemiesToLocation(currentLocation);
        // One watcher per ten accessible rooms and corridors, using integer division, with a floor
        // of one. For example, 25 gives 25/10 = 2, while 7 gives 0, which Mathf.Max raises to 1.
        WatcherGameEntity.AddWatchersToLocation(currentLocation, Mathf.Max(1, (location.PartitionsAccessibleRoomsAndCorridors.Count / 10)));

        PartitionGameEntity startingPartition = currentLocation.StartingPartition;
        AddHatchToPartition(currentLocation, startingPartition);

        CameraManager.SetLookAtTarget(lookAtTarget);
        CameraManager.ResetGameCamera();

        // Pads the location bounds before they limit camera panning. x is widened by 1 on each
        // side, and the y values are moved by 1 in the opposite directions. For example, min (0,0)
        // and max (20,20) become (-1,1) and (21,19).
        Vector2 boundsMin, boundsMax;
        currentLocation.GetLocationWorldBounds(out boundsMin, out boundsMax);
        boundsMin.x -= 1f;
        boundsMin.y += 1f;
        boundsMax.x += 1f;
        boundsMax.y -= 1f;

        CameraManager.SetCameraPanningBounds(boundsMin, boundsMax);
        
        // Projectiles must test collisions against the newly loaded location.
        Projectile.UpdateCollisionProvider(currentLocation);
        // The crew's intuition keeps quiet for its delay from the location's start.
        SenseManager.Initialise();

        // An empty map makes OnInput rebuild the number-key mapping from this mission's deadnauts
        // on its next call.
        this.numberMappedDeadnautEntities.Clear();

        // Camera centring runs through UnityEvents. The chaos poll and end-of-mission check run on
        // the location's own MonoBehaviour, so Unity stops them whenever that component is
        // disabled or destroyed.
        UnityEvents.StartAsCoroutine(CentreCameraOnDeadnauts());
        LocationGameEntity.CurrentLocation.StartCoroutine(this.PollChaosManager());
        LocationGameEntity.CurrentLocation.StartCoroutine(this.CheckEndMissionConditions());
        OverlaysInteractionHandler.ApplyOverlayStatesBeforeMission();
        
        // Watchers start shown or hidden to match the current visibility of the network node
        // graph.
        bool networkVisibility = NodeGameEntity.GetNodeGraphVisibility<NetworkNodeGameEntity>();
        EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(z => z.SetVisibleState(networkVisibility));

        // Knowledge is initialised here only for the first mission. Later missions get it in
        // EndMission or CleanUpAfterExtraction, straight after CompleteMission.
        if (DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex == 0)
        {
            KnowledgeManager km = DomainGameEntity.CurrentDomain.KnowledgeManager;
            km.InitialiseMission(location.CampaignMission, false);
        }


        this.numberMappedDeadnautEntities.Clear();
    }

    /// <summary>
    /// Places a hatch artifact on a random free cell of the partition. Cells already used by
    /// non-agent entities, plus the partition's corners, are excluded. Throws when no cell is left.
    /// </summary>
    public void AddHatchToPartition(LocationGameEntity location, PartitionGameEntity partition)
    {
        Vector3 artifactPosition = Vector3.zero;
        Point artifactModelPosition = Point.Empty;

        // Agents are left out, so deadnauts and enemies standing in the room do not stop a cell
        // being chosen. Each entity's world position is converted to a model grid point to compare
        // with partition cells.
        HashSet<Point> positions = new HashSet<Point>(
        EntityManager.GetEntitiesOfType<GameEntity>().Where(x => !(x is AgentGameEntity)).Select(x => location.WorldToModelPosition(x.transform.position)));

        positions.UnionWith(location.GetCornersInPartition(partition.PartitionIdentifier));

        if (!location.GetRandomPositionInPartition(partition.PartitionIdentifier, true, out artifactPosition, positions, true))
        {
            throw new Exception("Could not place hatch, no positions available!");
        }
        
        // The new entity is parented under the location's artifact anchor and built from the
        // "Hatch" name. CheckEndMissionConditions later finds hatches through their UI object's
        // IsHatch.
        var hatch = EntityManager.GetNewGameEntityForWorld<ArtifactGameEntity>(location.ArtifactAnchor.transform, artifactPosition, null, "Hatch");
    }


    /// <summary>
    /// Doing things after the game state is activated &  transitions are complete
    /// </summary>
    public override void OnPostGameStateActivation()
    {
        // Time and the mission clock start before a mission is prepared, so coroutines started by
        // PrepareNextMission run against running time.
        TimeManager.StartTime();
        MissionClock.StartMissionClock();
        DistortionOverlayWorldControl.SetDistortionOverlayState(true, 2.5f);
        CameraManager.UndoBlurAndSaturationEffect(5);
        // Lighting is blended from whichever state was active before this one.
        LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(MapGameState));
        // Clearing first leaves only the listed controls enabled for the map.
        CameraManager.ClearValidCameraControls();
        CameraManager.SetValidCameraControls(
            CameraManager.CameraControls.PanKeyboard,
            CameraManager.CameraControls.RotateKeyboard,
            CameraManager.CameraControls.PanMouse,
            CameraManager.CameraControls.SteppedZoom,
            CameraManager.CameraControls.RotateWorld,
            CameraManager.CameraControls.RotateWorldMouse,
            CameraManager.CameraControls.WorldZoom);

        MFDWorldControl.SetOnMissionTabState(true);

        // The equip screen takes its map layout unless the debug option for equipping on the map
        // is on.
        if (!DebugManager.EnableMapEquipping)
        {
            CharacterBezelWorldControl.ConfigureEquipScreenForMap();
        }

        // Encounter log entries are stamped with game time from TimeManager.
        Encounter.Log.SetTimeProvider(TimeManager.Instance);

        // Coming back from MapHackingGameState never rebuilds the mission. The flag is cleared
        // either way, so a request made while hacking is dropped rather than delayed.
        if (prepareMissionOnActivation && !GameStateManager.WasPreviousGameState<MapHackingGameState>())
        {
            PrepareNextMission();
        }
        prepareMissionOnActivation = false;
                
        GlitchManager.SetSignalOverride(-1f);
        GlitchManager.SetSpikeGlitchingState(true);

        // The stored preference is 0 on first run. It is set to 1 and saved before the popup, so
        // the help opens automatically only once per install.
        int showHelpPref = PlayerPrefs.GetInt("ShowMapHelp", 0);
        if (showHelpPref == 0)
        {
            PlayerPrefs.SetInt("ShowMapHelp", 1); // just once!
            PlayerPrefs.Save();

            PopupGameState.SetPopupsToShow("MapHelp");
            UnityEvents.StartAsCoroutine(ShowHelpOnceStarted());
        }
    }

    /// <summary>
    /// Opens the help popup a frame later, once the mission's new objects have started and
    /// registered for the map rather than for the popup.
    /// </summary>
    private IEnumerator ShowHelpOnceStarted()
    {
        yield return null;
        GameStateManager.SetGameState<PopupGameState>(true, true);
    }

    /// <summary>
    /// Waits 2.5 s, then fifteen times picks a random deadnaut and has it say an order-received
    /// line, one second apart.
    /// </summary>
    private IEnumerator TestChatter()
    {
        yield return new WaitForSeconds(2.5f);
        for (int i = 0; i < 15; ++i)
        {
            DeadnautAgentGameEntity speaker = NumericUtilities.Random(EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>());
            speaker.Say(ChatType.ORDER_RECEIVE);
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Wakes every second and calls ChaosManager.TryTrigger at most once per 60 units of
    /// TimeManager.Time. nextPollTime starts at 0, so the first wake triggers at once. If
    /// TimeManager time stops advancing, no further triggers occur.
    /// </summary>
    private IEnumerator PollChaosManager()
    {
        WaitForSeconds wfs = new WaitForSeconds(1f);
        float nextPollTime = 0;

        while (true)
        {
            float currentTime = TimeManager.Time;
            if (currentTime >= nextPollTime)
            {
                if (LocationGameEntity.IsLocationLoaded)
                {
                    ChaosManager.TryTrigger();
                }
                nextPollTime = currentTime + 60f;
            }
            yield return wfs;
        }
    }

    /// <summary>
    /// Centres the camera on the average of all deadnaut positions. For example, deadnauts at x =
    /// 0, 4 and 8 give a centre of x = 4.
    /// </summary>
    private IEnumerator CentreCameraOnDeadnauts()
    {
        // need to let deadnauts actually telepot in, so wait
        yield return new WaitForSeconds(0.1f);

        Vector3 deadnautCentre = Vector3.zero;
        List<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().ToList();
        deadnauts.ForEach(x => deadnautCentre += x.transform.position);
        deadnautCentre /= deadnauts.Count;

        CameraManager.CentreGameCameraOnPosition(deadnautCentre);
    }

    /// <summary>
    /// Marks the partition explored, then polls once a second until every deadnaut's
    /// OccupiedPartition is that partition. It then waits 2 s and unloads the location. With no
    /// deadnauts at all, the loop ends on its first pass.
    /// </summary>
    private IEnumerator CheckDeadnautsAtEndPartition(PartitionGameEntity endPartition)
    {
        endPartition.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);

        WaitForSeconds wfs = new WaitForSeconds(1f);
        while(true)
        {
            IEnumerable<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
            bool allIn = true;
            foreach(DeadnautAgentGameEntity deadnaut in deadnauts)
            {
                if (deadnaut.OccupiedPartition != endPartition)
                {
                    allIn = false;
                    break;
                }
            }

            if(allIn == true)
                break;

            yield return wfs;
        }

        yield return new WaitForSeconds(2f);
        LocationGameEntity.UnloadLocation();
    }
    
    /// <summary>
    /// True if pre-requisite conditions for extraction have been met
    /// </summary>
    public static bool CanDeadnautsBeExtracted
    {
        // Extraction is reported only while the map state itself is active, whatever the flag
        // holds.
        get {
            if (!GameStateManager.IsGameStateActive<MapGameState>())
                return false;
            return canExtractDeadnauts;
        }
    }

    /// <summary>
    /// checks to see if the game should end, or be over, because the deadnauts are all dead for example
    /// </summary>
    /// <returns></returns>
    private IEnumerator CheckEndMissionConditions()
    {
        // A local transition flag makes the goal handling run once per mission; after that the
        // loop only re-evaluates extraction. endPartitions collects every partition with a hatch.
        WaitForSeconds wfs = new WaitForSeconds(0.25f);
        bool transition = false;
        List<GameEntity> deadnauts = new List<GameEntity>(8);
        HashSet<PartitionGameEntity> endPartitions = new HashSet<PartitionGameEntity>();
        LocationGameModel locationModel = LocationGameEntity.CurrentLocation.GetGameModel<LocationGameModel>();
        while(true)
        {
            // Recomputed from scratch each tick and only set true in the else branch, so one
            // deadnaut leaving an end partition withdraws extraction on the next 0.25 s tick.
            canExtractDeadnauts = false;
            deadnauts.Clear();
            deadnauts.AddRange(EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity)));

            // Losing every deadnaut ends the game straight away and stops this check.
            if (deadnauts.Count == 0)
            {
                GameStateManager.SetGameState<GameOverGameState>(true, false);
                yield break;
            }

            int structuralIntAverage = locationModel.AverageStructuralIntegrity;
            // At 10 or below the ship is destroyed: this check waits for the destruction sequence
            // to finish and fade out, then the game is over and this check stops running.
            if (structuralIntAverage <= 10)
            {
                LocationGameEntity.CurrentLocation.DoShipDestruction();
                while (LocationGameEntity.CurrentLocation.DoingShipDestruction)
                    yield return new WaitForSeconds(0.5f);
                yield return new WaitForSeconds(2.5f);
                GameStateManager.SetGameState<GameOverGameState>();
                yield break;
            }

            // From 11 to 20 the structure alarm is requested again every tick. For example, an
            // average of 15 sounds the alarm, while 21 does not.
            if (structuralIntAverage <= 20)
                UserInterfaceManager.StartStructureAlarm();

            if (!transition)
            {
                // Goal handling runs on the first tick the mission goal is met: a deadnaut reacts,
                // hatches and waypoints appear, and the MFD switches to the mission tab.
                if (DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.GoalAchieved())
                {
                    transition = true;
                    // deadnauts is known to be non-empty here because of the empty-list check
                    // above; the first entry voices the objectives-met reaction.
                    DeadnautAgentGameEntity firstEntity = deadnauts.First() as DeadnautAgentGameEntity;
                    firstEntity.TriggerDirectResponse(DeadnautAgentGameEntity.Reactions.OBJECTIVES_MET, firstEntity);
                    LocationGameEntity loc = LocationGameEntity.CurrentLocation;

                    // The starting partition already holds the hatch from PrepareNextMission, so
                    // it counts as an exit without a new hatch. It is skipped in the loop below so
                    // it does not get a second one.
                    endPartitions.Add(loc.StartingPartition);

                    foreach(PartitionGameModel hatchRoom in loc.GetGameModel<LocationGameModel>().HatchRooms)
                    {
                        if(hatchRoom == loc.StartingPartition.GetGameModel<PartitionGameModel>())
                            continue;

                        PartitionGameEntity part = loc.PartitionsByModel[hatchRoom];
                        endPartitions.Add(part);
                        AddHatchToPartition(loc, part);
                    }

                    // The query is lazy and is enumerated by the ForEach below. It picks up every
                    // hatch, including the starting one, and puts an exit waypoint on each.
                    IEnumerable<ArtifactGameEntity> hatches =
                        EntityManager.GetEntitiesOfType<ArtifactGameEntity>()
                        .Where(x =>
                        {
                            ArtifactUserInterfaceObject artifactIface = x.GetUserInterfaceObject<ArtifactUserInterfaceObject>();
                            if (artifactIface != null && artifactIface.IsHatch == true)
                                return true;
                            return false;
                            });

                    LocationUserInterfaceObject locIface = loc.GetUserInterfaceObject<LocationUserInterfaceObject>();
                    hatches.ForEach(x => locIface.MarkExitLocationWithWayPoint(x.transform.position));


                    yield return new WaitForSeconds(0.2f);

                    MFDWorldControl.SetActiveMFDMode(MFDWorldControl.MFDModes.Mission, true);
                    MFDWorldControl.FlashExtractButton();
                }
            }
            else
            {
                // Extraction is allowed only when every deadnaut's partition is in endPartitions.
                // For example, with three deadnauts and one outside, the flag ends false. The loop
                // does not break early, but the result is the same.
                canExtractDeadnauts = true;
                for (int i = 0; i < deadnauts.Count; ++i)
                {
                    DeadnautAgentGameEntity deadnaut = deadnauts[i] as DeadnautAgentGameEntity;
                    PartitionGameEntity deadnautPartition = deadnaut.OccupiedPartition;
                    if (!endPartitions.Contains(deadnautPartition))
                        canExtractDeadnauts = false;
                }

                // While the condition holds, the extract button is flashed again on every tick.
                if(canExtractDeadnauts)
                    MFDWorldControl.FlashExtractButton();
            }

            yield return wfs;
        }
    }

    public override void OnForegroundUpdate()
    {
        UserInterfaceManager.DrawEntitySelectionRectangle();
    }

    /// <summary>
    /// Handles one frame of map input in order: number-key mapping, button state, selection keys,
    /// ping and manual attack modes, Tab reveal, Escape menu, debug keys and help.
    /// </summary>
    public override void OnInput()
    {
        // A pending number press expires once its 0.5 s window has passed.
        if (lastNumberKeyPressed >= 0 && Time.time >= lastNumberKeyCooldown)
            lastNumberKeyPressed = -1;
        DeadnautAgentGameEntity activeEntity = UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>();

        // The mapping is rebuilt lazily whenever it is empty. Keys are the card's OrderID + 1, so
        // card 0 maps to key 1. Dead or destroyed deadnauts are skipped. OrderIDs must be
        // distinct, because Dictionary.Add throws on a duplicate key.
        if (this.numberMappedDeadnautEntities.Count == 0)
        {
            // build map
            IEnumerable<DeadnautAgentGameEntity> entities = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
            foreach (DeadnautAgentGameEntity deadnaut in entities)
            {
                if (MonoBehaviourBase.IsNullOrDestroyed(deadnaut))
                    continue;
                if (deadnaut.IsDead)
                    continue;
                CardViewControl cardView = CardViewControl.GetCardViewControlForDeadnautModel(deadnaut.GetGameModel<DeadnautAgentGameModel>());
                if (cardView != null)
                    this.numberMappedDeadnautEntities.Add(cardView.OrderID+1, deadnaut);
            }
        }

        // Middle-down comes from mouse button 2 or the interaction key. Middle-up comes only from
        // the interaction key. A mouse-button-2 release or a left click counts as "use" for the
        // active ping or attack mode.
        bool middleButtonUp = false;
        bool middleButtonDown = false;
        bool singleSelectOverride = false;
        if (Input.GetMouseButtonDown(2) ||
            GameEntityInteractionsRenderer.IsInteractionKeyDown(true))
        {
            middleButtonDown = true;
        }
        if (GameEntityInteractionsRenderer.IsInteractionKeyUp())
        {
            middleButtonUp = true;
        }

        if(Input.GetMouseButtonUp(2) || Input.GetMouseButtonDown(0))
        {
            singleSelectOverride = true;
        }

        // Escape is also handled further down, where it opens the escape menu, so one press does
        // both.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            TagViewControl.CleanupAllTagOptions();
        }
        else if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            // Backquote toggles the selection: if the selection count equals the number of
            // deadnauts, everything is deselected, otherwise every deadnaut is selected.
            IEnumerable<GameObject> allDeadnautGOs = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>().Select(x => x.gameObject);
            List<DeadnautAgentGameEntity> selectedDeadnauts = UserInterfaceManager.GetSelectedGameEntities<DeadnautAgentGameEntity>();

            if (allDeadnautGOs.Count() == selectedDeadnauts.Count)
            {
                // transitioning to no selection all deadnauts selected
                UserInterfaceManager.ClearGameObjectSelection();
            }
            else
            {
                UserInterfaceManager.SelectGameObjects(allDeadnautGOs);
            }
        }
        else
        {
            // Only the first mapped key found down is handled this frame. Shift adds the deadnaut
            // to the selection, otherwise it replaces it. A second press of the same key within
            // 0.5 s also centres the camera. For example, 2 at t = 10 leaves 2 pending until 10.5,
            // and 2 again at 10.3 centres the camera and clears the pending key.
            foreach (int key in this.numberMappedDeadnautEntities.Keys)
            {
                if (UserInterfaceManager.IsNumberKeyDown(key))
                {
                    DeadnautAgentGameEntity entity = this.numberMappedDeadnautEntities[key];
                    if (EntityManager.DoesEntityExist(entity))
                    {
                        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        {
                            UserInterfaceManager.UpdateSelectedGameObjects(new GameObject[] { entity.gameObject }, new GameObject[0]);
                        }
                        else
                        {
                            UserInterfaceManager.SelectGameObject(entity.gameObject);
                        }
                        CharacterBezelWorldControl.UpdateEquipmentView();

                        if (this.lastNumberKeyPressed == key)
                        {
                            CameraManager.CentreGameCameraOnPosition(entity.transform.position);
                            this.lastNumberKeyPressed = -1;
                        }
                        else
                        {
                            this.lastNumberKeyPressed = key;
                            this.lastNumberKeyCooldown = Time.time + 0.5f;
                        }
                    }
                    // Breaks even when the mapped entity no longer exists, so a stale key still
                    // uses up this frame's number press.
                    break;
                }
            }
        }

        // first check for pings
        if(CameraManager.CameraMousePositionProvider.IsMousePositionAvailable &&
            middleButtonDown &&
            GameEntityInteractionsRenderer.IsInteractionModeActive<PingInteractionMode>() == false &&
            activeEntity != null)
        {
            ArtifactGameModel ping =  activeEntity.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
            if (ping != null && PingInteractionMode.CanDeadnautPing(activeEntity))
            {
                PingInteractionMode pingMode = new PingInteractionMode(activeEntity);
                GameEntityInteractionsRenderer.SetInteractionMode(pingMode);
            }
        }

        // next check for manual attacK
        if (CameraManager.CameraMousePositionProvider.IsMousePositionAvailable &&
            middleButtonDown &&
            GameEntityInteractionsRenderer.IsInteractionModeActive<ManualRangeAttackInteractionMode>() == false &&
            ManualRangeAttackInteractionMode.CanDeadnautFire(activeEntity) &&
            
            activeEntity != null)
        {
            ArtifactGameModel powerWeapon = activeEntity.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
            if (powerWeapon != null)
            {
                // The weapon needs at least one damage-method bonus entry, because First throws on
                // an empty sequence.
                var firstKVP = powerWeapon.GetOffensiveDamageMethodBonuses().First();
                if (firstKVP.Key == ArtifactTemplateManager.DamageMethods.BLAST)
                {
                    ManualRangeAttackInteractionMode pingMode = new ManualRangeAttackInteractionMode(activeEntity);
                    GameEntityInteractionsRenderer.SetInteractionMode(pingMode);
                }
            }
        }

        // check for 'use' of ping/manual range attack
        if (singleSelectOverride)
        {
            // ping!
            if (GameEntityInteractionsRenderer.IsInteractionModeActive<PingInteractionMode>())
            {
                // The mode is cleared unless a ping actually fired; after a successful ping the
                // mode stays active for further pings.
                bool clean = true;
                if (activeEntity != null)
                {
                    ArtifactGameModel ping = activeEntity.GetActiveItemUsedForAction(ActionManager.ACTIONS.PING);
                    if (ping != null &&
                        PingInteractionMode.CanDeadnautPing(activeEntity))
                    {
                        // The ping fires only if TryAndUseActivePower succeeds for the deadnaut.
                        if (activeEntity.TryAndUseActivePower())
                        {
                            GameEntityInteractionsRenderer.GetActiveInteractionMode<PingInteractionMode>().Ping();
                            clean = false;
                        }
                    }
                }

                if (clean)
                    GameEntityInteractionsRenderer.ClearInteractionMode();
            }
            // manual attack
            else if (GameEntityInteractionsRenderer.IsInteractionModeActive<ManualRangeAttackInteractionMode>())
            {
                bool clean = true;
                if (activeEntity != null)
                {
                    ArtifactGameModel powerWeapon = activeEntity.GetActiveItemUsedForAction(ActionManager.ACTIONS.ATTACK);
                    if (powerWeapon != null)
                    {
                        var firstKVP = powerWeapon.GetOffensiveDamageMethodBonuses().First();
                        if (firstKVP.Key == ArtifactTemplateManager.DamageMethods.BLAST)
                        {
                            // UsePowerForItem is called with true before Attack and with false
                            // after it. Only when the first call returns true does the attack fire
                            // and the mode stay active.
                            if (activeEntity.UsePowerForItem(powerWeapon, true))
                            {
                                GameEntityInteractionsRenderer.GetActiveInteractionMode<ManualRangeAttackInteractionMode>().Attack();
                                activeEntity.UsePowerForItem(powerWeapon, false);
                                clean = false;
                            }
                        }
                    }
                }

                if (clean)
                    GameEntityInteractionsRenderer.ClearInteractionMode();
            }
        }

        // Releasing the interaction key leaves any interaction mode, whichever one is active.
        if(middleButtonUp && GameEntityInteractionsRenderer.IsInteractionModeActive())
        {
            GameEntityInteractionsRenderer.ClearInteractionMode();
        }

        // While Tab is held but nothing is selected, neither branch runs, so the flag keeps its
        // last value until Tab is released.
        if(Input.GetKey(KeyCode.Tab) && activeEntity != null)
        {
            revealTagsInSelectedDeadnautPartition = true;
        }
        else if(Input.GetKeyUp(KeyCode.Tab))
        {
            revealTagsInSelectedDeadnautPartition = false;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The escape menu is not opened while the world camera is rotating or a transition is
            // running.
            if (!CameraManager.IsWorldCameraRotating && !TransitionManager.AreTransitionsRunning)
                GameStateManager.SetGameState<EscapeMenuGameState>(true, true);
        }

        // Debug keys for non-retail builds: Shift+F5 ends with the extraction transition, F5 alone
        // ends at once, F4 toggles glitching, and F3 applies BLAST structural damage to every
        // partition. forcedEnd stops Shift+F5 from also triggering the plain F5 branch.
        if (!Game.IsRetail)
        {
            bool forcedEnd = false;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                if (Input.GetKeyDown(KeyCode.F5))
                {
                    EndMission(true);
                    forcedEnd = true;
                }
            }

            if (forcedEnd)
            {
            }
            else if (Input.GetKeyDown(KeyCode.F5))
            {
                EndMission(false);
            }
            else if (Input.GetKeyDown(KeyCode.F4))
            {
                GlitchManager.DisableGlitching = !GlitchManager.DisableGlitching;
            }
            else if (Input.GetKeyDown(KeyCode.F3))
            {
                foreach (var partition in LocationGameEntity.CurrentLocation.Partitions.Values)
                {
                    partition.DoStructuralDamage(ArtifactTemplateManager.DamageMethods.BLAST);
                }
            }
        }

        // F1 reopens the map help, except during transitions or extraction.
        if(Input.GetKeyDown(KeyCode.F1) && !TransitionManager.AreTransitionsRunning && !TransitionManager.DoingExtraction)
        {
            PopupGameState.SetPopupsToShow("MapHelp");
            GameStateManager.SetGameState<PopupGameState>(true, true);
        }
    }

    /// <summary>
    /// Clean up so that the game can start a new mission.
    /// Wait for extraction effect to play and then perform clean up.
    /// </summary>
    /// <returns></returns>
    private static IEnumerator CleanUpAfterExtraction()
    {
        // Polls every 0.1 s until the extraction transition reaches stage 1 before doing any
        // cleanup.
        WaitForSeconds wfs = new WaitForSeconds(0.1f);
        while (TransitionManager.ExtractionStage != 1)
            yield return wfs;

        // A mission index of 1 or more ends the game here instead of moving on. For example, index
        // 0 continues to the next mission, while index 1 goes to game over.
        if (DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex >= 1)
        {
            GameStateManager.SetGameState<GameOverGameState>(true, false);
            yield break;
        }

        // Set the mission status to complete and move on.
        DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.CompleteMission();

        // clean up
        LocationGameEntity.UnloadLocation();
        // Time was paused by EndMission, so it is restarted here.
        TimeManager.StartTime();
        GameStateManager.BackUpGameState();
        LibraryWorldControl.RevealNextWaypoint();
        LocationGameModel locationModel = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location;
        // Knowledge is initialised for the mission that is current after CompleteMission, and new
        // items are generated.
        KnowledgeManager km = DomainGameEntity.CurrentDomain.KnowledgeManager;
        km.InitialiseMission(locationModel.CampaignMission, false);
        DomainGameEntity.CurrentDomain.KnowledgeManager.GenerateNewItems();

        // re-set deadnauts to new use
        IEnumerable<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
        // Every deadnaut is reset and restored to full health for the next mission.
        deadnauts.ForEach(x =>
        {
            x.ResetAgent();
            x.SetHealth(x.MaximumHealth);
        });

        CardViewControl.StopAllAlarms();
    }

    /// <summary>
    /// Called to 'end' the current mission.
    /// If it's bneing done by force, a ot of the cleanup mechanisms are not required as we're not going thru
    /// transitions.
    /// Otherwise, we do a bit of clean up before starting an extraction transition.
    /// </summary>
    public static void EndMission(bool doTransition = true)
    {
        // These three steps happen on both paths, even when no location is loaded and the method
        // returns early.
        LibraryWorldControl.ActiveDeadCharacter = null;
        UserInterfaceManager.StopStructureAlarm();
        TransitionManager.MarkMissionCompleted();

        if (doTransition)
        {
            DebugManager.SkipMainMenu = false;

            if (!LocationGameEntity.IsLocationLoaded)
            {
                return;
            }

            // Pause the mission clock and the game time
            MissionClock.PauseMissionClock();
            // Time stays paused through the extraction transition until CleanUpAfterExtraction
            // restarts it.
            TimeManager.PauseTime();

            // Play the transition to the heartbeat video to start extraction.
            TransitionManager.DoDeadnautExtraction();

            // kick off a coroutine for post-extraction cleanup.
            UnityEvents.StartAsCoroutine(CleanUpAfterExtraction());
        }
        else
        {
            DebugManager.SkipMainMenu = false;

            if (!LocationGameEntity.IsLocationLoaded)
            {
                return;
            }

            // Unlike the transition path, this path also resets the mission clock. It skips the
            // mission-index game-over check and does not restart time.
            MissionClock.PauseMissionClock();
            MissionClock.ResetMissionClock();

            LocationGameEntity.UnloadLocation();
            DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.CompleteMission();

            GameStateManager.BackUpGameState();
            LibraryWorldControl.RevealNextWaypoint();

            LocationGameModel locationModel = DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMission.Location;
            KnowledgeManager km = DomainGameEntity.CurrentDomain.KnowledgeManager;
            km.InitialiseMission(locationModel.CampaignMission, false);
            DomainGameEntity.CurrentDomain.KnowledgeManager.GenerateNewItems();

            IEnumerable<DeadnautAgentGameEntity> deadnauts = EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>();
            deadnauts.ForEach(x =>
            {
                x.ResetAgent();
                x.SetHealth(x.MaximumHealth);
            });

            CardViewControl.StopAllAlarms();
        }
    }
}
