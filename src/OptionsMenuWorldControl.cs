/// <summary>
/// Options menu: feeds the credits and the saved video and audio settings from
/// OptionsMenuDataDelegate to the drop-downs and labels that name this control as their data
/// provider.
/// </summary>
public class OptionsMenuWorldControl : WorldControlDataDelegate<OptionsMenuWorldControl, OptionsMenuDataDelegate>
{
	public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
	{
		// The values are read again each time the options are opened.
		initialiseAfterGameState = typeof(OptionsMenuGameState);
	}
}
