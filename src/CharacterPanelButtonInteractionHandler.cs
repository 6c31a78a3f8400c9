/*
 * Left-clicking switches the character bezel to the panel mode chosen in the inspector, and clicks
 * are refused while the bezel's panels are still animating.
 */
using UnityEngine;

public class CharacterPanelButtonInteractionHandler : WorldControlInteractionScript
{
    [SerializeField]
    private CharacterBezelWorldControl.CharacterPanelModes linkedPanelMode;

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterBezelWorldControl.SetPanelMode(linkedPanelMode);
        }
    }

    public override bool IsInteractionValid()
    {
        return !CharacterBezelWorldControl.ArePanelsAnimating;
    }
}
