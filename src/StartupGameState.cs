/*
 * Starts the game. Initialisation removes the frame-rate cap, starts the database and the root
 * templates, and applies saved options. Each foreground update then checks a flag set by the
 * templates' completion event and moves to the check-test or main-menu state once it is set.
 */
using UnityEngine;

/// <summary>
/// When initialised we load all the template data.
/// </summary>
public class StartupGameState : GameState
{
	bool templatesLoaded;

	public override void OnInitialisation()
	{
		// The framerate limit applied later by the options load replaces this value.
		Application.targetFrameRate = -1;

		DatabaseManager.Initialise();

		RootTemplateManager rootTemplateManager = Singleton<RootTemplateManager>.Instance;
		// The handler is attached before Initialise runs, so a completion raised during that call
		// still sets the flag.
		rootTemplateManager.OnTemplateInitialisationComplete += Instance_OnTemplateInitialisationComplete;
		rootTemplateManager.Initialise(new int[] { 1 });

		// Load the static options settings.
		OptionsMenuGameState.LoadSettings();
	}

	void Instance_OnTemplateInitialisationComplete()
	{
		templatesLoaded = true;
	}

	public override void OnForegroundUpdate()
	{
		if (templatesLoaded) {
			// Manual control setup
			CameraManager.ClearValidCameraControls();

			// The state change happens on the first update after templates load.
			if (DebugManager.PerformCheckTests) {
				GameStateManager.SetGameState<CheckTestGameState>(true, false);
			} else {
				GameStateManager.SetGameState<MainMenuGameState>(true, false);
			}
		}
	}
}
