/*
 * Keeps a row of boost lights and the game's boosted signal in step with a dial's position. The
 * first instance to start stores its dial in a static field. The static UpdateBoostLights, which
 * other handlers also call, then works on that one dial and reads the light array from the handler
 * on the same object. Clicks with either mouse button refresh it.
 */
using UnityEngine;

public class SignalsDialInteractionHandler : WorldControlInteractionScript
{
    [SerializeField]
    private LightWorldControl[] boostLights;
    private static DialWorldControl signalsDial;

    public override void OnStart()
    {
        if (signalsDial == null)
        {
            signalsDial = GetComponent<DialWorldControl>();
        }

        UpdateBoostLights();
    }

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (inputState.LeftMouseButton || inputState.RightMouseButton)
        {
            UpdateBoostLights();
        }
    }

    public static void UpdateBoostLights()
    {
        var dialControl = signalsDial;

        if (dialControl != null)
        {
            int currentDialPosition = dialControl.CurrentDialPosition;

            LightWorldControl[] lights = dialControl.GetComponent<SignalsDialInteractionHandler>().boostLights;

            for (int r = 0; r < lights.Length; r++)
            {
                LightWorldControl light = lights[r];

                // The light index matches the dial position, e.g. position 1 lights only the
                // second light; positions outside 0 to 2 still update the lights but set no
                // boosted signal.
                if (r == currentDialPosition)
                {
                    light.TurnLightOn(0.1f);
                }
                else
                {
                    light.TurnLightOff(0.1f);
                }
            }

            if (currentDialPosition == 0)
            {
                GlitchManager.SetBoostedSignal(GlitchManager.SignalTypes.Audio);
            }
            else if (currentDialPosition == 1)
            {
                GlitchManager.SetBoostedSignal(GlitchManager.SignalTypes.Video);
            }
            else if (currentDialPosition == 2)
            {
                GlitchManager.SetBoostedSignal(GlitchManager.SignalTypes.Data);
            }
        }
    }
}
