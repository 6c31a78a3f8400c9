using UnityEngine;

// This class turns the view towards the equip window (only for the map equipment screen)
public class EquipCrewButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (!GameStateManager.IsGameStateActive<MidMissionGameState>() && !GameStateManager.IsGameStateActive<MapGameState>())
			return;
		
		// Blocked during deployment, when the loadout must not change.
		if (TransitionManager.DoingDeployment)
			return;
		
		if (inputState.LeftMouseButton)
			CameraManager.MakeWorldCameraLookLeft();
	}
}
