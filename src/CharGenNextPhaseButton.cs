/// <summary>
/// Left-click handler that asks the character generation state to try to advance to the next phase;
/// other buttons are ignored.
/// </summary>
public class CharGenNextPhaseButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationGameState.TryMoveNextPhase();
        }
    }
    #endregion
}
