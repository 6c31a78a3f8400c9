/*
 * From the in-game menu, either quits the application or abandons the current campaign, depending
 * on which game state is active or came before this one. Leaving from the map planning state takes
 * two clicks. The first click relabels the button and starts a 2.5-second coroutine that sets
 * abandonTriggered. A second click inside that window tears down the session and rewinds to the
 * main menu. Clicks are ignored while transitions are running.
 */
using System.Collections;
using UnityEngine;

public class ExitGameMenuButton : ViewControlInputHandler
{
	private bool abandonTriggered;
	
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		if ( inputState.LeftMouseButton && !TransitionManager.AreTransitionsRunning)
		{
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

			//If at game over - Quit Game
			if (GameStateManager.IsGameStateActive<GameOverGameState>() || 
			    GameStateManager.WasPreviousGameState<MidMissionGameState>() ||
				GameStateManager.IsGameStateActive<MainMenuGameState>())
			{
				UnityEvents.Quit();
			}
			//If Planning Mission - Go back to main menu
			else if (GameStateManager.WasPreviousGameState<MapGameState>())
			{
				// AbandonChecker sets abandonTriggered, so another click within 2.5 seconds takes
				// the else branch. After that time the flag clears and the label goes back to
				// ABANDON GAME.
				if (!abandonTriggered)
				{					
					GetComponent<ButtonViewControl>().SetText("ARE YOU SURE?");
					UnityEvents.StartAsCoroutine(AbandonChecker());
				}
				else
				{
					//Suspend all UI elements before deallocating
					MFDWorldControl.Instance.SuspendDataDelegate();
					LibraryWorldControl.Instance.SuspendDataDelegate();
					CharacterBezelWorldControl.Instance.SuspendDataDelegate();
					SignalsDelegateWorldControl.Instance.SuspendDataDelegate();
					StatsPanelWorldControl.Instance.SuspendDataDelegate();

					MissionClock.PauseMissionClock();
					
					//Unload Deadnauts
					foreach (DeadnautAgentGameEntity deadnaut in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
					{
						deadnaut.RemoveFromModel();
						deadnaut.Recycle(true);						
					}
					
					//Unload Location
					if (LocationGameEntity.IsLocationLoaded)
						LocationGameEntity.UnloadLocation();
					
					//Unload Domain
					DomainGameEntity.UnloadDomain();
					
					//Reset Transition when leaving mission.
					TransitionManager.ResetTransition();
					
					UserInterfaceManager.ClearGameObjectSelection();
					UserInterfaceManager.StopStructureAlarm();

					DebugManager.SkipMainMenu = false;
					
					//Reset session database.
					DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, replaceExisting: true);
					
					UnityEvents.StartAsCoroutine(GoToMainMenuWithDelay());
				}
			}
		}		
	}
	
	private IEnumerator AbandonChecker()
	{
		abandonTriggered = true;
		yield return new WaitForSeconds(2.5f);
		abandonTriggered = false;
		GetComponent<ButtonViewControl>().SetText("ABANDON GAME");
	}
	
	private IEnumerator GoToMainMenuWithDelay()
	{
		// The short wait moves the rewind to a later frame, after the teardown calls made in the
		// click handler have returned.
		yield return new WaitForSeconds(0.01f);
		
		GameStateManager.RewindToGameState<MainMenuGameState>();
	}	
}
