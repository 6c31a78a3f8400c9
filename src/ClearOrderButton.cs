/*
 * Empties the library's order list when the button is left-clicked.
 */
using UnityEngine;

public class ClearOrderButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton)
			LibraryWorldControl.ClearOrderList();
	}
}
