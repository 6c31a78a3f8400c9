/// <summary>
/// On a left click while no transitions are running, suspends the campaign report's data delegate
/// and rewinds the game state to the main menu.
/// </summary>
public class ReturnToMainMenuFromGameOver : ViewControlInputHandler
{
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if ( inputState.LeftMouseButton && !TransitionManager.AreTransitionsRunning)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
			CampaignReportWorldControl.Instance.SuspendDataDelegate();
			GameStateManager.RewindToGameState<MainMenuGameState>();
		}		
	}
}
