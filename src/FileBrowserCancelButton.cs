/// <summary>
/// Backs out of the file browser and plays the click sound on any mouse button press, since no
/// button is checked.
/// </summary>
public class FileBrowserCancelButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        CharacterGenerationWorldControl.BackOutFromFileBrowser();
        UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
    }
    #endregion
}
