/*
 * Waits ten seconds after each activation, then switches to the main menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CheckTestGameState : GameState
{
	public override void OnInitialisation()
	{
	}

	public override void OnPostGameStateActivation()
	{
		UnityEvents.StartAsCoroutine(Continue());
	}

	private IEnumerator Continue()
	{
		yield return new WaitForSeconds(10);
		GameStateManager.SetGameState<MainMenuGameState>(false, false);
	}
}
