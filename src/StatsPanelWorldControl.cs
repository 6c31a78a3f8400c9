using UnityEngine;

/// <summary>
/// Stats panel: feeds the selected crew member's attributes, situation factors, stability and
/// health from StatsPanelDataDelegate to the view controls that name this control as their data
/// provider.
/// </summary>
public class StatsPanelWorldControl : WorldControlDataDelegate<StatsPanelWorldControl, StatsPanelDataDelegate>
{
	public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
	{
		// Health and stability change during a mission, so the panel follows the selection every
		// 0.1 seconds from the start of a game, and not while the game is over, won or back at the
		// main menu.
		updateRate = 0.1f;
		initialiseAfterGameState = typeof(UniverseGameState);
		suspendOnGameState = new System.Type[] { typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState) };
	}
}
