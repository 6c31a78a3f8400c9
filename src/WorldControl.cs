using UnityEngine;

/// <summary>
/// Base for the physical controls on the panels around the world view: buttons, dials, gauges and
/// lights. They hook in through OnWorldControlStart and the OnUserInterfaceObject* methods, and
/// pass presses on to a WorldControlInteractionScript on the same object.
/// </summary>
public class WorldControl : UserInterfaceObject
{
	/// <summary>
	/// Modal states in which the panels take no input.
	/// </summary>
	private static readonly System.Type[] modalGameStates = new System.Type[] { typeof(EscapeMenuGameState), typeof(OptionsMenuGameState), typeof(PopupGameState) };

	/// <summary>
	/// Sealed so world controls start through OnWorldControlStart. The panels stay in the scene for
	/// the whole game, so they take input in every state but the modal ones; the interaction scripts
	/// check the state they need.
	/// </summary>
	protected sealed override void OnUserInterfaceObjectStart()
	{
		UserInterfaceManager.RegisterUserInterfaceObjectForAllGameStates(this, modalGameStates);

		OnWorldControlStart();
	}

	protected virtual void OnWorldControlStart()
	{
	}
}
