/*
 * Pause menu state. Activation pauses game time and the mission clock, labels the buttons
 * according to the previous state and blurs the camera. Escape returns to the previous state once
 * transitions have finished.
 */
using UnityEngine;

public class EscapeMenuGameState : GameState
{
	private bool gameLogoActivitySet = false;

	private ButtonViewControl exitGameButton;
	private ButtonViewControl abandonGameButton;

	public override void OnPreGameStateActivation()
	{
		TimeManager.PauseTime();
		MissionClock.PauseMissionClock();
	}

	public override void OnPostGameStateActivation()
	{
		if (!gameLogoActivitySet)
		{
			gameLogoActivitySet = true;

			GameObject[] logos = GameObject.FindGameObjectsWithTag("GameLogo");
			foreach (GameObject go in logos)
			{
				UserInterfaceObject logo = go.GetComponent<UserInterfaceObject>();
				logo.PlayUISpecialEffect(new NoiseUISpecialEffect());
			}
		}

		// The buttons are found by object name on the first activation and cached on this
		// instance.
		if (exitGameButton == null)
		{
			exitGameButton = GameObject.Find("EscapeMenuExitButton").GetComponent<ButtonViewControl>();
		}
		if (abandonGameButton == null)
		{
			abandonGameButton = GameObject.Find("EscapeMenuAbandonButton").GetComponent<ButtonViewControl>();
		}

		// From a mission, abandon is shown and the exit button reads "EXIT GAME" only at mission
		// index 0. From the map, abandon is hidden and exit reads "ABANDON GAME". Any other
		// previous state leaves the labels as they were.
		if (GameStateManager.WasPreviousGameState<MidMissionGameState>())
		{
			abandonGameButton.gameObject.SetActive(true);
			if (DomainGameEntity.CurrentDomain != null && DomainGameEntity.CurrentDomain.CurrentCampaign.CurrentMissionIndex == 0)
			{
				exitGameButton.SetText("EXIT GAME");
			}
			else
			{
				exitGameButton.SetText("SAVE & EXIT GAME");
			}
		}
		else if (GameStateManager.WasPreviousGameState<MapGameState>())
		{
			abandonGameButton.gameObject.SetActive(false);
			exitGameButton.SetText("ABANDON GAME");
		}

		CameraManager.ClearValidCameraControls();
		LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(EscapeMenuGameState));

		DistortionOverlayWorldControl.SetDistortionOverlayState(false, 8.5f);
		CameraManager.DoBlurAndSaturationEffect(5f, 1f);

		CameraManager.MakeWorldCameraLookAhead(0.25f);
	}

	public override void OnInput()
	{
		if (TransitionManager.AreTransitionsRunning)
		{
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			GameStateManager.BackUpGameState();
		}
	}

	public override void OnPostGameStateDeactivation()
	{
		// The blur is kept when moving on to the options or main menu state, and undone otherwise.
		if (!GameStateManager.IsGameStateActive<OptionsMenuGameState>() &&
			!GameStateManager.IsGameStateActive<MainMenuGameState>())
		{
			CameraManager.UndoBlurAndSaturationEffect(5f);
		}
	}
}
