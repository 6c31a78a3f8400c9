/*
 * Starts cloning a deadnaut through the library control on a left click.
 */
using UnityEngine;

public class InitiateCloneButton : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (inputState.LeftMouseButton)
			LibraryWorldControl.CloneDeadnaut();
	}
}
