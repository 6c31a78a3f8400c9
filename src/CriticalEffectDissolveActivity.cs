/*
 * Marks an agent as dissolving for a set time and carries the damage multiplier for that period.
 * The activity only toggles the DISSOLVE indicator: on in OnStart, and off through OnRemove, which
 * OnEnd also calls. It changes no damage itself; DamageMultiplier just exposes the value.
 */
using UnityEngine;
using System.Diagnostics;

/// <summary>
/// Damage critical effect - dissolve
/// </summary>
public class CriticalEffectDissolveActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// These initial values are always replaced by the only constructor.
    /// </summary>
    private float duration = 4f;
    private float damageMultiplier = 2f;

    public CriticalEffectDissolveActivity(float dissolveDuration, float dissolveDamageMultiplier)
    {
        duration = dissolveDuration;
        damageMultiplier = dissolveDamageMultiplier;
    }

    public float Duration
    {
        get
        {
            return duration;
        }
    }

    public float DamageMultiplier
    {
        get
        {
            return damageMultiplier;
        }
    }

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        // The whole effect lives in the start delay; OnUpdate returns true on its first run,
        // ending it.
        startDelay = duration; //we do it all within one cycle        
    }

    public override void OnStart(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Only Deadnaut and enemy agents get an indicator; other agent types are left untouched.
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, true);
        }
        else if(activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, true);
        }
    }

    #endregion

    #region - update -

    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        return true;
    }

    public override void OnEnd(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        // Reusing OnRemove keeps the off switch in one place for both the normal end and an early
        // removal.
        OnRemove(list, activityTarget);
    }

    #endregion

    #region remove

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        if (activityTarget is DeadnautAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<DeadnautAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, false);
        }
        else if (activityTarget is EnemyAgentGameEntity)
        {
            activityTarget.GetUserInterfaceObject<EnemyAgentUserInterfaceObject>().SetCriticalEffect(ArtifactTemplateManager.DamageCriticals.DISSOLVE, false);
        }
    }

    #endregion
}
