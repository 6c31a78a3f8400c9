/*
 * On a left click, ends the mission with a transition. This needs the map state to be active, a
 * location to be loaded, and the map state to report that extraction is allowed.
 */
using UnityEngine;

public class ExtractDeadnautsButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton)
		{
			if (!GameStateManager.IsGameStateActive<MapGameState>())
				return;

			if (!LocationGameEntity.IsLocationLoaded)
				return;
			
			if (MapGameState.CanDeadnautsBeExtracted)
				MapGameState.EndMission(doTransition: true);
		}
	}
}
