/*
 * Left-click toggle for inline editing of the current character's full name: it hides the button's
 * label and shows a text input seeded with the name, or closes the input and shows the label when
 * an edit is in progress. On completion the text goes through SetName, and the label takes the
 * text only if SetName accepts it.
 */
using UnityEngine;

public class CharGenEditName : ViewControlInputHandler
{
    // Fields

    [SerializeField]
    private TextInputViewControl textInputControl;

    private bool hookedEvent;

    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationWorldControl.EndPortraitEditing(true);
            ButtonViewControl button = this.GetComponent<ButtonViewControl>();
            LabelViewControl nameLabel = button.Label;

            // The completion handler is subscribed on the first click only, so it runs once per
            // completed edit.
            if (!this.hookedEvent)
            {
                this.textInputControl.OnTextEditComplete += this.textInputControl_OnTextEditComplete;
                this.hookedEvent = true;
            }

            // EditInProgress is static, so an edit running in any text input makes this click
            // close this input.
            if (!TextInputViewControl.EditInProgress)
            {
                nameLabel.gameObject.SetActive(false);
                this.textInputControl.gameObject.SetActive(true);
                this.textInputControl.EnableEditing(CharacterGenerationGameState.CurrentCharacter.DeadnautInProgress.FullName);
            }
            else
            {
                nameLabel.gameObject.SetActive(true);
                this.textInputControl.DisableEditing();
                this.textInputControl.gameObject.SetActive(false);
            }
        }
    }

    private void textInputControl_OnTextEditComplete(string text)
    {
        bool isTextValid = CharacterGenerationGameState.SetName(ref text);

        ButtonViewControl button = this.GetComponent<ButtonViewControl>();
        LabelViewControl nameLabel = button.Label;

        // Update button label
        if (isTextValid)
        {
            nameLabel.Text = text;
        }

        // Show label, hide text box
        nameLabel.gameObject.SetActive(true);
        this.textInputControl.gameObject.SetActive(false);
    }
    #endregion
}
