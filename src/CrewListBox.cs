using UnityEngine;

public class CrewListBox : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		//Obtain current Container.
		ContainerViewControl container = GetComponent<ContainerViewControl>();

		//Set active crew member to selected index.
		LibraryWorldControl.ActiveCrewMember = container.SelectedObject as AlienAgentMirror;

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
