using UnityEngine;

/// <summary>
/// Recharges a Deadnaut's suit from the reserve power of the partition it is in.
/// </summary>
public class SuitRechargeActivity : Activity<AgentGameEntity>
{
    /// <summary>
    /// How much the partition power influences the recharge rate.
    /// </summary>
    private const float partitionPowerModifier = 0.1f;

    /// <summary>
    /// A global modifier applied to the real recharge CSE.
    /// </summary>
    private const float rechargeRateModifier = 0.45f;

    /// <summary>
    /// The real rate that CSE seconds are being recharged in the Deadnaut's suit.
    /// </summary>
    private float realRechargeRate;

    /// <summary>
    /// Base rate per second passed to the suit recharge.
    /// </summary>
    private const float baseCostPerSecond = 1;

    /// <summary>
    /// The real rate that CSE seconds are being recharged in the Deadnaut's suit.
    /// </summary>
    public float RealRechargeRate
    {
        get { return realRechargeRate; }
    }

    /// <summary>
    /// Creates a new SuitRechargeActivity.
    /// </summary>
    public SuitRechargeActivity() { }

    /// <summary>
    /// Handles initilisation for the SuitRechargeActivity.
    /// </summary>
    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0;
    }

    /// <summary>
    /// Handles update for the SuitRechargeActivity.
    /// </summary>
    public override bool OnUpdate(ActivityList<AgentGameEntity> list, AgentGameEntity activityTarget, float time, float deltaTime)
    {
        if (!(activityTarget is DeadnautAgentGameEntity))
        {
            // Returning true ends the activity for anything that is not a Deadnaut.
            return true;
        }

        PartitionGameEntity partition = activityTarget.OccupiedPartition;

        if (partition == null)
        {
            // Outside any partition there is no recharge, but the activity keeps running.
            return false;
        }

        var powerAllocation = LocationGameEntity.CurrentLocation.GetPowerDistributionForPartition(partition);
        float partitionPower = powerAllocation[PlacesTemplateManager.PowerFactors.RESERVE] * partitionPowerModifier;

        float rechargeRateModified = baseCostPerSecond * deltaTime;

        activityTarget.RechargePowerIncrement(partitionPower, rechargeRateModified, false);

        // For example, a reserve of 50 gives 5 and a RechargeRate of 10 gives 15, so the rate is
        // 15/100 × 0.45 = 0.0675.
        realRechargeRate = (partitionPower + activityTarget.RechargeRate) / 100 * rechargeRateModifier;

        return false;
    }
}
