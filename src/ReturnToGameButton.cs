/// <summary>
/// Plays the click sound and backs up one game state on a left click while the world camera is not
/// rotating.
/// </summary>
public class ReturnToGameButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if (inputState.LeftMouseButton && !CameraManager.IsWorldCameraRotating)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			GameStateManager.BackUpGameState();
		}
	}
}
