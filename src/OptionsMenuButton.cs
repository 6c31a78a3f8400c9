/// <summary>
/// Opens the options from the main menu while the camera is not rotating.
/// </summary>
public class OptionsMenuButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<MainMenuGameState>() &&
            !CameraManager.IsWorldCameraRotating)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            GameStateManager.SetGameState<OptionsMenuGameState>(true, false);
        }
    }
    #endregion
}
