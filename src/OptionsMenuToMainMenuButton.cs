/// <summary>
/// Plays the click sound and backs up one game state on a left click, only while the options menu
/// is active and the world camera is not rotating.
/// </summary>
public class OptionsMenuToMainMenuButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<OptionsMenuGameState>() && !CameraManager.IsWorldCameraRotating)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			GameStateManager.BackUpGameState();
		}
	}
}
