/*
 * Sets up the main menu screen. On initialisation it pauses the mission clock, shows and flashes
 * the update or full-game button for updates and demo builds, and shows the news frame with the
 * server message when news exists. On post-activation it looks up the continue, roster and
 * new-campaign buttons by scene name, caches them in fields and resets their visibility and text.
 * ResetButtonsAfterCampaignAbandon relies on those cached fields. A static flag limits the logo
 * noise effect to one play.
 */
using UnityEngine;

public class MainMenuGameState : GameState
{
	#region State Structure

	private ButtonViewControl continueButtonEnabled;
	private ButtonViewControl continueButtonDisabled;
	private ButtonViewControl rosterButtonEnabled;
	private ButtonViewControl rosterButtonDisabled;

	private ButtonViewControl startNewButton;

	#endregion

	#region GameState Patterns

	public MainMenuGameState() : base() { }

	/// <summary>
	/// Static, so it is shared by every instance; once set, later activations skip the logo effect.
	/// </summary>
	private static bool gameLogoActivitySet = false;

	public override void OnInitialisation()
	{
		MissionClock.PauseMissionClock();

		MainMenuUIHolder uiHolder = UserInterfaceNode.GetComponent<MainMenuUIHolder>();

        // apply "update available" button state
		if(Game.IsUpdateAvailable()) {
			uiHolder.UpdateAvailableButton.gameObject.SetActive(true);
			// The update and demo branches start the same coroutine; DoUpdateFlash picks the label
			// text itself.
			UnityEvents.StartAsCoroutine(DoUpdateFlash());
		} else if(Game.Build == Game.Builds.Demo) {
			uiHolder.UpdateAvailableButton.gameObject.SetActive(true);
			UnityEvents.StartAsCoroutine(DoUpdateFlash());
		} else {
			uiHolder.UpdateAvailableButton.gameObject.SetActive(false);
		}

		// apply ingame text message if available
		if(Game.IsNewsAvailable()) {
			uiHolder.NewsTextLabel.Text = Game.ServerMessage;
			uiHolder.NewsFrame.gameObject.SetActive(true);
		} else {
			uiHolder.NewsFrame.gameObject.SetActive(false);
		}
	}

	System.Collections.IEnumerator DoUpdateFlash() {
		MainMenuUIHolder uiHolder = UserInterfaceNode.GetComponent<MainMenuUIHolder>();
		// Waits 0.1 s before labelling and flashing the button.
		yield return new WaitForSeconds(0.1f);
		uiHolder.UpdateAvailableButton.SetText(Game.IsUpdateAvailable() ? "Update available" : "Get the full game");
		uiHolder.UpdateAvailableButton.FlashButton();
	}

    /// <summary>
    /// Uses the fields filled by OnPostGameStateActivation, so it needs that method to have run
    /// first. It applies the same reset as that method's defaults.
    /// </summary>
    public void ResetButtonsAfterCampaignAbandon()
    {
        continueButtonEnabled.gameObject.SetActive(false);
        continueButtonDisabled.gameObject.SetActive(true);
        rosterButtonEnabled.gameObject.SetActive(true);
        rosterButtonDisabled.gameObject.SetActive(false);
        startNewButton.SetText(@"New Campaign");
    }

    #region Post-Activation

    public override void OnPostGameStateActivation()
	{
		// get buttons activity-wise
		if (continueButtonEnabled == null)
		{
			// Each button is found by name only while its field is null; later activations reuse
			// the cached reference.
			continueButtonEnabled = GameObject.Find("ContinueButtonEnabled").GetComponent<ButtonViewControl>();
		}
		if (continueButtonDisabled == null)
		{
			continueButtonDisabled = GameObject.Find("ContinueButtonDisabled").GetComponent<ButtonViewControl>();
		}
		if (rosterButtonEnabled == null)
		{
			rosterButtonEnabled = GameObject.Find("RosterButtonEnabled").GetComponent<ButtonViewControl>();
		}
		if (rosterButtonDisabled == null)
		{
			rosterButtonDisabled = GameObject.Find("RosterButtonDisabled").GetComponent<ButtonViewControl>();
		}
		if (startNewButton == null)
		{
			startNewButton = GameObject.Find("NewGameButton").GetComponent<ButtonViewControl>();
		}

		continueButtonEnabled.gameObject.SetActive(false);
		continueButtonDisabled.gameObject.SetActive(true);
		rosterButtonEnabled.gameObject.SetActive(true);
		rosterButtonDisabled.gameObject.SetActive(false);
		startNewButton.SetText(@"New Campaign");
		
        // show disabled / otherwise custom button text
		continueButtonDisabled.SetText(@"Save disabled in demo");

		// play noise effect on the logo once
		if(!gameLogoActivitySet) {
			gameLogoActivitySet = true;
			GameObject[] logoNodes = GameObject.FindGameObjectsWithTag("GameLogo");
			foreach(GameObject logo in logoNodes) {
				// Every object tagged GameLogo is expected to carry a UserInterfaceObject
				// component.
				UserInterfaceObject obj = logo.GetComponent<UserInterfaceObject>();

                obj.PlayUISpecialEffect(new NoiseUISpecialEffect(), false);
			}
		}

        // do normal activation stuff
		LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(MainMenuGameState));

		// normalize camera view
		CameraManager.ClearValidCameraControls();

		// skip straight to select screen on startup
		if (DebugManager.SkipMainMenu)
		{
			// The state switch is requested last, after the lighting transition and camera reset
			// above have run.
			GameStateManager.SetGameState<UniverseGameState>();
		}
	}

	#endregion
	#endregion
}
