/*
 * Holds the main menu's news frame, news text label and update-available button, set in the Unity
 * inspector, and exposes each one through a read-only property so other code can reach these
 * controls.
 */
using UnityEngine;

/// <summary>
/// MainMenuUIHolder.
/// </summary>
public class MainMenuUIHolder : MonoBehaviourBase
{
    /// <summary>
    /// Nothing here assigns these fields, so a property returns null if its field was left empty in
    /// the inspector.
    /// </summary>
    [SerializeField]
    private FrameViewControl newsFrame;

    [SerializeField]
    private LabelViewControl newsTextLabel;

    [SerializeField]
    private ButtonViewControl updateAvailableButton;

    /// <summary>
    /// NewsFrame.
    /// </summary>
    public FrameViewControl NewsFrame
    {
        get { return newsFrame; }
    }

    /// <summary>
    /// NewsTextLabel.
    /// </summary>
    public LabelViewControl NewsTextLabel
    {
        get { return newsTextLabel; }
    }

    /// <summary>
    /// UpdateAvailableButton.
    /// </summary>
    public ButtonViewControl UpdateAvailableButton
    {
        get { return updateAvailableButton; }
    }
}
