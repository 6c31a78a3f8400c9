using UnityEngine;

public class CrewListDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		//Obtain current DropDown.
		DropDownButtonViewControl dropDown = GetComponent<DropDownButtonViewControl>();
		
		//Set active crew list index to selected index.
		LibraryWorldControl.ActiveCrewListIndex = dropDown.SelectedOptionIndex;

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
