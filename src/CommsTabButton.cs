/*
 * Switches comms tab panels on a left click by hiding one inspector-set list of controls and
 * showing another, then asks the library to refresh its data.
 */
using UnityEngine;

public class CommsTabButton : ViewControlInputHandler
{
	[SerializeField]
	private ViewControl[] elementsToHide;
	[SerializeField]
	private ViewControl[] elementsToShow;
	
	public override void ProcessMouseDownInput( UserInterfaceObject.MouseInputState inputState, string argument = null )
	{
		// Clicks are ignored entirely while cloning or an order transmission is under way.
		if (LibraryWorldControl.IsCloning || LibraryWorldControl.IsTransmittingOrder)
			return;
		
		if (inputState.LeftMouseButton)
		{
			for (int i = 0; i < elementsToHide.Length; i++)
				elementsToHide[i].gameObject.SetActive(false);
			
			for (int i = 0; i < elementsToShow.Length; i++)
				elementsToShow[i].gameObject.SetActive(true);			

			//Refresh data
			LibraryWorldControl.UpdateDataDelegate();
		}
	}
}
