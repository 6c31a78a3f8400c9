/// <summary>
/// Left-click handler that asks the character generation state to create a new character; clicks
/// with other buttons do nothing.
/// </summary>
public class CharGenCreateNew : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationGameState.CreateNewCharacter();
        }
    }
    #endregion
}
