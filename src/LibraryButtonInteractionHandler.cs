/*
 * A left click makes the library show the category chosen for this button in the inspector; other
 * mouse buttons are ignored.
 */
using UnityEngine;

public class LibraryButtonInteractionHandler : WorldControlInteractionScript
{
    [SerializeField]
    private LibraryWorldControl.Categories category;

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (inputState.LeftMouseButton)
        {
            LibraryWorldControl.SetCurrentCategory(category);
        }
    }
}
