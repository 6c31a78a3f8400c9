/// <summary>
/// Left-click handler that leaves character generation by backing up one game state. It acts only
/// while that state is active and the world camera is not rotating, ending portrait editing and
/// playing the click sound first.
/// </summary>
public class CharGenToMainMenuButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<CharacterGenerationGameState>() && !CameraManager.IsWorldCameraRotating)
        {
            CharacterGenerationWorldControl.EndPortraitEditing(true);
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            GameStateManager.BackUpGameState();
        }
    }
    #endregion
}
