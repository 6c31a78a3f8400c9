/*
 * Two-click abandon button: a first left click asks for confirmation, and a second click while the
 * confirmation window is open tears down the running game and returns to the main menu. The window
 * is the abandonTriggered flag, which the AbandonChecker coroutine raises and then clears again
 * after 2.5 seconds.
 */
using System.Collections;

public class AbandonGameMenuButton : ViewControlInputHandler
{
    // Fields
    private bool abandonTriggered;
    // Methods
    #region Coroutine Methods
    private IEnumerator AbandonChecker()
    {
        // The flag is raised by the coroutine itself, so the confirmation window opens once the
        // coroutine starts running.
        this.abandonTriggered = true;

        yield return new UnityEngine.WaitForSeconds(2.5f);

        // When the window lapses the label is restored, and the next click starts a new
        // confirmation instead of abandoning.
        this.abandonTriggered = false;
        this.GetComponent<ButtonViewControl>().SetText("ABANDON GAME");
    }

    private IEnumerator GoToMainMenuWithDelay()
    {
        // The rewind runs after a short wait inside a coroutine, not within the click handler that
        // did the teardown.
        yield return new UnityEngine.WaitForSeconds(0.01f);

        GameStateManager.RewindToGameState<MainMenuGameState>();
    }
    #endregion

    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        // Non-left clicks, and any click while a transition is running, are ignored without a
        // click sound.
        if (inputState.LeftMouseButton && !TransitionManager.AreTransitionsRunning)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();

            if (!this.abandonTriggered)
            {
                this.GetComponent<ButtonViewControl>().SetText("ARE YOU SURE?");

                UnityEvents.StartAsCoroutine(this.AbandonChecker());
            }
            else
            {
                // Suspend data delegates.
                WorldControlDataDelegate<MFDWorldControl, MFDDataDelegate>.Instance.SuspendDataDelegate();
                WorldControlDataDelegate<LibraryWorldControl, LibraryDataDelegate>.Instance.SuspendDataDelegate();
                WorldControlDataDelegate<CharacterBezelWorldControl, CharacterDataDelegate>.Instance.SuspendDataDelegate();
                WorldControlDataDelegate<SignalsDelegateWorldControl, SignalsDataDelegate>.Instance.SuspendDataDelegate();
                WorldControlDataDelegate<StatsPanelWorldControl, StatsPanelDataDelegate>.Instance.SuspendDataDelegate();

                // Pause mission clock.
                MissionClock.PauseMissionClock();

                // Destroy player deadnaut.
                foreach (DeadnautAgentGameEntity agent in EntityManager.GetEntitiesOfType<DeadnautAgentGameEntity>())
                {
                    // Each deadnaut agent is removed from the model before it is recycled.
                    agent.RemoveFromModel(null, false);
                    agent.Recycle(true);
                }

                // Unload location.
                if (LocationGameEntity.IsLocationLoaded == true)
                {
                    // The location is unloaded only when one is loaded, while the domain below is
                    // unloaded unconditionally.
                    LocationGameEntity.UnloadLocation();
                }

                // Unload domain.
                DomainGameEntity.UnloadDomain();
                TransitionManager.ResetTransition();
                UserInterfaceManager.ClearGameObjectSelection();
                UserInterfaceManager.StopStructureAlarm();
                DebugManager.SkipMainMenu = false;
                // Delete session database.
                DatabaseManager.CreateDatabase(DatabaseManager.Databases.Session, true, false);

                // Go back to main menu.
                UnityEvents.StartAsCoroutine(this.GoToMainMenuWithDelay());
            }
        }   
    }
    #endregion
}
