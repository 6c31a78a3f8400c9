/// <summary>
/// Left-click toggle for portrait editing: a click ends editing, passing false, when editing is in
/// progress, and starts it otherwise.
/// </summary>
public class CharGenCropPictureButton : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            if (CharacterGenerationWorldControl.IsEditingPortrait)
            {
                CharacterGenerationWorldControl.EndPortraitEditing(false);
            }
            else
            {
                CharacterGenerationWorldControl.StartPortraitEditing();
            }
        }
    }
    #endregion
}
