/*
 * Makes the agent picked in this object's container the library's active dead character, on any
 * mouse button.
 */
using UnityEngine;

public class DeadCharacterListBox : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		//Obtain current Container.
		ContainerViewControl container = GetComponent<ContainerViewControl>();
		AgentGameModel agent = container.SelectedObject as AgentGameModel;
		
		// Entries that are not AgentGameModel objects are ignored and play no sound.
		if (agent != null)
		{
			//Set active crew member to selected index.
			LibraryWorldControl.ActiveDeadCharacter = agent;
		
			UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
		}
	}
}
