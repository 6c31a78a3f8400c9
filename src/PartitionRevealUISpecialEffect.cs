/*
 * Reveals a partition with a flicker: the alpha multiplier rises to 0.4 or above, drops to 0.1,
 * then climbs to 1. The constructor stores the target's current block alpha as the final level and
 * writes 0 at once, so the partition starts hidden. Each update writes the stored alpha times the
 * multiplier. OnEnd removes the "_Alpha" override.
 */
using UnityEngine;

public class PartitionRevealUISpecialEffect : Activity<UserInterfaceObject>
{
    private float currentAlpha;
    private float alphaModifier;

    private int step;
    private float speed = 50f;

    public PartitionRevealUISpecialEffect(UserInterfaceObject target) : base()
    {
        this.currentAlpha = target.MaterialBlockAlpha;
        target.ApplyPerMaterialProperty("_Alpha", 0f);
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        // Each instance gets a random delay between 0.06 and 0.1.
        delay = 0.08f + Random.Range(-0.02f, 0.02f);
        startDelay = 0f;
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // Written before the phase advances, so each new multiplier is shown one update later.
        var finalAlpha = this.currentAlpha * this.alphaModifier;
        activityTarget.ApplyPerMaterialProperty("_Alpha", finalAlpha);

        switch (this.step)
        {
            case 0:
                if (this.alphaModifier >= 0.4f)
                {
                    this.step++;
                }
                else
                {
                    // At speed 50 and deltaTime 0.02, the multiplier gains 1 per frame, so the
                    // first step caps at 0.5.
                    this.alphaModifier = Mathf.Min(0.5f, this.alphaModifier + (1f * deltaTime * this.speed));
                }
                break;
            case 1:
                if (this.alphaModifier <= 0.1f)
                {
                    this.step++;
                }
                else
                {
                    this.alphaModifier = Mathf.Max(0.1f, this.alphaModifier - (1f * deltaTime * this.speed));
                }
                break;
            case 2:
                if (this.alphaModifier >= 1f)
                {
                    return true;
                }

                // The final climb is 1.5 times faster. The activity ends on the update after the
                // multiplier reaches 1, so full alpha is written once.
                this.alphaModifier = Mathf.Min(1f, this.alphaModifier + (1.5f * deltaTime * this.speed));
                break;
        }

        return false;
    }

    public override void OnEnd(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        activityTarget.RemovePerMaterialProperty("_Alpha");
    }
}
