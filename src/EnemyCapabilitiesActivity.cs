using UnityEngine;

/// <summary>
/// A never-ending marker activity that other behaviours query for an enemy's capability flags.
/// </summary>
public class EnemyCapabilitiesActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// The values are flag indices passed to EnumHelper, so renumbering them changes what every
    /// stored set of capabilities means.
    /// </summary>
    public enum EnemyCapabilities
    {
        HidesOnSpawn            = 0,    // Stealth enemies and only become visible once they attack.
        Patrols                 = 1,    // Enemies that patrol until they have line of sight.
        CanOpenDoors            = 2,    // Can open regular doors.
        CanLeap                 = 3,    // Can leap over adjacent gaps between partitions.
        CallsForHelp            = 4,    // Gives a notice when first spotting the player causing incoming enemies.
        Flanks                  = 5,    // Can move to the side of the player to get line of sight.
        InvestigatesDoors       = 6,    // Can investigate nearby opened doors to find hidden enemies.
        Regenerates             = 7,    // Gains health back over time at the cost of slower movement speed and lower damage.
        DragsAway               = 8,    // Can drag away crewmembers when shot.
        Resurrects              = 9,    // Can resurrect dead enemies.
        IgnoresCollision        = 10,   // Ignores both scenery objects and enemy collision when moving.
        IgnoreEnvironmentDamage = 11,   // Immune to attacks that pass through crates/pillars 
    }

    private EnumExtensions.EnumHelper<EnemyCapabilities> enemyCaps = new EnumExtensions.EnumHelper<EnemyCapabilities>();

    public EnemyCapabilitiesActivity(params EnemyCapabilities[] capabilities)
    {
        // With no arguments the enemy has no capabilities.
        enemyCaps.SetFlags(capabilities, true);
    }

    public bool HasCapability(EnemyCapabilities capability)
    {
        return enemyCaps.HasFlag(capability);
    }
    public bool this [EnemyCapabilities capability]
    {
        get { return enemyCaps[capability]; }
    }

    // Called to set blocking, delay, and startDelay based on certain abilities.
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.5f;
        startDelay = 0f;
    }

    // Called every Update() call until the end of the activity is reached. Return true to end the activity immediately.
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Never ends by itself; it lives as long as it stays in the list.
        return false;
    }
}
