/*
 * Keeps a partition's "_PowerLevel" material property in step with the share of the current
 * location's power sent to that partition's lights. Once a second, while the renderer is enabled,
 * it maps the lights percentage from 0–100 onto 0.1–3.25. Ending or removing the activity sets the
 * property back to 1.
 */
using UnityEngine;

public class PartitionLightingUIEffect : Activity<UserInterfaceObject>
{
    private float lastCheckTime;
    private float maximumPower = 500f;

    public PartitionLightingUIEffect() : base()
    {
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // lastCheckTime starts at 0, so the first update checks straight away.
        if (time >= this.lastCheckTime)
        {
            if (activityTarget.Renderer.enabled)
            {
                var partition = activityTarget.GetComponent<PartitionGameEntity>();
                // For example, a lights share of 50 gives 0.5, which lerps to 1.675. Lerp clamps
                // any share outside 0 to 100.
                var powerLevelPercent = LocationGameEntity.CurrentLocation.GetPowerDistributionForPartition(partition)[PlacesTemplateManager.PowerFactors.LIGHTS] / 100f;
                activityTarget.ApplyPerMaterialProperty("_PowerLevel", Mathf.Lerp(0.1f, 3.25f, powerLevelPercent));
            }

            this.lastCheckTime = time + 1f;
        }

        return false;
    }

    public override void OnEnd(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // Uses the same reset as removal, so both paths restore a power level of 1.
        this.OnRemove(list, activityTarget);
    }

    public override void OnRemove(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget)
    {
        activityTarget.ApplyPerMaterialProperty("_PowerLevel", 1f);
    }
}
