/// <summary>
/// Click handler on the entries of a container of backstory options. A click works on the
/// container's selected object, if that object is a BackstoryOption. Clicking the current phase's
/// trainer or flaw removes it. Clicking another trainer or flaw while one is already chosen for the
/// phase swaps the old one for it. Otherwise a Selected option is removed, an Available one is
/// added, and any other state is left alone. No mouse-button check is made. Hovering shows the
/// selected option's description, and leaving restores the default hint.
/// </summary>
public class CharacterGenerationChildhoodOptions : ViewControlInputHandler
{
    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        ContainerViewControl lb = (ContainerViewControl)this.ParentViewControl;
        BackstoryOption selectedOption = lb.SelectedObject as BackstoryOption;

        if (selectedOption != null)
        {
            if (selectedOption == CharacterGenerationGameState.CurrentTrainerForPhase)
            {
                CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentTrainerForPhase);
            }
            else if (selectedOption == CharacterGenerationGameState.CurrentFlawForPhase)
            {
                CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentFlawForPhase);
            }
            else if (selectedOption is BackstoryTrainer && CharacterGenerationGameState.IsTrainerSelectedForCurrentPhase)
            {
                CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentTrainerForPhase);
                CharacterGenerationGameState.AddOption(selectedOption);
            }
            else if (selectedOption is BackstoryFlaw && CharacterGenerationGameState.IsFlawSelectedForCurrentPhase)
            {
                CharacterGenerationGameState.RemoveOption(CharacterGenerationGameState.CurrentFlawForPhase);
                CharacterGenerationGameState.AddOption(selectedOption);
            }
            else
            {
                CharacterGenerationGameState.OptionStates optionState = CharacterGenerationGameState.GetOptionState(selectedOption);

                if (optionState == CharacterGenerationGameState.OptionStates.Selected)
                {
                    CharacterGenerationGameState.RemoveOption(selectedOption);
                }
                else if (optionState == CharacterGenerationGameState.OptionStates.Available)
                {
                    CharacterGenerationGameState.AddOption(selectedOption);
                }
            }
        }
    }

    public override void ProcessMouseOver()
    {
        ContainerViewControl lb = (ContainerViewControl)this.ParentViewControl;
        BackstoryOption selectedOption = lb.SelectedObject as BackstoryOption;

        if (selectedOption != null)
        {
            CharacterGenerationGameState.SetCurrentOptionText(selectedOption.GetDescription());
        }
    }

    public override void ProcessMouseExit()
    {
        CharacterGenerationGameState.SetCurrentOptionText("Hover over an option for more information.");
    }
    #endregion
}
