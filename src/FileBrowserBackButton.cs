/// <summary>
/// Left-click handler that asks the character generation data delegate's file browser to go back
/// one step, then plays the click sound.
/// </summary>
public class FileBrowserBackButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationDataDelegate.FileBrowserGoBack();
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
        }
    }
    #endregion
}
