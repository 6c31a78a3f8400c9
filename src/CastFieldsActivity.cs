using Combat;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Agent will cast fields on their targets, scaling with range
/// </summary>
public class CastFieldsActivity : Activity<AgentGameEntity> 
{
    /// <summary>
    /// Shields lose this much strength per second while broken, out of range or out of sight.
    /// </summary>
    private const float shieldDecayRate = 1f;
    /// <summary>
    /// Shields regain this much strength per second while connected; the cap, if any, is left to
    /// ShieldSpecialEffect.
    /// </summary>
    private const float shieldPowerRate = 2.5f;
    private const float rangeModifier = 0.5f;    

    //casting fields on enemies costs more power
    private const float baseTargetPowerDrain = 8f; 

    private bool ranOutOfPower = false;

    private Dictionary<AgentGameEntity, ShieldSpecialEffect> fieldTargets = new Dictionary<AgentGameEntity, ShieldSpecialEffect>();
    /// <summary>
    /// Subset of fieldTargets whose fields are told to decay even when in range and visible, until
    /// UpdateFieldTarget reconnects them.
    /// </summary>
    private Dictionary<AgentGameEntity, ShieldSpecialEffect> disconnectedFieldTargets = new Dictionary<AgentGameEntity, ShieldSpecialEffect>();

    public CastFieldsActivity(AgentGameEntity target)
    {
        // Targets start with no effect; the effect is created on the first update that finds them
        // visible and in range.
        fieldTargets.Add(target, null);
    }

    public CastFieldsActivity(AgentGameEntity[] initialTargets)
    {
        for (int i = 0; i < initialTargets.Length; i++)
        {
            // Dictionary.Add throws if the same target appears twice in the array.
            fieldTargets.Add(initialTargets[i], null);
        }
    }

    public bool IsCurrentFieldTarget(AgentGameEntity entity)
    {
        return fieldTargets.ContainsKey(entity);
    }

    /// <summary>
    /// Checks every agent with a field item and a running CastFieldsActivity for the entity.
    /// </summary>
    public static bool IsEntityFielded(AgentGameEntity entity)
    {
        IEnumerable<GameEntity> Agents = EntityManager.GetEntitiesOfType(typeof(DeadnautAgentGameEntity));

        foreach(DeadnautAgentGameEntity agent in Agents)
        {
            ArtifactGameModel field = agent.GetEquippedField();

            if(field == null)
            {
                continue;
            }

            CastFieldsActivity fieldActivity = agent.Activities.GetPerformingActivity<CastFieldsActivity>();

            if (fieldActivity != null && fieldActivity.IsCurrentFieldTarget(entity))
            {
                return true;
            }
        }

        return false;
    }

    #region - initialise - 

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0.0f;
    }

    #endregion

    #region - update -

    /// <summary>
    /// Never finishes by itself; it ends only when the caster is gone or loses its field item, and
    /// then every field is dropped at once.
    /// </summary>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if(MonoBehaviourBase.IsNullOrDestroyed(activityTarget))
        {
            //will destroy all fields
            CancelAllFields(true);

            return true;
        }

        ArtifactGameModel equippedFieldItem = activityTarget.GetEquippedField();

        if (equippedFieldItem == null)
        {
            //will destroy all fields
            CancelAllFields(true);

            return true;
        }

        bool isAgentOutOfPower = false;
        // Dead or destroyed targets still in the map are not charged for.
        float totalDeadnautTargets = 0;
        float totalEnemyTargets = 0;

        foreach (AgentGameEntity target in fieldTargets.Keys)
        {
            if(!target || target.IsDead)
            {
                continue;
            }

            if (target is DeadnautAgentGameEntity)
            {
                totalDeadnautTargets++;
            }
            else if (target is EnemyAgentGameEntity)
            {
                totalEnemyTargets++;
            }
        }

        // Enemy targets cost 1.5 times as much: two allies and one enemy cost (2*8 + 1*8*1.5) *
        // deltaTime = 28 * deltaTime.
        var powerDrain = ((totalDeadnautTargets * baseTargetPowerDrain) + (totalEnemyTargets * baseTargetPowerDrain * 1.5f)) * deltaTime;

        if (fieldTargets.Count == 0)
        {
            //no targets, no drain
            powerDrain = 0;
        }

        //reduce power on itself to power a shield
        if (fieldTargets.Count > 0 && !ranOutOfPower)
        {
            // No drain is taken while already out of power, so the flag can only clear through the
            // item check below, and not in the tick the drain failed.
            isAgentOutOfPower = !activityTarget.UsePower(powerDrain, false);
        }

        //if the agent doesnt have enough power left to drive the total shields, then we do not shield ourselves and turn them off
        if (isAgentOutOfPower)
        {
            ranOutOfPower = true;
        }

        //always use power for the field item (it is passive)
        var equippedField = activityTarget.GetEquippedField();
        // The field item's power is checked every tick; if that succeeds the out-of-power latch is
        // released, except in a tick where the target drain failed.
        var agentHasEnoughPowerForSelf = activityTarget.UsePowerForItem(equippedField, true);


        //if we can power ourselves, reset this flag
        if(agentHasEnoughPowerForSelf && !isAgentOutOfPower)
        {
            ranOutOfPower = false;
        }        

        // Iterates over a copy because entries are removed or replaced inside the loop.
        foreach(KeyValuePair<AgentGameEntity, ShieldSpecialEffect> fieldableTarget in fieldTargets.ToArray())
        {
            AgentGameEntity target = fieldableTarget.Key;
            ShieldSpecialEffect shield = fieldableTarget.Value;

            //this shouldnt happen, but somehow agents are being destroyed without their field targets being cleared??
            if(!target)
            {
                if (shield != null) shield.Destroy();
                disconnectedFieldTargets.Remove(target);
                fieldTargets.Remove(target);
                continue;
            }

            bool partitionCanSeeWall;
            bool partitionCanSeeTarget = LocationGameEntity.CurrentLocation.AreWorldPointsVisible(activityTarget.transform.position, target.transform.position, out partitionCanSeeWall);
            var agentRange = activityTarget.GetVisualRange();
            var distance = Vector3.Distance(activityTarget.transform.position, target.transform.position);
            bool targetIsDisconnected = disconnectedFieldTargets.ContainsKey(target);
            bool isInRange = distance <= agentRange;

            // Out of power is treated as lost sight and range, so every field decays instead of
            // vanishing at once.
            if(ranOutOfPower)
            {
                partitionCanSeeTarget = false;
                isInRange = false;
            }

            if(shield == null && !target.IsDead && partitionCanSeeTarget && isInRange)
            {
                //we are good, add
                if (target is EnemyAgentGameEntity)
                {
                    shield = new ShieldSpecialEffect(activityTarget, target, "ShieldDebuffMaterial");
                }
                else
                {
                    shield = new ShieldSpecialEffect(activityTarget, target, null);
                }

                // Writing through the indexer replaces the value only; it is safe on the copied
                // enumeration.
                fieldTargets[target] = shield;
                shield.Play();
                target.ReceiveField(activityTarget);
            }

            if(shield != null)
            {
                if (target.IsDead || !target)
                {
                    //target died, remove
                    target.RemoveField();
                    shield.Destroy();
                    disconnectedFieldTargets.Remove(target);
                    fieldTargets.Remove(target);

                    continue;
                }

                // A disconnected target decays even when visible and in range.
                if (targetIsDisconnected || !partitionCanSeeTarget || !isInRange) {
                    //start decay
                    shield.ShieldStrength -= shieldDecayRate * deltaTime;
                    shield.IsBroken = true;

                    // Exact equality: a strength that does not land on exactly zero keeps the
                    // effect alive.
                    if (shield.ShieldStrength == 0) {
                        //shield hit zero, remove
                        shield.Destroy();

                        disconnectedFieldTargets.Remove(target);
                        fieldTargets.Remove(target);
                        target.RemoveField();
                    }
                }
                else if (!targetIsDisconnected) 
                {
                    //we are good, no longer decay
                    shield.IsBroken = false;

                    //shield is weaker at long range
                    var shieldRange = Mathf.Lerp(1f, 0f, distance / agentRange);
                    shield.ShieldStrength += shieldPowerRate * deltaTime;
                    shield.ShieldRange = shieldRange;
                }
            }            
        }

        return false;
    }

    #endregion

    /// <summary>
    /// WARNING: will destroy ALL shields on the agent
    /// </summary>
    public void CancelAllFields(bool immediate = false)
    {
        // Copy needed because the immediate branch removes entries while looping.
        foreach (var target in fieldTargets.ToArray())
        {
            var entity = target.Key;
            var specialEffect = target.Value;

            if (immediate)
            {
                if (!MonoBehaviourBase.IsNullOrDestroyed(entity))
                {
                    entity.RemoveField();
                }
                
                if (specialEffect != null) specialEffect.Destroy();

                disconnectedFieldTargets.Remove(entity);
                fieldTargets.Remove(entity);
            } else {
                // Without immediate, each connected target is marked disconnected so its field
                // decays out over time.
                if (!disconnectedFieldTargets.ContainsKey(entity))
                {
                    UpdateFieldTarget(entity);    
                }

            }
        }

        if (immediate)
        {
            // Redundant after the per-entry removals, but leaves both maps empty even if a removal
            // was skipped.
            fieldTargets.Clear();
            disconnectedFieldTargets.Clear();            
        }
    }

    /// <summary>
    /// Toggles a target: unknown targets are added, disconnected ones reconnected, connected ones
    /// marked disconnected.
    /// </summary>
    public void UpdateFieldTarget(AgentGameEntity target)
    {
        if (!fieldTargets.ContainsKey(target))
        {
            fieldTargets.Add(target, null);
            disconnectedFieldTargets.Remove(target);
        } else
        {
            // Reconnecting keeps the existing effect and lets it regain strength next update.
            if (disconnectedFieldTargets.ContainsKey(target))
            {
                //target had connection restored, reconnect
                disconnectedFieldTargets.Remove(target);
                return;
            }

            ShieldSpecialEffect specialEffect;

            if (fieldTargets.TryGetValue(target, out specialEffect))
            {
                //target lost connection, stop field
                if (!disconnectedFieldTargets.ContainsKey(target))
                {
                    disconnectedFieldTargets.Add(target, specialEffect);
                }
            }
        }
    }

    public override void OnRemove(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget)
    {
        CancelAllFields(true);
    }
}
