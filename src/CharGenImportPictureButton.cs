/*
 * Left-click handler that ends any portrait edit, passing true, then hides the character
 * generation window and shows the file browser window, both assigned in the inspector.
 */
using UnityEngine;

public class CharGenImportPictureButton : ViewControlInputHandler
{
    // Fields
    [SerializeField]
    private ViewControl fileBrowserWindow;

    [SerializeField]
    private ViewControl charGenWindow;

    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationWorldControl.EndPortraitEditing(true);
            this.charGenWindow.gameObject.SetActive(false);
            this.fileBrowserWindow.gameObject.SetActive(true);
        }
    }
    #endregion
}
