/*
 * Flashes a UI object to a given colour, then eases it back to its original colour in about 0.4
 * seconds. OnStart records the original colour, taken from the per-material "_Color" property if
 * one is set, else from the shared material. It also resets any running PulseUISpecialEffect in
 * the same list to full alpha. OnUpdate then lerps between the two colours and writes "_Color"
 * each frame.
 */
using UnityEngine;

public class FlashColourUISpecialEffect : Activity<UserInterfaceObject>
{
    private float flashTime;
    private Color originalColour;

    private Color flashColour = Color.white;
    private float flashSpeed = 2.5f;

    public FlashColourUISpecialEffect(Color colour) : base()
    {
        this.flashColour = colour;
    }

    /// <summary>
    /// Restarts the flash from the full flash colour on the next update, without reading the
    /// original colour again.
    /// </summary>
    public void ResetFlashTime()
    {
        this.flashTime = 0f;
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = true;
        delay = 0f;
        startDelay = 0f;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        if (activityTarget.HasPerMaterialProperty("_Color"))
        {
            activityTarget.GetPerMaterialProperty("_Color", out this.originalColour);
        }
        else
        {
            this.originalColour = activityTarget.Renderer.sharedMaterial.color;
        }

        this.flashTime = 0f;

        var pulser = list.GetPerformingActivity<PulseUISpecialEffect>();
        if (pulser != null)
        {
            pulser.ResetPulse();
        }
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        // A flashTime of 0 gives the flash colour and 1 gives the original. At speed 2.5 with
        // deltaTime 0.02, it advances 0.05 per frame, so the flash lasts 20 frames.
        Color currentColour = Color.Lerp(this.flashColour, this.originalColour, this.flashTime);
        activityTarget.ApplyPerMaterialProperty("_Color", currentColour);

        // Checked after writing, so the last frame applies exactly the original colour before the
        // activity ends.
        if (this.flashTime == 1f)
        {
            return true;
        }

        this.flashTime = Mathf.Min(1f, this.flashTime + (deltaTime * this.flashSpeed));

        return false;
    }
}
