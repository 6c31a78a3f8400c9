/*
 * Left-clicking a button puts the MFD into the mode set for this button, passing false as the
 * second argument; the mode is also exposed read-only through MFDMode.
 */
using UnityEngine;

public class MFDButtonInteractionHandler : WorldControlInteractionScript
{
    [SerializeField]
    private MFDWorldControl.MFDModes mfdMode;

    public MFDWorldControl.MFDModes MFDMode
    {
        get
        {
            return mfdMode;
        }
    }

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        ButtonWorldControl button = (ButtonWorldControl)sender;

        if (button != null)
        {
            if (inputState.LeftMouseButton)
            {
                MFDWorldControl.SetActiveMFDMode(mfdMode, false);
            }
        }
    }
}
