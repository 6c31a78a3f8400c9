/*
 * Two-click delete button for the current character: the first left click swaps the label for a
 * confirmation prompt with a 2.5-second deadline, and a second click before the label resets
 * deletes the character and restores the label. One polling coroutine per instance restores the
 * label once the deadline passes.
 */
using System.Collections;
using UnityEngine;

public class CharGenDelete : ViewControlInputHandler
{
    // Fields

    private bool confirmDelete;

    private string originalText;

    private float clickTime;

    /// <summary>
    /// Set once and never cleared, so the polling coroutine is started on the first click only.
    /// </summary>
    private bool runningRoutine;

    // Methods
    #region Coroutine methods
    private IEnumerator ResetConfirmDelete(ButtonViewControl button)
    {
        WaitForSeconds wfs = new WaitForSeconds(.1f);

        while (true)
        {
            // Checked every 0.1 seconds; e.g. a click at 10.0 s sets the deadline to 12.5 s, and
            // the label resets at the first check at or after that time.
            if (this.confirmDelete && Time.time >= this.clickTime)
            {
                button.SetText(this.originalText);
                this.confirmDelete = false;
            }

            yield return wfs;
        }
    }
    #endregion

    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationWorldControl.EndPortraitEditing(true);
            ButtonViewControl button = this.GetComponent<ButtonViewControl>();

            if (!this.runningRoutine)
            {
                this.runningRoutine = true;
                UnityEvents.StartAsCoroutine(this.ResetConfirmDelete(button));
            }

            if (!this.confirmDelete)
            {
                this.originalText = button.Text;
                button.SetText("Click to confirm deletion");
                this.confirmDelete = true;
                this.clickTime = Time.time + 2.5f;
            }
            else
            {
                CharacterGenerationGameState.DeleteCurrentCharacter();
                this.confirmDelete = false;
                button.SetText(this.originalText);
            }
        }
    }

    #endregion
}
