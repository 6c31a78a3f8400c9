/*
 * On a left click, leaves map hacking mode by backing up one game state, but only while that mode
 * is active.
 */
using UnityEngine;

public class ExitHackModeButtonButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton && GameStateManager.IsGameStateActive<MapHackingGameState>())
		{
			GameStateManager.BackUpGameState();
		}
	}
}
