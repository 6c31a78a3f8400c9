using UnityEngine;

/// <summary>
/// Signal panel: feeds the audio, video and data signal strengths of SignalsDataDelegate to the
/// view controls that name this control as their data provider.
/// </summary>
public class SignalsDelegateWorldControl : WorldControlDataDelegate<SignalsDelegateWorldControl, SignalsDataDelegate>
{
	public override void ConfigureDelegate(ref float updateRate, ref System.Type initialiseAfterGameState, ref System.Type[] suspendOnGameState)
	{
		// Signal strengths change with every glitch, so they are read every 0.1 seconds from the
		// start of a game, and not while the game is over, won or back at the main menu.
		updateRate = 0.1f;
		initialiseAfterGameState = typeof(UniverseGameState);
		suspendOnGameState = new System.Type[] { typeof(GameOverGameState), typeof(GameWinGameState), typeof(MainMenuGameState) };
	}
}
