
using UnityEngine;

/// <summary>
/// Entered when the game is over. Removes all agents, unloads the location and the domain, and resets the camera effects.
/// </summary>
public class GameOverGameState : GameState
{
	#region gamestate handling

	public override void OnPostGameStateActivation()
	{
		UserInterfaceManager.PlayGameOverSound();

		MissionClock.PauseMissionClock();

		// the campaign report keeps the crew and stats before the domain is unloaded below
		CampaignReportWorldControl.SetMVP();

		// Each agent is removed from the model before being recycled.
		foreach (DeadnautAgentGameEntity agent in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
		{
			// remove (kill) all agents
			agent.RemoveFromModel(null, false);
			agent.Recycle(true);
		}

		// unload the location
		LocationGameEntity.UnloadLocation();

		// signal all colony cameras and cameras facing the colony sign
		GlitchManager.SetSignalOverride(0.75f);
		GlitchManager.SetSpikeGlitchingState(false);

		// reset blur and camera control

		CameraManager.ClearValidCameraControls();
		
		DistortionOverlayWorldControl.SetDistortionOverlayState(false, 2.5f);
		CameraManager.DoBlurAndSaturationEffect(0.5f, 1f);

		// at this point, we deem the domain as completely dead, so just outright sever it.
		// this method also signals any entities referencing domain activity, and sends them back to the pool
		DomainGameEntity.UnloadDomain();
		TransitionManager.ResetTransition();

		// clear anything selection related
		UserInterfaceManager.ClearGameObjectSelection();

		// keep this just in case
		UserInterfaceManager.StopStructureAlarm();
		
		DebugManager.SkipMainMenu = false;

		LightingManager.TransitionBetweenGameStates(GameStateManager.GetPreviousGameState().GetType(), typeof(GameOverGameState));

		CameraManager.MakeWorldCameraLookAhead(0.25f);
	}

	public override void OnPreGameStateDeactivation()
	{
		// Undoes the signal override and spike glitch change made on activation.
		GlitchManager.SetSignalOverride(-1);
		GlitchManager.SetSpikeGlitchingState(true);
	}

	#endregion gamestate handling
}
