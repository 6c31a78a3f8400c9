/// <summary>
/// Starts a new campaign from the main menu, with its introduction, while the camera is not rotating.
/// </summary>
public class NewCampaignMenuButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<MainMenuGameState>() &&
            !CameraManager.IsWorldCameraRotating)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            MidMissionGameState.EnableNewCampaignIntroduction();
            GameStateManager.SetGameState<UniverseGameState>(true, false);
        }
    }
    #endregion
}
