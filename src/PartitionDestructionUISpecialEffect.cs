/*
 * Plays a partition's destruction. The "_Alpha" property oscillates with random jitter while its
 * peaks shrink, and a random "_RumbleRandom" offset is written every 10 to 20 ms. The constructor
 * records the target's block alpha, which scales every alpha written. When the oscillation reaches
 * zero, the partition entity is marked as exploded and the activity ends. OnEnd then zeroes alpha
 * and rumble and disables the renderer.
 */
using UnityEngine;

public class PartitionDestructionUISpecialEffect : Activity<UserInterfaceObject>
{
    private float currentAlpha;
    private float previousAlphaTarget;
    private float alphaTarget;

    private float rumbleTimer;

    private float speed = 20f;
    private float rumbleMagnitude = 0.15f;

    private float realAlpha;
    

    /// <summary>
    /// Current starts at 1 and target at 2.25. Setting previousAlphaTarget above the target makes
    /// the first arrival count as a peak, so a fall follows.
    /// </summary>
    public PartitionDestructionUISpecialEffect(UserInterfaceObject target, float rumble = 0.15f) : base()
    {
        this.realAlpha = target.MaterialBlockAlpha;
        this.currentAlpha = 1f;
        this.alphaTarget = this.currentAlpha * 2.25f;
        this.previousAlphaTarget = this.alphaTarget + 0.1f;
        this.rumbleMagnitude = rumble;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // A speed of 20 per second moves the level 0.4 per frame at deltaTime 0.02.
        this.currentAlpha = Mathf.MoveTowards(this.currentAlpha, this.alphaTarget, this.speed * deltaTime);

        // Adds ±0.25 noise to the current level before scaling by the recorded alpha.
        var finalAlpha = this.realAlpha * (this.currentAlpha + Random.Range(-0.25f, 0.25f));

        activityTarget.ApplyPerMaterialProperty("_Alpha", finalAlpha);

        if (time >= this.rumbleTimer)
        {
            var offset = new Vector4(Random.Range(-this.rumbleMagnitude, this.rumbleMagnitude), Random.Range(-this.rumbleMagnitude, this.rumbleMagnitude), 0f, 0f);
            activityTarget.ApplyPerMaterialProperty("_RumbleRandom", offset);
            this.rumbleTimer = time + Random.Range(0.01f, 0.02f);
        }

        // Exact comparison works because MoveTowards returns the target itself once it is within
        // one step.
        if (this.currentAlpha == this.alphaTarget)
        {
            if (this.currentAlpha == 0f)
            {
                if (activityTarget is PartitionUserInterfaceObject)
                {
                    var ui = activityTarget.GetComponent<PartitionGameEntity>();
                    ui.MarkAsExploded();
                }

                return true;
            }
            else if (this.previousAlphaTarget <= this.currentAlpha)
            {
                if (this.currentAlpha <= 0.15f)
                {
                    this.alphaTarget = 0f;
                }
                else
                {
                    this.alphaTarget = this.currentAlpha * 0.7f;    
                }
            }
            else
            {
                // Arriving below the previous level marks a trough, so the level rises 10% above
                // it; for example, 1.575 rises to 1.7325. Each fall-and-rise cycle therefore ends
                // at 0.77 times its starting peak.
                this.alphaTarget = this.currentAlpha * 1.1f;
            }

            // At the next arrival, this value decides whether the new level is a peak or a trough.
            this.previousAlphaTarget = this.currentAlpha;
        }

        return false;
    }

    public override void OnEnd(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        activityTarget.ApplyPerMaterialProperty("_Alpha", 0f);
        activityTarget.ApplyPerMaterialProperty("_RumbleRandom", Vector4.zero);

        if (activityTarget.Renderer != null)
        {
            activityTarget.Renderer.enabled = false;
        }
    }
}
