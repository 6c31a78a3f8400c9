/*
 * Sends the pending market order through the library control on a left click.
 */
using UnityEngine;

public class TransmitOrderButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton)
			LibraryWorldControl.TransmitOrder();
	}
}
