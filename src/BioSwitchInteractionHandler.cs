/// <summary>
/// On a left click, flips the cards shown by CardViewControl; other mouse buttons do nothing.
/// </summary>
public class BioSwitchInteractionHandler : WorldControlInteractionScript
{
    public override void OnInteraction(WorldControl sender, UserInterfaceObject.MouseInputState inputState, object arguments)
    {
        if (inputState.LeftMouseButton)
        {
            CardViewControl.FlipCards();
        }
    }
}
