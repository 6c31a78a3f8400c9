/// <summary>
/// Left-click handler that asks the character generation state to toggle the current character's
/// gender; other buttons are ignored.
/// </summary>
public class CharGenChangeGender : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationGameState.ToggleGender();
        }
    }
    #endregion
}
