/*
 * Sets up the mid-mission equip screen. Activation stops the camera, starts time, sets the MFD and
 * distortion overlay, limits the camera to world rotation and zoom, and makes sure a deadnaut is
 * selected. It may then play the new-campaign introduction, jump straight to the map in debug
 * mode, or push a one-time help popup. Two static flags control the introduction: Enable arms it,
 * Disable marks it done, and activation marks it done after playing the intro text. Escape opens
 * the escape menu when no transition is running, and F1 shows help outside deployment and
 * extraction.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Mid mission
/// </summary>
public class MidMissionGameState : GameState
{
	/// <summary>
	/// Set once the intro has played or been disabled. Together with doIntroduction it gates the
	/// shorter overlay transition, the flashing equip button and the intro text.
	/// </summary>
	static bool doneIntroduction;
	static bool doIntroduction = false;

	/// <summary>
	/// Reports whether the introduction is armed, not whether it is still pending; it stays true
	/// after the intro plays, because only doneIntroduction changes then.
	/// </summary>
	public static bool DoingIntroduction
	{
		get { return doIntroduction; }
	}

	public static void EnableNewCampaignIntroduction()
	{
		doIntroduction = true;
		doneIntroduction = false;
	}

	public static void DisableNewCampaignIntroduction()
	{
		doIntroduction = false;
		doneIntroduction = true;
	}

	public override void OnPostGameStateActivation()
	{
		// Stop anything rotating the camera.
		CameraManager.StopAllCameraMovement();

		// Start the time so it can jump.
		TimeManager.StartTime();

		// Ensure transitions are over etc.
		TransitionManager.FixCameras();

		// Change MFD state
		float cardTransitionTime = 2.5f;

		MFDWorldControl.SetOnMissionTabState(false);
		if (doIntroduction && !doneIntroduction) {
			// When the introduction is pending, the distortion overlay transition drops from 2.5
			// to 1 second.
			cardTransitionTime = 1f;
			MFDWorldControl.FlashEquipButton(-1f);
		}
		DistortionOverlayWorldControl.SetDistortionOverlayState(true, cardTransitionTime);

		// Tell lighting state to change.
		LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(MidMissionGameState));

		CameraManager.ClearValidCameraControls();
		CameraManager.ClearCameraPanningBounds();
		CameraManager.SetValidCameraControls(CameraManager.CameraControls.RotateWorld, CameraManager.CameraControls.RotateWorldMouse, CameraManager.CameraControls.WorldZoom);

		// Select the equip host to get rid of marker.
		if (UserInterfaceManager.GetSelectedObjectGameEntity<DeadnautAgentGameEntity>() == null) {
			// Cards are sorted by OrderID, so the lowest-ordered card's docked object is selected.
			List<CardViewControl> cards = GameObject.FindGameObjectsWithTag("Cards").Select(x => x.GetComponent<CardViewControl>()).OrderBy(x => x.OrderID).ToList();
			UserInterfaceManager.SelectGameObject(cards[0].DockedGameObject);
		}

		// Set up the character bezel for the equip screen.
		CharacterBezelWorldControl.ConfigureEquipScreenForMidMission();

		// The debug skip goes straight to the map state. The intro branch is not taken, so
		// doneIntroduction keeps its value.
		if (DebugManager.SkipMainMenu) {
			LightingManager.SetLightingSetup(LightingManager.LightingSetups.InGame);
			MapGameState.PrepareNextMissionDuringActivation();
			GameStateManager.SetGameState<MapGameState>(true, false);
		} else if (doIntroduction && !doneIntroduction) {
			TransitionManager.DoIntroText();
			doneIntroduction = true;
		}

		// The key reads 0 until the first run. It is set to 1 and saved at once, so the help popup
		// opens only once for each set of player prefs.
		int startKey = PlayerPrefs.GetInt("ShowFirstPlayHelp", 0);
		if (startKey == 0) {
			PlayerPrefs.SetInt("ShowFirstPlayHelp", 1);
			PlayerPrefs.Save();
			PopupGameState.SetPopupsToShow("QEHelp");
			GameStateManager.SetGameState<PopupGameState>(true, true);
		}
	}


	public override void OnInput()
	{
		if (!TransitionManager.AreTransitionsRunning && Input.GetKeyDown(KeyCode.Escape)) {
			GameStateManager.SetGameState<EscapeMenuGameState>(true, true);
		} else if (Input.GetKeyDown(KeyCode.F1)) {
			// Reached only when Escape did not open the menu; F1 is ignored during deployment and
			// extraction.
			if (!TransitionManager.DoingDeployment && !TransitionManager.DoingExtraction) {
				PopupGameState.SetPopupsToShow("QEHelp");
				GameStateManager.SetGameState<PopupGameState>(true, true);
			}
		}
	}
}
