/*
 * Sets the library's active location to the drop-down's selected index and plays the click sound,
 * for any mouse button.
 */
using UnityEngine;

public class LocationDropDown : ViewControlInputHandler
{
	[SerializeField]
	private TextureViewControl shipTexture;
	[SerializeField]
	private LabelViewControl noTextureLabel;
	
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		//Obtain selected option.
		DropDownButtonViewControl dropDown = GetComponent<DropDownButtonViewControl>();
		
		LibraryWorldControl.ActiveLocationIndex = dropDown.SelectedOptionIndex;

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
}
