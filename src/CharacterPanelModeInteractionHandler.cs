/*
 * Treats the sending gauge as a two-position toggle: a left click while it reads 0 shows the
 * Relationships panel and drives the gauge to 1; otherwise it shows the PhysicalMental panel and
 * drives the gauge back to 0.
 */
using UnityEngine;

public class CharacterPanelModeInteractionHandler : WorldControlInteractionScript
{
    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (inputState.LeftMouseButton)
        {
            GaugeWorldControl gauge = sender as GaugeWorldControl;

            // The exact comparison works because GaugeWorldControl snaps its value to the target
            // once within 0.005, and it only forwards clicks when value equals target.
            if (gauge.CurrentValue == 0)
            {
                CharacterBezelWorldControl.SetPanelMode(CharacterBezelWorldControl.CharacterPanelModes.Relationships);
                gauge.SetTargetValue(1);
            }
            else
            {
                CharacterBezelWorldControl.SetPanelMode(CharacterBezelWorldControl.CharacterPanelModes.PhysicalMental);
                gauge.SetTargetValue(0);
            }
        }
    }
}
