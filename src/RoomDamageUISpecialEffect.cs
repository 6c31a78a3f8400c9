/*
 * Tints a partition's UI by its structural integrity. At 50 or above it shows the base colour.
 * Below 50 it blends toward a red whose alpha pulses, and the blend is stronger the lower the
 * integrity. The base colour is the target's original colour, or a fixed translucent grey when the
 * partition is not accessible. The partition is looked up on start and again each update until
 * found, and the activity never ends by itself.
 */
using UnityEngine;

public class RoomDamageUISpecialEffect : Activity<UserInterfaceObject>
{
    private PartitionGameEntity partition;

    private float velocity;
    private float currentColour = 1f;
    private float colourTarget = 1f;
    private float pulse;
    private float pulseTarget = 1f;

    public RoomDamageUISpecialEffect() : base()
    {
    }

    public override void OnInitialisation(out bool blocking, out float delay, out float startDelay)
    {
        blocking = false;
        delay = 0.05f;
        startDelay = 0.1f;
    }

    public override void OnStart(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        this.partition = activityTarget.GetComponent<PartitionGameEntity>();
    }

    public override bool OnUpdate(ActivityList<UserInterfaceObject> list, UserInterfaceObject activityTarget, float time, float deltaTime)
    {
        if (this.partition == null)
        {
            this.partition = activityTarget.GetComponent<PartitionGameEntity>();
            return false;
        }

        var colour = activityTarget.OriginalColour;

        if (!this.partition.IsAccessible)
        {
            colour = new Color(0.4f, 0.4f, 0.4f, 0.5f);
        }

        var integrity = this.partition.GetGameModel<PartitionGameModel>().StructuralIntegrity;
        // currentColour eases toward colourTarget with 0.75 seconds of smoothing, so damage shades
        // in gradually.
        this.currentColour = Mathf.SmoothDamp(this.currentColour, this.colourTarget, ref this.velocity, 0.75f);
        this.pulse = Mathf.MoveTowards(this.pulse, this.pulseTarget, 5f * deltaTime);

        // Exact comparison works because MoveTowards returns the target itself. The pulse swings
        // between 0 and 1 at 5 per second, so a full cycle takes about 0.4 seconds.
        if (this.pulse == this.pulseTarget)
        {
            this.pulseTarget = this.pulse == 1f ? 0f : 1f;
        }

        if (integrity < 50f)
        {
            // For example, integrity 25 gives 0.5, so the colour settles halfway between the
            // pulsing red and the base colour. At 0 it is fully red.
            this.colourTarget = integrity / 50f;
            var pulseColour = UserInterfaceManager.Colours.Red;
            // The red alpha swings between 1.1 and 2 times the base alpha as the pulse moves.
            pulseColour.a = colour.a * Mathf.Lerp(1.1f, 2f, this.pulse);

            activityTarget.ApplyPerMaterialProperty("_Color", Color.Lerp(pulseColour, colour, this.currentColour));
        }
        else
        {
            // colourTarget keeps its last value here, so a later drop below 50 blends on from
            // where it was.
            activityTarget.ApplyPerMaterialProperty("_Color", colour);
        }

        return false;
    }
}
