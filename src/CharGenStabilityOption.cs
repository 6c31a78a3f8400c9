/*
 * One option button for a character's stance on a situation factor during character generation. A
 * left click sends the factor and a value derived from this button's situation setting to
 * ChangeSituationFactor, unless the button is only a name label. Hovering shows a caption for the
 * factor, and leaving restores the default hint. SetToggleState swaps the frame's material between
 * the on and off materials, so callers can mark which option is chosen.
 */
using UnityEngine;

public class CharGenStabilityOption : ViewControlInputHandler
{
    // Fields
    [SerializeField]
    private Material toggleOnMaterial;

    [SerializeField]
    private Material toggleOffMaterial;

    [SerializeField]
    private bool isNameLabel;

    [SerializeField]
    private AgentManager.SituationFactors environmentFactor;

    [SerializeField]
    private SituationSettings situationSetting;

    [SerializeField]
    private ButtonViewControl[] otherOptions;

    /// <summary>
    /// Cached from the ButtonViewControl's frame on the first SetToggleState call.
    /// </summary>
    private FrameViewControl frame;

    public enum SituationSettings
    {
        None,
        Neutral,
        Positive,
        Negative,
    }

    // Properties
    public AgentManager.SituationFactors EnvironmentFactor
    {
        get
        {
            return this.environmentFactor;
        }
    }

    public SituationSettings SituationSetting
    {
        get
        {
            return this.situationSetting;
        }
    }

    // Method
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        // Name-label buttons ignore every click, whichever mouse button is pressed.
        if (this.isNameLabel)
        {
            return;
        }

        if (inputState.LeftMouseButton)
        {
            // Negative maps to 0, Positive to 1, and Neutral or None to -1; e.g. a Neutral button
            // sends -1 with its factor.
            int value = 0;

            if (this.situationSetting == SituationSettings.Negative)
            {
                value = 0;
            }
            else if (this.situationSetting == SituationSettings.Positive)
            {
                value = 1;
            }
            else
            {
                value = -1;
            }

            bool changed = CharacterGenerationGameState.ChangeSituationFactor(this.environmentFactor, value);
        }
    }

    public void SetToggleState(bool state)
    {
        if (this.frame == null)
        {
            this.frame = this.GetComponent<ButtonViewControl>().Frame;
        }

        if (state)
        {
            // Assigning sharedMaterial sets the material asset itself on the renderer rather than
            // a per-renderer copy.
            this.frame.Renderer.sharedMaterial = this.toggleOnMaterial;
        }
        else
        {
            this.frame.Renderer.sharedMaterial = this.toggleOffMaterial;
        }
    }

    #endregion

    #region Captions

    public override void ProcessMouseOver()
    {
        // Factors without a case in the switch keep this default hint as their caption.
        string newText = "Hover over an option for more information.";

        switch(this.environmentFactor)
        {
            case AgentManager.SituationFactors.ISOLATION:
                newText = "Prefers to be around others (negative) or alone (positive)";
                break;
            case AgentManager.SituationFactors.COLLAPSE:
                newText = "Dislikes dilapidated environments (negative) or prefers them (positive)";
                break;
            case AgentManager.SituationFactors.CONFINEMENT:
                newText = "Prefers open rooms (negative) or tight spaces (positive)";
                break;
            case AgentManager.SituationFactors.DEATH:
                newText = "Does not like being around corpses (negative) or prefers it (positive)";
                break;
            case AgentManager.SituationFactors.COMBAT:
                newText = "Does not like combat (negative) or prefers it (positive)";
                break;
        }

        CharacterGenerationGameState.SetCurrentOptionText(newText);
    }

    public override void ProcessMouseExit()
    {
        CharacterGenerationGameState.SetCurrentOptionText("Hover over an option for more information.");
    }

    #endregion
}
