/*
 * Sets the library's active threat index from the drop-down selection.
 */
using UnityEngine;

public class ThreatsDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		//Obtain selected option.
		DropDownButtonViewControl dropDown = GetComponent<DropDownButtonViewControl>();
		
		// A null option, or one reading "data unavailable" in any letter case, leaves the threat
		// unchanged, but the click sound still plays.
		if (dropDown.SelectedOption != null && dropDown.SelectedOption.ToLower() != "data unavailable")
			LibraryWorldControl.ActiveThreatIndex = dropDown.SelectedOptionIndex;

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
