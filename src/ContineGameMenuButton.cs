/// <summary>
/// Left-click handler that resumes play when the root template manager reports a game in progress:
/// it plays the click sound, enables domain load mode on UniverseGameState, then switches to that
/// state.
/// </summary>
public class ContineGameMenuButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton && Singleton<RootTemplateManager>.Instance.GetSaveGameState() == RootTemplateManager.SaveGameStates.GAME_IN_PROGRESS)
        {
            UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
            UniverseGameState.EnableDomainLoadMode();
            GameStateManager.SetGameState<UniverseGameState>(true, false);
        }
    }
    #endregion
}
