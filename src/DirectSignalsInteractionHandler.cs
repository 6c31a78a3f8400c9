/*
 * Left-clicking moves the shared signals dial to the slot for this button's signal type (Audio 0,
 * Video 1, Data 2). The boost lights and boosted signal are refreshed only when the dial actually
 * moved.
 */
using UnityEngine;

public class DirectSignalsInteractionHandler : WorldControlInteractionScript
{
    [SerializeField]
    private GlitchManager.SignalTypes signalType;

    [SerializeField]
    private DialWorldControl signalsDial;

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (inputState.LeftMouseButton)
        {
            bool useChanged = false;

            if (signalType == GlitchManager.SignalTypes.Audio)
            {
                useChanged = signalsDial.SetDialPosition(0);
            }
            else if (signalType == GlitchManager.SignalTypes.Video)
            {
                useChanged = signalsDial.SetDialPosition(1);
            }
            else if (signalType == GlitchManager.SignalTypes.Data)
            {
                useChanged = signalsDial.SetDialPosition(2);
            }

            // SetDialPosition's result gates the refresh, and any other signal type leaves
            // useChanged false, so nothing happens.
            if (useChanged)
            {
                SignalsDialInteractionHandler.UpdateBoostLights();
            }
        }
    }
}
