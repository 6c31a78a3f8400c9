/*
 * Left-click handler that raises or lowers one character generation stat, with both the stat and
 * the direction chosen per button in the inspector.
 */
using UnityEngine;

public class CharGenChangeStat : ViewControlInputHandler
{
    // Fields
    [SerializeField]
    private CharacterGenerationGameState.Stats stat;

    /// <summary>
    /// Passed straight to ChangeStat along with this button's stat.
    /// </summary>
    [SerializeField]
    private bool decrease;

    // Methods
    #region UI Control Processing and Validation
    public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
    {
        if (inputState.LeftMouseButton)
        {
            CharacterGenerationGameState.ChangeStat(this.stat, this.decrease);
        }
    }
    #endregion
}
