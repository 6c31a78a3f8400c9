/*
 * Toggles map overlays from buttons and remembers each toggle's last state in static storage. The
 * overlay enum value indexes directly into the static action array, so the array order must match
 * the enum: None, PowerNodes, SecurityNodes, Location, Detection, Visibility. A click passes the
 * button's on state to the action and records it, and ApplyOverlayStatesBeforeMission replays
 * every recorded state. Each action treats a button that is on as its overlay being off.
 */
using UnityEngine;
using System.Collections.Generic;

public class OverlaysInteractionHandler : WorldControlInteractionScript
{
    public enum Overlays
    {
        None,
        PowerNodes,
        SecurityNodes,
        Location,
        Detection,
        Visibility
    }

    [SerializeField]
    private Overlays overlayMode;

    delegate void OverlayAction(bool isActive);

    /// <summary>
    /// Static, so recorded states outlive any single handler and are shared by all of them; only
    /// overlays that have been clicked have an entry.
    /// </summary>
    private static Dictionary<Overlays, bool> overlayStates = new Dictionary<Overlays, bool>();
    private static OverlayAction[] overlayActions = new OverlayAction[]
    {
        null,

        delegate (bool x)
        {
            NodeGameEntity.SetNodeGraphVisibility<PowerNodeGameEntity>(!x);
        },

        delegate (bool x)
        {
            NodeGameEntity.SetNodeGraphVisibility<NetworkNodeGameEntity>(!x);
            EntityManager.GetEntitiesOfType<WatcherGameEntity>().ForEach(z =>
            {
                z.SetVisibleState(!x);
            });
        },

        delegate (bool x)
        {
            SetLocationOverlayState(!x);
        },

        delegate (bool x)
        {
            PartitionUserInterfaceObject.ShowLightingLevelPerPartition = !x;
        },

        delegate (bool x)
        {
            LocationUserInterfaceObject.SetFogOfWarOpacity(x ? 1 : 0.5f);
            ArtifactUserInterfaceObject.ShowIncreasedVisibilityForInteractables = !x;
        }
    };

    static void SetLocationOverlayState(bool state)
    {
        PartitionUserInterfaceObject.ShowPartitionOverlayText = state;

        if (LocationGameEntity.CurrentLocation != null)
        {
            var partitions = LocationGameEntity.CurrentLocation.Partitions.Values;

            foreach (PartitionGameEntity partition in partitions)
            {
                // Each partition refreshes its overlay text visibility from the
                // ShowPartitionOverlayText flag just set above.
                PartitionUserInterfaceObject partitionObject = partition.GetUserInterfaceObject<PartitionUserInterfaceObject>();
                partitionObject.UpdateOverlayTextVisibility();
            }
        }
    }

    /// <summary>
    /// Ideally this function isn't needed, but to combat the fact
    /// that UI control settings don't actually save when you exit the game,
    /// we use this to infer the UI settings from game launch
    /// </summary>
    public static void ApplyOverlayStatesBeforeMission()
    {
        foreach (KeyValuePair<Overlays, bool> pair in overlayStates)
        {
            // Replays in dictionary enumeration order, with the same on-means-off meaning a click
            // uses.
            overlayActions[(int)pair.Key](pair.Value);
        }
    }

    public override bool IsInteractionValid()
    {
        // Toggling security nodes is refused while the map hacking game state is active.
        if (overlayMode == Overlays.SecurityNodes && GameStateManager.IsGameStateActive<MapHackingGameState>())
        {
            return false;
        }

        return true;
    }

    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (overlayMode == Overlays.None)
        {
            return;
        }

        ButtonWorldControl button = (ButtonWorldControl)sender;

        if (button != null)
        {
            if (inputState.LeftMouseButton)
            {
                OverlayAction action = overlayActions[(int)overlayMode];

                if (action != null)
                {
                    action(button.IsButtonOn);

                    // Remove then Add replaces any earlier entry, since Add alone throws on a
                    // duplicate key.
                    overlayStates.Remove(overlayMode);
                    overlayStates.Add(overlayMode, button.IsButtonOn);
                }
            }
        }
    }
}
