/*
 * Holds inspector-editable debug switches in three serializable option groups and exposes some of
 * them as static properties, which read through the singleton instance and so need that instance
 * to exist. In builds that are not retail, Update polls the options and function keys each frame
 * to reveal the map, toggle slow motion or force full knowledge. Two MeasureMethod helpers time a
 * delegate with one shared static stopwatch and log the result as a warning.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using System;

/// <summary>
/// Debug manager used to define debug functionality and behaviours.
/// </summary>
public class DebugManager : Singleton<DebugManager>
{
    /// <summary>
    /// Whether or not to skip the main menu and launch the game directly into a state.
    /// </summary>
    public static bool SkipMainMenu
    {
        // SkipMainMenu is the only static switch with a setter, and it writes straight into the
        // instance's misc options, so changes made in code show up in the inspector.
        get { return Singleton<DebugManager>.Instance.MiscDebugOptions.BypassMainMenu; }
        set { Singleton<DebugManager>.Instance.MiscDebugOptions.BypassMainMenu = value; }
    }
    /// <summary>
    /// Whether or not to enable map equipping during missions.
    /// </summary>
    public static bool EnableMapEquipping { get { return Singleton<DebugManager>.Instance.MiscDebugOptions.EnableMapEquipping; } }
    /// <summary>
    /// Whether or not to run the check test game state before the main menu state.
    /// </summary>
    public static bool PerformCheckTests { get { return Singleton<DebugManager>.Instance.MaintenanceDebugOptions.PerformTests; } }
    /// <summary>
    /// Whether or not to disable the generation of location outlines.
    /// </summary>
    public static bool DisableOutlineGeneration { get { return Singleton<DebugManager>.Instance.MapDebugOptions.DisableLocationOutline; } }

    /// <summary>
    /// The containers are created inline, so the static properties find a non-null group even
    /// before any inspector values are applied.
    /// </summary>
    [SerializeField]
    public MapDebugContainer MapDebugOptions = new MapDebugContainer();
    [SerializeField]
    public MaintenanceDebugContainer MaintenanceDebugOptions = new MaintenanceDebugContainer();
    [SerializeField]
    public MiscellaneousDebugContainer MiscDebugOptions = new MiscellaneousDebugContainer();

    private IEnumerable<Point> filledPoints;

    private bool test = false;


    /// <summary>
    /// Default debug manager constructor. 
    /// </summary>
    public DebugManager() { }

    private void Update()
    {
        // Retail builds skip all of this, including the RevealAllPartitions flag set in the
        // inspector.
        if (!Game.IsRetail)
        {
            // The flag works as a one-shot trigger: clearing it before the reveal means one tick
            // of the checkbox reveals once. F12 runs the same reveal without touching the flag.
            if (MapDebugOptions.RevealAllPartitions || Input.GetKeyDown(KeyCode.F12))
            {
                MapDebugOptions.RevealAllPartitions = false;
                RevealAllPartitions();
            }
            if (Input.GetKeyDown(KeyCode.F11))
            {
                // F11 toggles between two fixed rates. Any rate other than 0.05, for example 1.0
                // or 2.0, becomes 0.05, and 0.05 returns to 1.0 rather than to the earlier rate.
                // The exact float comparison holds because the same literal is assigned.
                if (TimeManager.TimeRate != 0.05f)
                {
                    TimeManager.TimeRate = 0.05f;
                }
                else
                {
                    TimeManager.TimeRate = 1.0f;
                }
            }
            // F7 goes through the current domain's knowledge manager, so a current domain must
            // exist when the key is pressed.
            if (Input.GetKeyDown(KeyCode.F7)) DomainGameEntity.CurrentDomain.KnowledgeManager.ForceSetKnownAll();
        }
    }
    /// <summary>
    /// Called when a value is changed on the debug manager.
    /// </summary>
    private void OnValidate()
    {
        // Whenever an inspector value changes, CleanReferences is reset to false, so the checkbox
        // never stays ticked.
        if (MaintenanceDebugOptions.CleanReferences == true)
            MaintenanceDebugOptions.CleanReferences = false;
    }

    private void OnDrawGizmos()
    {

    }

    /// <summary>
    /// Both MeasureMethod overloads share this stopwatch. Calls must not nest, because an inner
    /// call would reset the timer the outer call is still using.
    /// </summary>
    static Stopwatch stopWatch = new Stopwatch();
    /// <summary>
    /// Measures the duration of a method call.
    /// </summary>
    public static T MeasureMethod<T>(Func<T> method)
    {
        stopWatch.Reset();
        stopWatch.Start();
        // If the delegate throws, the exception propagates, the stopwatch is left running and
        // nothing is logged.
        T result = method();
        stopWatch.Stop();
        // A non-null delegate always has at least one invocation entry, so the first branch runs.
        // For a multicast delegate every method runs and is timed, but only the first method's
        // name is logged.
        if (method.GetInvocationList().Length > 0)
        {
            // ElapsedMilliseconds is a whole number, so a call taking 0.8 ms logs as 0ms.
            UnityEngine.Debug.LogWarning(method.GetInvocationList()[0].Method.Name + " | Time: " + stopWatch.ElapsedMilliseconds + "ms");
        }
        else
        {
            UnityEngine.Debug.LogWarning(method.Method.Name + " | Time: " + stopWatch.ElapsedMilliseconds + "ms");
        }
        return result;
    }
    /// <summary>
    /// Measures the duration of a method call.
    /// </summary>
    public static void MeasureMethod(System.Action method)
    {
        // Works like the generic overload, but the delegate returns nothing.
        stopWatch.Reset();
        stopWatch.Start();
        method();
        stopWatch.Stop();
        if (method.GetInvocationList().Length > 0)
        {
            UnityEngine.Debug.LogWarning(method.GetInvocationList()[0].Method.Name + " | Time: " + stopWatch.ElapsedMilliseconds + "ms");
        }
        else
        {
            UnityEngine.Debug.LogWarning(method.Method.Name + " | Time: " + stopWatch.ElapsedMilliseconds + "ms");
        }
    }

    /// <summary>
    /// Reveals all partitions and shows every game entity on the map.
    /// </summary>
    private void RevealAllPartitions()
    {
        // Without a loaded location nothing is revealed, and entity visibility is left unchanged
        // too.
        if (LocationGameEntity.CurrentLocation == null) return;
        foreach (PartitionGameEntity partition in LocationGameEntity.CurrentLocation.Partitions.Values)
        {
            // Partitions that are already explored are skipped, so SetExplorationState is called
            // only for partitions that actually change.
            if (partition.ExplorationState != PartitionGameEntity.ExplorationStates.Explored)
                partition.SetExplorationState(PartitionGameEntity.ExplorationStates.Explored);
        }
        // Seven entity types are forced to AlwaysVisible. Other types keep their visibility
        // handling, and entities created after this call are not affected.
        var enemies = EntityManager.GetEntitiesOfType<EnemyAgentGameEntity>();
        enemies.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        var artifacts = EntityManager.GetEntitiesOfType<ArtifactGameEntity>();
        artifacts.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        var doors = EntityManager.GetEntitiesOfType<DoorGameEntity>();
        doors.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        var sentinels = EntityManager.GetEntitiesOfType<SentinelGameEntity>();
        sentinels.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        var PowerControllers = EntityManager.GetEntitiesOfType<PowerControllerGameEntity>();
        PowerControllers.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        var PortalGenerators = EntityManager.GetEntitiesOfType<PortalGameEntity>();
        PortalGenerators.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
        var MysteriousArtifacts = EntityManager.GetEntitiesOfType<MysteriousArtifactGameEntity>();
        MysteriousArtifacts.ForEach(x => x.VisibilityHandling = GameEntity.GameEntityVisibilityHandling.AlwaysVisible);
    }
    #region Debug Options
    /// <summary>
    /// Serializable map debug options container.
    /// </summary>
    [Serializable]
    public class MapDebugContainer
    {
        /// <summary>
        /// The drawing and path switches default to false. DisableLocationOutline below is the
        /// exception: it defaults to true, so the static DisableOutlineGeneration reports true
        /// unless the box is cleared.
        /// </summary>
        [SerializeField]
        [Tooltip("Displays the world grid in scene view (requires the game to be running).")]
        public bool DrawWorldGrid = false;
        [Tooltip("Displays the collision grid in scene view (requires the game to be running).")]
        [SerializeField]
        public bool DrawCollisionGrid = false;
        [Tooltip("Nodes in successful paths will not be optimised.")]
        [SerializeField]
        public bool DisablePathOptimisation = false;

        [SerializeField]
        [Tooltip("Immediately reveals all partitions.")]
        public bool RevealAllPartitions = false;

        [Tooltip("Draws placed artifact positions based on model data.")]
        [SerializeField]
        public bool DrawPlacedModelArtifacts = false;

        [SerializeField]
        [Tooltip("Show furniture zones.")]
        public bool DrawFurnitureZones = false;
        [SerializeField]
        [Tooltip("Show alignment points.")]
        public bool DrawAlignmentPoints = false; 
        [SerializeField]
        [Tooltip("Show filtered points.")]
        public bool DrawFilteredPoints = false;
        [SerializeField]
        [Tooltip("Show power points.")]
        public bool DrawPowerPoints = false;

        [SerializeField]
        [Tooltip("Disables location outline generation.")]
        public bool DisableLocationOutline = true;
    }
    /// <summary>
    /// Serializable maintenance debug options container.
    /// </summary>
    [Serializable]
    public class MaintenanceDebugContainer
    {
        /// <summary>
        /// With no initializer this defaults to false, the same as the other flags.
        /// </summary>
        [Tooltip("Runs the check test game state before the main menu state.")]
        [SerializeField]
        public bool PerformTests;
        [Tooltip("Cleans out disconnected references.")]
        [SerializeField]
        public bool CleanReferences = false;
    }
    /// <summary>
    /// Serializable miscellaneous debug options container.
    /// </summary>
    [Serializable]
    public class MiscellaneousDebugContainer
    {
        [SerializeField]
        [Tooltip("Bypasses the main menu and loads the game directly.")]
        public bool BypassMainMenu = false;

        [Tooltip("Allows deadnauts to change equipment during a mission.")]
        [SerializeField]
        public bool EnableMapEquipping = false;

        [Tooltip("Output reaction state updates.")]
        [SerializeField]
        public bool OutputReactionState = false;

        /// <summary>
        /// An unset CampaignConfig falls to the enum's first member, RANDOM, and an unset
        /// LevelStart falls to FULL.
        /// </summary>
        [Tooltip("Set starting campaign.")]
        [SerializeField]
        public CampaignConfigs CampaignConfig;

        [SerializeField]
        [Tooltip("Choose campaign start. Default is a full campaign from level 1")]
        public LevelStart LevelStart;
    }
  
    #endregion
    /// <summary>
    /// FULL is the zero value, which is why it is the default the tooltip describes.
    /// </summary>
    public enum LevelStart
    {
        FULL,
        SINGLE_1,
        SINGLE_2,
        SINGLE_3,
        SINGLE_4
    }

    public enum CampaignConfigs
    {
        RANDOM,
        DISEASED,
        ENHANCED,
        PORTAL,
        HORROR,
        SPECTRE
    }
}
