/*
 * On Awake, switches the game state manager to the startup state.
 */
using UnityEngine;

public class InitialiseGame : MonoBehaviourBase
{
	private void Awake()
	{
		GameStateManager.SetGameState<StartupGameState>();
	}
}
