/*
 * Maps the drop-down's selected index to a market equipment category on the library control, and
 * ignores clicks while an order is being transmitted.
 */
using UnityEngine;

public class MarketCategoryDropDown : ViewControlInputHandler
{
	public override void ProcessMouseDownInput(UserInterfaceObject.MouseInputState inputState, string argument = null)
	{
		if (LibraryWorldControl.IsTransmittingOrder)
			return;
		
		//Obtain current DropDown.
		DropDownButtonViewControl dropDown = GetComponent<DropDownButtonViewControl>();
		// Index 0 is SUIT, 1 is PRIMARY, 2 is SIDE_ARM, 3 is PASSIVE and 4 is STIM, so the
		// drop-down options must appear in that order. Any other index keeps the current category
		// but still plays the click sound.
		int selectionIndex = dropDown.SelectedOptionIndex;
		
		//Set active market category to selected index.
		if (selectionIndex == 0)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.SUIT;
		else if (selectionIndex == 1)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.PRIMARY;
		else if (selectionIndex == 2)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.SIDE_ARM;
		else if (selectionIndex == 3)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.PASSIVE;
		else if (selectionIndex == 4)
			LibraryWorldControl.ActiveMarketCategory = ArtifactTemplateManager.EquipTypes.STIM;			

		UserInterfaceManager.PlayUserInterfaceClickSoundEffect();
	}
	
}
