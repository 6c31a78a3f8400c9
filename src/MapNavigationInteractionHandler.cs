/*
 * Maps a button to one camera command. Mouse-down runs the command from the first table. For the
 * four panning directions, a second table supplies a matching end command on mouse-up, so holding
 * the button keeps panning until release, while orbit and zoom act once on press.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class MapNavigationInteractionHandler : WorldControlInteractionScript
{
    public enum NavigationCommands
    {
        None,
        OrbitLeft,
        OrbitRight,
        Up,
        Down,
        Left,
        Right,
        ZoomIn,
        ZoomOut
    }

    [SerializeField]
    private NavigationCommands navigationCommand;

    /// <summary>
    /// Press actions keyed by each NavigationCommands value; the directional entries begin a
    /// movement that the matching entry in the mouse-up table ends.
    /// </summary>
    private Dictionary<NavigationCommands, System.Action> navigationCommandDelegates = new Dictionary<NavigationCommands, System.Action>()
    {
        { NavigationCommands.None, null },
        { NavigationCommands.OrbitLeft, CameraManager.Commands.OrbitLeft },
        { NavigationCommands.OrbitRight, CameraManager.Commands.OrbitRight },
        { NavigationCommands.ZoomIn, CameraManager.Commands.ZoomIn },
        { NavigationCommands.ZoomOut, CameraManager.Commands.ZoomOut },
        { NavigationCommands.Up, CameraManager.Commands.BeginUp },
        { NavigationCommands.Down, CameraManager.Commands.BeginDown },
        { NavigationCommands.Left, CameraManager.Commands.BeginLeft },
        { NavigationCommands.Right, CameraManager.Commands.BeginRight }
    };

    /// <summary>
    /// Release actions, where null means nothing to do on release; OnInteractionMouseUp checks for
    /// null before calling.
    /// </summary>
    private Dictionary<NavigationCommands, System.Action> navigationCommandMouseUpDelegates = new Dictionary<NavigationCommands, System.Action>()
    {
        { NavigationCommands.None, null },
        { NavigationCommands.OrbitLeft, null },
        { NavigationCommands.OrbitRight, null },
        { NavigationCommands.Up, CameraManager.Commands.EndUp },
        { NavigationCommands.Down, CameraManager.Commands.EndDown },
        { NavigationCommands.Left, CameraManager.Commands.EndLeft },
        { NavigationCommands.Right, CameraManager.Commands.EndRight },
        { NavigationCommands.ZoomIn, null },
        { NavigationCommands.ZoomOut, null }
    };

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        ButtonWorldControl button = (ButtonWorldControl)sender;

        if (button != null)
        {
            if (inputState.LeftMouseButton)
            {
                // Indexing a Dictionary with a missing key throws KeyNotFoundException, so every
                // enum value must stay in both tables.
                System.Action callback = navigationCommandDelegates[navigationCommand];
                callback();
            }
        }
    }

    /// <summary>
    /// Only left-button releases count, matching the press path, so a pan begun by a left press is
    /// ended by the same button.
    /// </summary>
    public override void OnInteractionMouseUp(WorldControl sender, UserInterfaceObject.MouseInputState inputState)
    {
        ButtonWorldControl button = (ButtonWorldControl)sender;

        if (button != null)
        {
            if (inputState.LeftMouseButton)
            {
                System.Action callback = navigationCommandMouseUpDelegates[navigationCommand];

                if (callback != null)
                {
                    callback();
                }
            }
        }
    }
}
